/*
 * Moves event handling onto one worker thread. ProcessEvent, exposed through the EventHandler
 * property, only enqueues. The worker passes each event to nextEventHandler one at a time, with
 * this processor as sender. The thread starts in the constructor and ends when Dispose enqueues
 * the null stop marker and waits for it.
 */
using PrileNia.VRHub.Client.EventInterface;
using PrileNia.VRHub.Client.EventModel;
using PrileNia.VRHub.Client.Utilities.Collections;
using PrileNia.VRHub.Client.Utilities.Concurrent;
using System;
using System.Collections.Concurrent;
using System.Threading;
using EventHandler = PrileNia.VRHub.Client.EventInterface.EventHandler;

namespace PrileNia.VRHub.Client.EventProcessing
{
    public class EventProcessor
    {
        private IQueue<Event> processorQueue = new BlockingQueue<Event>();
        private EventHandler nextEventHandler;
        private Thread? thread;

        private bool disposed = false;

        public EventProcessor(EventHandler nextEventHandler)
        {
            this.nextEventHandler = nextEventHandler;

            Start();
        }

        public EventHandler EventHandler
        {
            // Each read makes a new delegate, but delegates over the same method and target
            // compare equal, so it can be removed from an event after being added.
            get { return ProcessEvent; }
        }

        private void Start()
        {
            thread = new Thread(() =>
            {
                bool stop = false;
                while (!stop)
                {
                    Event evt = processorQueue.Dequeue();
                    if (evt == null)
                    {
                        stop = true;
                    }
                    else
                    {
                        nextEventHandler(this, evt);
                    }
                }
            });
            thread.Start();
        }

        private void Stop()
        {
            if (thread != null)
            {
                processorQueue.Enqueue(null);
                thread.Join();
                // Clearing thread makes a second Stop do nothing; events enqueued afterwards are
                // never handled.
                thread = null;
            }
        }

        private void ProcessEvent(object sender, Event evt)
        {
            processorQueue.Enqueue(evt);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                Stop();
                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
