/*
 * Tracks and requests a world-wide lock on a named entity purely through events on an EventBus.
 * The constructor subscribes to every activity that starts with the entity name plus "::lock",
 * then publishes a "::lock::get" request so the current state arrives as an event. TryAcquire,
 * Release and ForceRelease only publish requests; the state changes only when HandleLockEvent sees
 * the replies. lockId and lockState are shared between the bus's receiving thread and readers, so
 * every access goes through sync.
 */
using PrileNia.VRHub.Client.EventInterface;
using PrileNia.VRHub.Client.EventModel;
using PrileNia.VRHub.Client.EventProcessing;
using System;

namespace PrileNia.VRHub.Client.EventProcessing.Concurrent
{
    public class GlobalLock
    {
        private object sync = new object();

        private EventBus eventBus;

        private Subscription lockEntitySubscription;

        private long worldId;
        private string entityName;
        private GlobalLockChangedHandler? globalLockChangedHandler;

        /// <summary>
        /// A fresh GUID per instance, so two GlobalLock objects in one process are different owners
        /// of the same entity's lock.
        /// </summary>
        private string ownLockId = Guid.NewGuid().ToString();
        private string? lockId;
        private GlobalLockState lockState;

        private bool disposed = false;

        public GlobalLock(EventBus eventBus, long worldId, string entityName)
            : this(eventBus, worldId, entityName, null)
        {
        }

        public GlobalLock(EventBus eventBus, long worldId, string entityName, GlobalLockChangedHandler? globalLockChangedHandler)
        {
            this.eventBus = eventBus;

            this.worldId = worldId;
            this.entityName = entityName;
            this.globalLockChangedHandler = globalLockChangedHandler;

            // Subscribing before publishing the get request means its reply is not missed. If the
            // bus has no sender yet, Publish drops that request and the state stays unset until
            // another lock event comes.
            lockEntitySubscription = eventBus.Subscribe(
                evt => evt.Activity.StartsWith(entityName + "::lock"),
                (sender, evt) => HandleLockEvent(evt));

            eventBus.Publish(
                Event.NewEvent()
                    .withActivity(entityName + "::lock::get")
                    .withWorldId(worldId)
                    .withEntityId(0)
                    .Build());
        }

        public GlobalLockState LockState
        {
            get
            {
                lock (sync)
                {
                    return lockState;
                }
            }
        }

        public bool Owned
        {
            get
            {
                lock (sync)
                {
                    return ownLockId.Equals(lockId);
                }
            }
        }

        /// <summary>
        /// Acquisition is not confirmed here: Owned turns true only after a received lock event
        /// carries this instance's lockId.
        /// </summary>
        public void TryAcquire()
        {
            eventBus.Publish(
                Event.NewEvent()
                    .withActivity(entityName + "::lock::getOrCreate")
                    .withWorldId(worldId)
                    .withEntityId(0)
                    .withAttribute("scope", "world")
                    .withAttribute("lockId", ownLockId)
                    .Build());
        }

        public void Release()
        {
            bool owned;
            lock (sync)
            {
                // Both conditions are read under one lock so they reflect the same event; the
                // delete request is then published outside it.
                owned = ownLockId.Equals(lockId) && lockState.Equals(GlobalLockState.LOCKED);
            }
            if (owned)
            {
                eventBus.Publish(
                    Event.NewEvent()
                        .withActivity(entityName + "::lock::delete")
                        .withWorldId(worldId)
                        .withEntityId(0)
                        .Build());
            }
        }

        public void ForceRelease()
        {
            bool locked;
            lock (sync)
            {
                locked = lockState.Equals(GlobalLockState.LOCKED);
            }
            if (locked)
            {
                eventBus.Publish(
                    Event.NewEvent()
                        .withActivity(entityName + "::lock::delete")
                        .withWorldId(worldId)
                        .withEntityId(0)
                        .Build());
            }
        }

        private void HandleLockEvent(Event evt)
        {
            lock (sync)
            {
                if (evt.Activity.Equals(entityName + "::lock::deleted"))
                {
                    lockId = null;
                    lockState = GlobalLockState.UNLOCKED;
                }
                else
                {
                    // Any lock event other than "::lock::deleted" counts as a lock, and it must
                    // carry a "lockId" attribute or the indexer throws KeyNotFoundException.
                    lockId = evt.Attributes.Values["lockId"];
                    lockState = GlobalLockState.LOCKED;
                }
            }
            // The handler is called outside sync, so a slow handler does not block LockState or
            // Owned readers on other threads.
            if (globalLockChangedHandler != null)
            {
                globalLockChangedHandler(this, this);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                eventBus.Unsubscribe(lockEntitySubscription);
                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
