using System;
using PrileNia.VRHub.Client.EventInterface;
using PrileNia.VRHub.Client.EventModel;
using PrileNia.VRHub.Client.Utilities.Concurrent;
using EventHandler = PrileNia.VRHub.Client.EventInterface.EventHandler;

namespace PrileNia.VRHub.Client.Tests
{
    /// <summary>
    /// Stands in for the hub connection: sent events are first answered through Responder (as
    /// incoming events, on the sending thread) and then recorded in Sent.
    /// </summary>
    internal class LoopbackSource : IEventSource
    {
        public event EventHandler EventReceived;

        public readonly BlockingQueue<Event> Sent = new BlockingQueue<Event>();

        public Func<Event, Event[]> Responder = evt => new Event[0];

        public void SendEvent(Event evt)
        {
            foreach (Event reply in Responder(evt))
            {
                Receive(reply);
            }
            Sent.Enqueue(evt);
        }

        public void Receive(Event evt)
        {
            EventReceived?.Invoke(this, evt);
        }
    }
}
