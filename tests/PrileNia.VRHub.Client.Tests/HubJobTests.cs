/*
 * Runs full clients against an in-process back end: each member signs in, connects to "lobby" and
 * joins world 3. The tests check that bus subscriptions, request/reply and historic replay work
 * across the hub, and that a global lock stays in step between two clients. They also check that
 * pings fill the client metric and that the watchdog drops the connection once the hub stops
 * answering. Dispose stops the back end after each test, and each member is disposed by its using
 * block first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PrileNia.VRHub.Client.EventModel;
using PrileNia.VRHub.Client.EventProcessing;
using PrileNia.VRHub.Client.EventProcessing.Concurrent;
using PrileNia.VRHub.Client.Utilities.Concurrent;
using StandIn.BackEnd;
using Xunit;
using EventHandler = PrileNia.VRHub.Client.EventInterface.EventHandler;

namespace PrileNia.VRHub.Client.Tests
{
    /// <summary>
    /// The event bus, the global lock, ping metering and the watchdog of clients connected to
    /// the hub stand-in through 002, in world 3 of instance lobby.
    /// </summary>
    public class HubJobTests : IDisposable
    {
        /// <summary>
        /// Start(0) is given port 0, so the back end does not need a fixed port.
        /// </summary>
        private readonly BackEnd backEnd = BackEnd.Start(0);

        public void Dispose()
        {
            backEnd.Dispose();
        }

        private Member Joined(string username, Action<VRHubClientInstanceConfiguration.Builder> tune = null)
        {
            // tune, when given, adjusts the configuration builder before connecting, for example
            // to shorten the ping or watchdog intervals.
            Member member = Calls.Connect(Calls.SignedIn(backEnd, username), "lobby", tune: tune);
            member.Join(3);
            return member;
        }

        private static Event.Builder InWorld(string activity)
        {
            return Event.NewEvent().withActivity(activity).withWorldId(3);
        }

        private static List<Event> Drain(Subscription subscription)
        {
            List<Event> events = new List<Event>();
            while (subscription.Queue.Count > 0)
            {
                Event evt = subscription.Queue.Dequeue();
                if (evt != null) events.Add(evt);
            }
            return events;
        }

        [Fact]
        public void EventBusThroughTheHub()
        {
            using (Member anna = Joined("anna"))
            using (Member ben = Joined("ben"))
            {
                // Subscriptions by filter (queued) and by activity group (handled).
                Subscription messages = ben.Bus.Subscribe(null, evt => evt.Activity == "chat::message");
                BlockingQueue<string> poses = new BlockingQueue<string>();
                ben.Bus.Subscribe("avatar::pose", (EventHandler)((sender, evt) => poses.Enqueue(evt.Activity)));
                Subscription log = ben.Bus.Subscribe(null, evt => evt.Activity == "log::entry");
                // Only "avatar::pose::moved" has the group "avatar::pose".
                // "avatar::pose::moved::fast" has a deeper group and "avatar::posed" has the group
                // "avatar", so the pose handler sees just one of these events. The filter queue
                // takes both "chat::message" events.
                foreach (string activity in new[] { "chat::message", "chat::typing", "avatar::pose::moved", "avatar::pose::moved::fast", "chat::message", "avatar::posed" })
                {
                    anna.Bus.Publish(InWorld(activity).Build());
                }
                for (int i = 0; i < 3; i++)
                {
                    anna.Bus.Publish(InWorld("log::entry").withAttribute("n", i.ToString()).Build());
                }
                // The marker is published last, so once ben has it, every earlier event from anna
                // has been delivered, and the queues can be checked without waiting.
                anna.Bus.Publish(InWorld("marker").Build());
                Assert.NotNull(ben.Next(evt => evt.Activity == "marker"));
                Assert.Equal(new[] { "chat::message", "chat::message" }, Drain(messages).Select(evt => evt.Activity));
                Assert.Equal("avatar::pose::moved", poses.Dequeue(0));
                // Dequeue(0) gives null at once on an empty queue, which shows that no second pose
                // event came.
                Assert.Null(poses.Dequeue(0));

                // Request/reply: ben answers echo requests; nobody answers the other one.
                ben.Bus.Subscribe(evt => evt.Activity == "echo::request", (EventHandler)((sender, evt) => ben.Bus.Publish(
                    InWorld("echo::reply").withCorrelationId(evt.CorrelationId).withAttribute("text", evt.Attributes.Values["text"].ToUpper()).Build())));
                Event reply = anna.Bus.RequestReply(InWorld("echo::request").withCorrelationIdAutoGuid().withAttribute("text", "hello").Build(), 5);
                Assert.Equal("echo::reply", reply.Activity);
                Assert.Equal("HELLO", reply.Attributes.Values["text"]);
                Stopwatch waited = Stopwatch.StartNew();
                // Nobody answers, so the call must give null only after about the 0.5 s timeout.
                // The upper bound of 3 s leaves room for slow runs.
                Assert.Null(anna.Bus.RequestReply(InWorld("nobody::request").withCorrelationIdAutoGuid().Build(), 0.5));
                Assert.InRange(waited.Elapsed.TotalSeconds, 0.45, 3);

                // History: the hub replays the world's log entries first; the live copies ben
                // already queued are skipped. (Every queued subscription takes part in a replay,
                // so the one no longer read goes first.)
                ben.Bus.Unsubscribe(messages);
                // The three live log entries must already be queued. When the hub replays the same
                // three, the bus drops the live copies by Id, leaving three events, not six.
                Assert.True(Calls.WaitFor(() => log.Queue.Count == 3));
                using (HistoricEvents history = ben.Bus.GetHistoricEvents(Event.NewEvent().withActivity("history::get").withWorldId(3)
                    .withCorrelationIdAutoGuid().Build(), evt => evt.Activity == "history::done"))
                {
                    List<Event> replayed = new List<Event>();
                    // Draining inside the wait collects events while the replay runs, until the
                    // done event ends it.
                    Assert.True(Calls.WaitFor(() => { replayed.AddRange(Drain(log)); return history.Done; }));
                    Assert.Equal(new[] { "0", "1", "2" }, replayed.Select(evt => evt.Attributes.Values["n"]));
                    Assert.All(replayed, evt => Assert.NotNull(evt.CorrelationId));
                }
            }
        }

        [Fact]
        public void GlobalLockBetweenTwoClients()
        {
            using (Member anna = Joined("anna"))
            using (Member ben = Joined("ben"))
            {
                BlockingQueue<GlobalLockState?> annaChanges = new BlockingQueue<GlobalLockState?>();
                BlockingQueue<GlobalLockState?> benChanges = new BlockingQueue<GlobalLockState?>();
                GlobalLock annaLock = new GlobalLock(anna.Bus, 3, "door", (sender, changed) => annaChanges.Enqueue(changed.LockState));
                GlobalLock benLock = new GlobalLock(ben.Bus, 3, "door", (sender, changed) => benChanges.Enqueue(changed.LockState));
                // Each lock's initial query gives one UNLOCKED change, read here so that later
                // checks see only new changes.
                Assert.Equal(GlobalLockState.UNLOCKED, annaChanges.Dequeue(5));
                Assert.Equal(GlobalLockState.UNLOCKED, benChanges.Dequeue(5));

                annaLock.TryAcquire();
                Assert.Equal(GlobalLockState.LOCKED, annaChanges.Dequeue(5));
                // anna's acquire is broadcast, so both locks turn LOCKED, but only anna's lockId
                // matches her own request.
                Assert.Equal(GlobalLockState.LOCKED, benChanges.Dequeue(5));
                Assert.True(annaLock.Owned);
                Assert.False(benLock.Owned);

                // ben's try gets the lock as it is, still anna's; his release sends nothing
                // (the hub answers his next request only after anything sent before it).
                benLock.TryAcquire();
                Assert.Equal(GlobalLockState.LOCKED, benChanges.Dequeue(5));
                Assert.False(benLock.Owned);
                benLock.Release();
                // Joining again makes a round trip to the hub. Once it is answered, any event
                // caused by ben's Release would already have come, so an empty queue proves none
                // was sent.
                ben.Join(3);
                Assert.Null(benChanges.Dequeue(0));

                annaLock.Release();
                Assert.Equal(GlobalLockState.UNLOCKED, annaChanges.Dequeue(5));
                Assert.Equal(GlobalLockState.UNLOCKED, benChanges.Dequeue(5));

                // After anna's release, ben's retry creates the lock with his own lockId, so
                // ownership passes to him and anna's lock sees LOCKED without owning it.
                benLock.TryAcquire();
                Assert.Equal(GlobalLockState.LOCKED, benChanges.Dequeue(5));
                Assert.True(benLock.Owned);
                Assert.Equal(GlobalLockState.LOCKED, annaChanges.Dequeue(5));
                Assert.False(annaLock.Owned);
                annaLock.Dispose();
                benLock.Dispose();
            }
        }

        [Fact]
        public void PingMetersRoundTripAndServerClock()
        {
            using (Member anna = Joined("anna", b => b.WithPingIntervalInSec(0.1)))
            {
                // The metric turns valid once a pong has come back. Five or more events sent by
                // the hub, at a 0.1 s ping interval, show repeated pongs.
                Assert.True(Calls.WaitFor(() => anna.Instance.ClientMetric.Valid));
                Assert.True(Calls.WaitFor(() => backEnd.Hub.Connections.Single().Metric.EventsOut >= 5), "several pongs");

                Assert.InRange(anna.Instance.ClientMetric.SmoothedRTT, 0, 2);
                Assert.InRange(anna.Instance.ClientMetric.SmoothedLatency, 0, 1);
                long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                // The server clock must lie within 2 s of the local Unix time in milliseconds; the
                // RTT and latency bounds above are loose in the same way.
                Assert.InRange(anna.Instance.ClientMetric.ServerClock, now - 2000, now + 2000);

                anna.Instance.Disconnect();
                // Disconnect resets the metric to invalid.
                Assert.False(anna.Instance.ClientMetric.Valid);
            }
        }

        [Fact]
        public void WatchdogDisconnectsWhenTheHubFallsSilent()
        {
            // Pings every 0.2 s keep traffic coming well inside the 3 s inactive timeout, and the
            // watchdog checks every 0.1 s.
            using (Member anna = Joined("anna", b => b.WithPingIntervalInSec(0.2).WithWatchdogIntervalInSec(0.1).WithInactiveTimeoutInSec(3)))
            {
                Assert.True(Calls.WaitFor(() => anna.Instance.ClientMetric.Valid));
                // Pongs keep the connection alive past the inactive timeout.
                Assert.False(Calls.WaitFor(() => !anna.Instance.Connected, 4));

                // A silent hub sends no more pongs, so the time since the last incoming event
                // grows until it passes the inactive timeout.
                backEnd.Hub.Silent = true;
                Stopwatch silent = Stopwatch.StartNew();
                Assert.True(Calls.WaitFor(() => !anna.Instance.Connected, 9));
                // Before the 10 s socket read timeout could end it.
                Assert.InRange(silent.Elapsed.TotalSeconds, 2, 9.5);
                // The hub also drops the connection after the client disconnects.
                Assert.True(Calls.WaitFor(() => backEnd.Hub.Connections.Count == 0));
            }
        }
    }
}
