/*
 * Connects local code to a remote event stream in both directions. Publish puts outgoing events
 * into a queue, and one dedicated thread drains it and hands each event to the current sender, so
 * publishers never wait on sending. Incoming events from the sink reach EventReceived. Under
 * subscriptionLock, it runs every subscription without activity groups and then the group whose
 * key matches the event's activity groups. A subscription gets either its own EventQueue for
 * polling or a handler. The queue-backed ones can switch into a replay mode that HistoricEvents
 * coordinates through IsHistoricAligned and SetHistoricCorrelationId.
 */
using PrileNia.VRHub.Client.EventInterface;
using PrileNia.VRHub.Client.EventModel;
using PrileNia.VRHub.Client.Utilities.Collections;
using PrileNia.VRHub.Client.Utilities.Concurrent;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using EventHandler = PrileNia.VRHub.Client.EventInterface.EventHandler;

namespace PrileNia.VRHub.Client.EventProcessing
{
    public class EventBus
    {
        private object subscriptionLock = new object();
        private IEventSender? sender;
        private IEventSink? sink;

        private IQueue<Event> senderQueue = new BlockingQueue<Event>();
        private Thread thread;

        private bool disposed = false;

        /// <summary>
        /// Subscriptions are split so that an incoming event costs one dictionary lookup: those
        /// without activity groups see every event, and the rest sit under their exact
        /// activityGroups string.
        /// </summary>
        private SubscriptionGroup subscriptionsWithoutActivityGroups = new SubscriptionGroup();
        private Dictionary<string, SubscriptionGroup> subscriptionsByActivityGroups = new Dictionary<string, SubscriptionGroup>();

        public EventBus()
        {
            // One worker sends events in the order it dequeues them. A null event is the stop
            // marker, so publishing null ends the worker.
            thread = new Thread(() =>
            {
                bool stop = false;
                while (!stop)
                {
                    Event evt = senderQueue.Dequeue();
                    if (evt == null)
                    {
                        stop = true;
                    }
                    else
                    {
                        // sender is read again for each event, so a SetSource call while running
                        // redirects later sends; with no sender, the event is dropped here.
                        if (sender != null)
                        {
                            sender.SendEvent(evt);
                        }
                    }
                }
            });
            thread.Start();
        }

        /// <summary>
        /// The one source serves both as the sender of published events and as the sink of
        /// received ones.
        /// </summary>
        public void SetSource(IEventSource source)
        {
            SetSource(source, source);
        }

