/*
 * Runs one replay of past events on an EventBus. The constructor puts every queue-backed
 * subscription into replay mode for the begin event's correlation id, subscribes a handler for the
 * done event, and then publishes the begin event. The done handler ends replay mode. Done turns
 * true once that has happened and every queue has consumed its buffered live backlog.
 */
using PrileNia.VRHub.Client.EventInterface;
using PrileNia.VRHub.Client.EventModel;
using System;
using System.Collections.Concurrent;

namespace PrileNia.VRHub.Client.EventProcessing
{
    public class HistoricEvents : IDisposable
    {
        private EventBus eventBus;
        private Event beginEvt;
        private EventFilter doneFilter;
        private Subscription subscription;

        private object doneLock = new object();
        private bool done = false;

        private bool disposed = false;

        public HistoricEvents(EventBus eventBus, Event beginEvt, EventFilter doneFilter)
        {
            if (beginEvt.CorrelationId == null || beginEvt.CorrelationId.Length == 0)
            {
                throw new ArgumentException("Correlation id must be set for getting historic events");
            }

            this.eventBus = eventBus;
            this.beginEvt = beginEvt;
            this.doneFilter = doneFilter;

            // Replay mode is set before publishing, so no reply can be routed as a live event.
            eventBus.SetHistoricCorrelationId(beginEvt.CorrelationId!);
            // This subscription has only a handler, so it gets no EventQueue and never holds back
            // IsHistoricAligned.
            subscription = eventBus.Subscribe(doneFilter,
                delegate(object sender, Event endEvt)
                {
                    lock(doneLock)
                    {
                        done = true;
                    }
                    eventBus.SetHistoricCorrelationId(null!);
                }
            );
            eventBus.Publish(beginEvt);
        }

        public bool Done
        {
            get { return IsDone(); }
        }

        private bool IsDone()
        {
            bool doneValue;
            lock (doneLock)
            {
                doneValue = done;
            }
            return doneValue && eventBus.IsHistoricAligned();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                eventBus.Unsubscribe(subscription);
                // Disposed before the done event arrived: the replay ends here.
                lock (doneLock)
                {
                    // Checking done under doneLock keeps a replay already ended by the done
                    // handler from being ended a second time.
                    if (!done)
                    {
                        eventBus.SetHistoricCorrelationId(null!);
                    }
                }
                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
