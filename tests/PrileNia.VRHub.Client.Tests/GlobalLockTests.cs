/*
 * Checks a GlobalLock named "door" in world 7 against an EventBus fed by a LoopbackSource. The
 * lock sends its requests through the bus and changes state only when hub events arrive. The tests
 * cover the initial state query, state changes from created and deleted events, acquiring and
 * releasing, and how ForceRelease differs from Release. Every state change is recorded in changes
 * through the handler passed to the constructor.
 */
using System;
using System.Collections.Generic;
using PrileNia.VRHub.Client.EventModel;
using PrileNia.VRHub.Client.EventProcessing;
using PrileNia.VRHub.Client.EventProcessing.Concurrent;
using Xunit;

namespace PrileNia.VRHub.Client.Tests
{
    public class GlobalLockTests : IDisposable
    {
        private readonly LoopbackSource source = new LoopbackSource();
        private readonly EventBus bus = new EventBus();
        private readonly List<GlobalLockState> changes = new List<GlobalLockState>();
        private readonly GlobalLock globalLock;

        public GlobalLockTests()
        {
            bus.SetSource(source);
            // Creating the lock sends the "door::lock::get" query at once, so tests that check
            // later requests first dequeue that event.
            globalLock = new GlobalLock(bus, 7, "door", (sender, changed) => changes.Add(changed.LockState));
        }

        public void Dispose()
        {
            globalLock.Dispose();
            bus.Dispose();
        }

        private static Event HubEvent(string activity, string lockId)
        {
            // Entity id 0 matches the lock's own requests, as AsksTheHubForTheStateOnCreation
            // shows.
            Event.Builder builder = Event.NewEvent().withActivity(activity).withWorldId(7).withEntityId(0);
            if (lockId != null) builder.withAttribute("lockId", lockId);
            return builder.Build();
        }

        [Fact]
        public void AsksTheHubForTheStateOnCreation()
        {
            Event get = source.Sent.Dequeue(5);

            Assert.Equal("door::lock::get", get.Activity);
            Assert.Equal(7L, get.WorldId);
            Assert.Equal(0L, get.EntityId);
        }

        [Fact]
        public void StateFollowsTheHubsLockEvents()
        {
            // A created event with a foreign lockId locks the door without making this client its
            // owner.
            source.Receive(HubEvent("door::lock::created", "someone-else"));
            Assert.Equal(GlobalLockState.LOCKED, globalLock.LockState);
            Assert.False(globalLock.Owned);

            source.Receive(HubEvent("door::lock::deleted", null));
            Assert.Equal(GlobalLockState.UNLOCKED, globalLock.LockState);
            Assert.Equal(new[] { GlobalLockState.LOCKED, GlobalLockState.UNLOCKED }, changes);
        }

        [Fact]
        public void AcquireAndReleaseTakeEffectOnlyThroughTheHub()
        {
            source.Sent.Dequeue(5);
            // TryAcquire only sends a getOrCreate request with world scope and a fresh lockId. The
            // state stays UNLOCKED until the hub echoes that lockId back in a created event.
            globalLock.TryAcquire();
            Event request = source.Sent.Dequeue(5);
            Assert.Equal("door::lock::getOrCreate", request.Activity);
            Assert.Equal("world", request.Attributes.Values["scope"]);
            Assert.Equal(GlobalLockState.UNLOCKED, globalLock.LockState);

            source.Receive(HubEvent("door::lock::created", request.Attributes.Values["lockId"]));
            Assert.True(globalLock.Owned);

            globalLock.Release();
            Assert.Equal("door::lock::delete", source.Sent.Dequeue(5).Activity);
            // Release only sends the delete; ownership stays until the hub's deleted event
            // arrives.
            Assert.True(globalLock.Owned);
        }

        [Fact]
        public void ReleaseNeedsOwnershipForceReleaseOnlyALock()
        {
            source.Sent.Dequeue(5);
            source.Receive(HubEvent("door::lock::created", "someone-else"));

            globalLock.Release();
            // The lock belongs to someone else, so Release sends nothing and the queue stays empty
            // for 0.2 s. ForceRelease sends the delete anyway.
            Assert.Null(source.Sent.Dequeue(0.2));

            globalLock.ForceRelease();
            Assert.Equal("door::lock::delete", source.Sent.Dequeue(5).Activity);
        }
    }
}
