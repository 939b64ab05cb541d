/*
 * Runs a background thread that sends a ping event carrying the current client clock once per
 * interval. Each pong reply is turned into an RTT update, a clock alignment and a validity update
 * on the instance's ClientMeter. The thread starts in the constructor but does nothing until
 * SetClientInstance supplies an instance, which also subscribes the pong handler. Dispose signals
 * and joins the thread, then unsubscribes.
 */
using PrileNia.VRHub.Client.EventInterface;
using PrileNia.VRHub.Client.EventModel;
using PrileNia.VRHub.Client.Utilities;
using PrileNia.VRHub.Client.Utilities.Concurrent;
using PrileNia.VRHub.Client.Utilities.Logging;
using System;
using System.Threading;

namespace PrileNia.VRHub.Client.Monitor {
    class ClientMonitor {
        private static readonly ILogger logger = LoggerFactory.GetLogger();
        private static readonly DateTime StartOfEpoch = new DateTime(1970, 1, 1);

        private readonly BlockingQueue<bool> pingSignalQueue = new BlockingQueue<bool>();

        private VRHubClientInstance clientInstance;
        private double pingIntervalInSec;
        private Thread thread;
        private bool disposed = false;

        public ClientMonitor(double pingIntervalInSec) {
            this.pingIntervalInSec = pingIntervalInSec;
            Start();
        }

        public void SetClientInstance(VRHubClientInstance clientInstance) {
            this.clientInstance = clientInstance;
            clientInstance.VRHubClient.EventReceived += HandleEventReceived;
        }

        private void Start() {
            thread = new Thread(() =>
            {
                bool stop = false;
                while (!stop) {
                    // Waits up to the interval for a signal. Only the true that Stop enqueues ends
                    // the loop; any other result sends a ping.
                    if (pingSignalQueue.Dequeue(pingIntervalInSec)) {
                        stop = true;
                        continue;
                    }
                    SendPing();
                }
            });
            thread.Start();
        }

        private void Stop() {
            if (thread != null) {
                // Wakes the waiting thread at once instead of after the interval, and Join waits
                // for any ping in progress to finish.
                pingSignalQueue.Enqueue(true);
                thread.Join();
                thread = null;
            }
        }

        private void HandleEventReceived(object sender, Event evt) {
            if (evt.Activity.Equals("pong")) {
                var attributes = evt.Attributes.Values;
                if (attributes.TryGetValue("clientClock", out var clientClockText)) {
                    var clientMeter = clientInstance.ClientMeter;
                    long clientClock = long.Parse(clientClockText);
                    // The pong echoes the clock sent in the ping, so the current time minus that
                    // value is the full round trip.
                    int measuredRTT = (int)(DateTimeUtil.NowEpoch() - clientClock);
                    // After a reset this sample reinitialises the estimate to a window of 0 to
                    // twice itself, so the clock alignment that follows always accepts it.
                    clientMeter.UpdateRTT(measuredRTT);
                    clientMeter.AlignClock(clientClock, long.Parse(attributes["serverClock"]), measuredRTT);
                    clientMeter.SetValid(true);
                }
            }
        }

        private void SendPing() {
            if (clientInstance == null) {
                return;
            }
            if (!clientInstance.Connected) {
                // A dropped connection marks the metric invalid, which also resets the RTT
                // estimate for the next connection.
                clientInstance.ClientMeter.SetValid(false);
                return;
            }
            Event evt = Event.NewEvent()
                .withActivity("ping")
                .withAttribute("clientClock", DateTimeUtil.NowEpoch().ToString())
                .Build();
            clientInstance.VRHubClient.SendEvent(evt);
        }

        protected virtual void Dispose(bool disposing) {
            if (!disposed) {
                Stop();
                clientInstance.VRHubClient.EventReceived -= HandleEventReceived;
                disposed = true;
            }
        }

        public void Dispose() {
            Dispose(true);
        }
    }
}
