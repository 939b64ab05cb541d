/*
 * Drives an EventBus through a LoopbackSource. The tests read what the bus sends from source.Sent,
 * feed hub events in with source.Receive, and let source.Responder answer each sent event with a
 * list of events. They cover send order, filter and activity-group subscriptions, request/reply
 * with its timeout, and historic replay. In a replay, events carrying the request's correlation id
 * come before live ones, and live events whose Id was already replayed are dropped. Dispose ends
 * the bus's sender thread even when no source was ever set.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using PrileNia.VRHub.Client.EventModel;
using PrileNia.VRHub.Client.EventProcessing;
using Xunit;

namespace PrileNia.VRHub.Client.Tests
{
    public class EventBusTests : IDisposable
    {
        private readonly LoopbackSource source = new LoopbackSource();
        private readonly EventBus bus = new EventBus();

        public EventBusTests()
        {
            // The source must be set before any test publishes or receives.
            bus.SetSource(source);
        }

        public void Dispose()
        {
            bus.Dispose();
        }

        private static Event NewEvent(string activity)
        {
            return Event.NewEvent().withActivity(activity).Build();
        }

        private static Event Item(Guid? id, string correlationId)
        {
            Event.Builder builder = Event.NewEvent().withActivity("item");
            if (id != null) builder.withAttribute("id", id.ToString());
            if (correlationId != null) builder.withCorrelationId(correlationId);
            return builder.Build();
        }

        private static List<Event> Drain(Subscription subscription)
        {
            List<Event> events = new List<Event>();
            // Null entries in the queue are skipped, so only real events are counted.
            while (subscription.Queue.Count > 0)
            {
                Event evt = subscription.Queue.Dequeue();
                if (evt != null) events.Add(evt);
            }
            return events;
        }

        [Fact]
        public void PublishedEventsReachTheSenderInOrder()
        {
            Event first = NewEvent("first");
            Event second = NewEvent("second");
            bus.Publish(first);
            bus.Publish(second);

            // Published events leave through the sender in publish order; Dequeue waits up to 5 s
            // for each one.
            Assert.Same(first, source.Sent.Dequeue(5));
            Assert.Same(second, source.Sent.Dequeue(5));
        }

        [Fact]
        public void FilterSubscriptionQueuesMatchingEventsUntilUnsubscribed()
        {
            Subscription subscription = bus.Subscribe(evt => evt.Activity.StartsWith("chat"));
            source.Receive(NewEvent("chat::message"));
            source.Receive(NewEvent("ping"));
            bus.Unsubscribe(subscription);
            // The event that arrives after Unsubscribe is not queued, while the event queued
            // earlier can still be drained.
            source.Receive(NewEvent("chat::other"));

            Assert.Equal(new[] { "chat::message" }, Drain(subscription).ConvertAll(evt => evt.Activity));
        }

        [Fact]
        public void ActivityGroupSubscriptionMatchesTheGroupExactly()
        {
            List<string> received = new List<string>();
            // A group matches only when the activity minus its last element equals it exactly.
            // "entity::audioInfo::created" has the group "entity::audioInfo", and
            // "entity::audio::x::created" has "entity::audio::x", so neither matches.
            bus.Subscribe("entity::audio", (sender, evt) => received.Add(evt.Activity));
            source.Receive(NewEvent("entity::audio::created"));
            source.Receive(NewEvent("entity::audioInfo::created"));
            source.Receive(NewEvent("entity::audio::x::created"));

            Assert.Equal(new[] { "entity::audio::created" }, received);
        }

        [Fact]
        public void RequestReplyReturnsTheAnswerWithTheSameCorrelationId()
        {
            source.Responder = evt => new[] { Event.NewEvent().withActivity("echo::reply").withCorrelationId(evt.CorrelationId).Build() };

            // The Responder copies the request's correlation id onto the reply, which is how
            // RequestReply recognizes its answer.
            Event reply = bus.RequestReply(Event.NewEvent().withActivity("echo").withCorrelationIdAutoGuid().Build(), 5);

            Assert.Equal("echo::reply", reply.Activity);
        }

        [Fact]
        public void RequestReplyReturnsNullOnTimeout()
        {
            // No Responder is set, so nothing answers, and the call gives null after about 0.2 s.
            Assert.Null(bus.RequestReply(Event.NewEvent().withActivity("echo").withCorrelationIdAutoGuid().Build(), 0.2));
        }

        [Fact]
        public void HistoricEventsComeFirstAndLiveDuplicatesAreSkipped()
        {
            Guid a = Guid.NewGuid(), b = Guid.NewGuid(), c = Guid.NewGuid();
            Subscription subscription = bus.Subscribe(null, evt => evt.Activity == "item");
            // The replay, with correlation id c1, holds a and b. The live events are b, c and a.
            // The replayed events come first as a, b; live b and a repeat replayed ids and are
            // dropped; live c follows. The result is a, b, c. The "history::done" event ends the
            // replay.
            source.Responder = evt => evt.Activity != "history::get" ? new Event[0] : new[] {
                Item(b, null), Item(a, "c1"), Item(c, null), Item(b, "c1"), Item(a, null),
                Event.NewEvent().withActivity("history::done").withCorrelationId("c1").Build() };

            using (HistoricEvents history = bus.GetHistoricEvents(
                Event.NewEvent().withActivity("history::get").withCorrelationId("c1").Build(),
                evt => evt.Activity == "history::done"))
            {
                // This waits until the history request has left the sender, which is when the
                // Responder's events are delivered.
                source.Sent.Dequeue(5);

                // The last live event repeats a replayed one, so it is skipped at the end.
                Assert.Equal(new[] { a, b, c }, Drain(subscription).ConvertAll(evt => evt.Id));
                Assert.True(history.Done);
            }
        }

        [Fact]
        public void HistoricReplayKeepsEventsWithoutId()
        {
            // None of these items has an Id, so none can be taken for a repeat: both replayed
            // items and the one live item are kept, three in all.
            Subscription subscription = bus.Subscribe(null, evt => evt.Activity == "item");
            source.Responder = evt => evt.Activity != "history::get" ? new Event[0] : new[] {
                Item(null, "c1"), Item(null, "c1"), Item(null, null),
                Event.NewEvent().withActivity("history::done").withCorrelationId("c1").Build() };

            using (bus.GetHistoricEvents(
                Event.NewEvent().withActivity("history::get").withCorrelationId("c1").Build(),
                evt => evt.Activity == "history::done"))
            {
                source.Sent.Dequeue(5);

                Assert.Equal(3, Drain(subscription).Count);
            }
        }

        [Fact]
        public void AReplayDisposedBeforeItsEndLetsLiveEventsThrough()
        {
            Subscription subscription = bus.Subscribe(null, evt => evt.Activity == "item");
            // No Responder answers, so "history::done" never comes. Disposing the replay at once
            // must stop it from holding back live events.
            using (bus.GetHistoricEvents(
                Event.NewEvent().withActivity("history::get").withCorrelationId("c1").Build(),
                evt => evt.Activity == "history::done"))
            {
            }
            source.Receive(Item(Guid.NewGuid(), null));

            Assert.Single(Drain(subscription));
        }

        [Fact]
        public void DisposeWithoutSenderStopsTheSenderThread()
        {
            EventBus unconnected = new EventBus();
            // Reflection reads the private "thread" field. IsAlive being false right after Dispose
            // shows that Dispose waits for the thread to end, even with no source set.
            Thread thread = (Thread)typeof(EventBus).GetField("thread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(unconnected);

            unconnected.Dispose();

            Assert.False(thread.IsAlive);
        }
    }
}