        public void SetSource(IEventSender? sender, IEventSink? sink)
        {
            // The previous sink, if any, stops delivering to this bus.
            if (this.sink != null)
            {
                // Removing a newly made delegate works because delegates compare equal by target
                // and method.
                this.sink.EventReceived -= new EventHandler(EventReceived);
            }
            this.sender = sender;
            this.sink = sink;
            if (sink != null)
            {
                sink.EventReceived += new EventHandler(EventReceived);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // The stop marker is enqueued whether or not a sender is set, so the sender thread
                // always ends.
                senderQueue.Enqueue(null);
                // Dispose returns only after the worker thread has ended.
                thread.Join();
                if (sink != null)
                {
                    sink.EventReceived -= new EventHandler(EventReceived);
                }
                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        public void Publish(Event evt)
        {
            // With no sender set, events are discarded rather than kept for a later SetSource.
            if (sender == null)
            {
                return;
            }
            senderQueue.Enqueue(evt);
        }

        public Subscription Subscribe()
        {
            return Subscribe(null, (EventFilter?)null);
        }

        public Subscription Subscribe(string? activityGroups)
        {
            return Subscribe(activityGroups, (EventFilter?)null);
        }

        public Subscription Subscribe(EventFilter filter)
        {
            return Subscribe(null, filter);
        }

        public Subscription Subscribe(string? activityGroups, EventFilter? filter)
        {
            // Every overload without a handler ends here and gets an EventQueue, the one kind of
            // subscription that takes part in historic replay.
            return Subscribe(activityGroups, filter, null, new EventQueue());
        }

        public Subscription Subscribe(string? activityGroups, EventHandler handler)
        {
            return Subscribe(activityGroups, null, handler);
        }

        public Subscription Subscribe(EventFilter? filter, EventHandler handler)
        {
            return Subscribe(null, filter, handler);
        }

        public Subscription Subscribe(string? activityGroups, EventFilter? filter, EventHandler? handler)
        {
            return Subscribe(activityGroups, filter, handler, null);
        }

        private Subscription Subscribe(string? activityGroups, EventFilter? filter, EventHandler? handler, EventQueue? queue)
        {
            lock (subscriptionLock)
            {
                Subscription subscription = new Subscription(Guid.NewGuid(), activityGroups, filter, handler, queue);
                // Subscriptions with the same activityGroups string share one group, created on
                // first use.
                if (subscription.HasActivityGroups())
                {
                    SubscriptionGroup? subscriptionGroup = CollectionUtil.GetValueOrDefault<string, SubscriptionGroup>(subscriptionsByActivityGroups, subscription.ActivityGroups!, null);
                    if (subscriptionGroup == null)
                    {
                        subscriptionGroup = new SubscriptionGroup();
                        subscriptionsByActivityGroups.Add(subscription.ActivityGroups!, subscriptionGroup);
                    }

                    subscriptionGroup.Add(subscription);
                }
                else
                {
                    subscriptionsWithoutActivityGroups.Add(subscription);
                }
                return subscription;
            }
        }

        public void Unsubscribe(Subscription subscription)
        {
            lock (subscriptionLock)
            {
                if (subscription.HasActivityGroups())
                {
                    SubscriptionGroup? subscriptionGroup = CollectionUtil.GetValueOrDefault<string, SubscriptionGroup>(subscriptionsByActivityGroups, subscription.ActivityGroups!, null);
                    if (subscriptionGroup != null)
                    {
                        subscriptionGroup.Remove(subscription);
                        if (subscriptionGroup.IsEmpty())
                        {
                            // An emptied group is removed so that EventReceived finds no stale
                            // entry. A second Unsubscribe of the same subscription finds nothing
                            // and does nothing.
                            subscriptionsByActivityGroups.Remove(subscription.ActivityGroups!);
                        }
                    }
                }
                else
                {
                    subscriptionsWithoutActivityGroups.Remove(subscription);
                }
            }
        }

        public Event? RequestReply(Event requestEvent, double timeoutInSec)
        {
            BlockingQueue<Event> queue = new BlockingQueue<Event>();
            // Subscribing before publishing ensures that a reply arriving on the receive thread is
            // caught. The filter matches on correlation id, so requestEvent.CorrelationId must be
            // set or the filter throws NullReferenceException on the first incoming event.
            Subscription subscription = Subscribe(
                delegate (Event evt) { return requestEvent.CorrelationId!.Equals(evt.CorrelationId); },
                delegate (object sender, Event evt) { queue.Enqueue(evt); });
            Publish(requestEvent);
            Event result = queue.Dequeue(timeoutInSec);
            // Once the subscription is removed, later replies with the same correlation id no
            // longer reach this call's queue.
            Unsubscribe(subscription);
            return result;
        }


        public HistoricEvents GetHistoricEvents(Event evt, EventFilter doneFilter)
        {
            // Only one replay may run at a time. A replay still active, or a live backlog not yet
            // consumed after the last one, makes this throw.
            if (!IsHistoricAligned())
            {
                throw new ArgumentException("Get historic events already active");
            }
            return new HistoricEvents(this, evt, doneFilter);
        }

        /// <summary>
        /// True only when every queue-backed subscription is live and has consumed the live events
        /// that were buffered when the last replay ended; subscriptions with only a handler are
        /// ignored.
        /// </summary>
        internal bool IsHistoricAligned()
        {
            lock (subscriptionLock)
            {
                foreach (Subscription subscription in subscriptionsWithoutActivityGroups.Subscriptions)
                {
                    if (subscription.queue != null
                        && !subscription.queue.isHistoricAligned())
                    {
                        return false;
                    }
                }
                foreach (SubscriptionGroup subscriptionGroup in subscriptionsByActivityGroups.Values)
                {
                    foreach (Subscription subscription in subscriptionGroup.Subscriptions)
                    {
                        if (subscription.queue != null
                            && !subscription.queue.isHistoricAligned())
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Passing null ends the replay on every queue. Subscriptions created after this call do
        /// not get the id.
        /// </summary>
        internal void SetHistoricCorrelationId(string correlationId)
        {
            lock (subscriptionLock)
            {
                foreach (Subscription subscription in subscriptionsWithoutActivityGroups.Subscriptions)
                {
                    if (subscription.queue != null)
                    {
                        subscription.queue.setHistoricCorrelationId(correlationId);
                    }
                }
                foreach (SubscriptionGroup subscriptionGroup in subscriptionsByActivityGroups.Values)
                {
                    foreach (Subscription subscription in subscriptionGroup.Subscriptions)
                    {
                        if (subscription.queue != null)
                        {
                            subscription.queue.setHistoricCorrelationId(correlationId);
                        }
                    }
                }
            }
        }

        private void HandleEvent(SubscriptionGroup subscriptionGroup, Event evt)
        {
            foreach (Subscription subscription in subscriptionGroup.Subscriptions)
            {
                HandleEvent(subscription, evt);
            }
        }

        /// <summary>
        /// A failing filter stops both the queue and the handler. A subscription with both gets the
        /// event queued first and then handled.
        /// </summary>
        private void HandleEvent(Subscription subscription, Event evt)
        {
            if (subscription.HasFilter())
            {
                if (!subscription.Filter!(evt))
                {
                    return;
                }
            }
            if (subscription.Queue != null)
            {
                subscription.Queue.Enqueue(evt);
            }
            if (subscription.Handler != null)
            {
                subscription.Handler(this, evt);
            }
        }

        /// <summary>
        /// Handlers run on the sink's thread while subscriptionLock is held, so a slow handler
        /// delays delivery as well as Subscribe and Unsubscribe calls from other threads.
        /// </summary>
        private void EventReceived(object sender, Event evt)
        {
            lock (subscriptionLock)
            {
                HandleEvent(subscriptionsWithoutActivityGroups, evt);

                SubscriptionGroup? eventSubscriptionGroup = CollectionUtil.GetValueOrDefault<string, SubscriptionGroup>(subscriptionsByActivityGroups, evt.GetActivityGroups(), null);
                if (eventSubscriptionGroup != null)
                {
                    HandleEvent(eventSubscriptionGroup!, evt);
                }
            }
        }

        /// <summary>
        /// A set of subscriptions keyed by their Guid; Add throws ArgumentException for an id
        /// already present.
        /// </summary>
        private class SubscriptionGroup
        {
            private Dictionary<Guid, Subscription> subscriptions = new Dictionary<Guid, Subscription>();

            internal SubscriptionGroup()
            {
            }

            /// <summary>
            /// A live view of the dictionary, so callers enumerate it only while holding
            /// subscriptionLock.
            /// </summary>
            internal Dictionary<Guid, Subscription>.ValueCollection Subscriptions
            {
                get { return subscriptions.Values; }
            }

            internal void Add(Subscription subscription)
            {
                subscriptions.Add(subscription.Id, subscription);
            }

            internal void Remove(Subscription subscription)
            {
                subscriptions.Remove(subscription.Id);
            }

            internal bool IsEmpty()
            {
                return subscriptions.Count == 0;
            }
        }
    }
}
