/*
 * Runs a background thread that checks the attached client once per interval. It disconnects the
 * client when no event of any kind has arrived within the inactivity timeout, or when the valid
 * smoothed one-way latency is above the threshold. Every received event refreshes a shared
 * timestamp under a lock, because the event handler and the check thread both use it. The thread
 * starts in the constructor, idles until SetClientInstance, and is stopped and joined by Dispose.
 */
using PrileNia.VRHub.Client.EventInterface;
using PrileNia.VRHub.Client.EventModel;
using PrileNia.VRHub.Client.Metric;
using PrileNia.VRHub.Client.Utilities.Concurrent;
using PrileNia.VRHub.Client.Utilities.Logging;
using System;
using System.Threading;

namespace PrileNia.VRHub.Client.Monitor {
    public class ClientWatchdog {
        private static readonly ILogger logger = LoggerFactory.GetLogger();
        private static readonly DateTime StartOfEpoch = new DateTime(1970, 1, 1);

        private readonly object lastEventReceivedTimeLock = new object();
        private readonly BlockingQueue<bool> watchdogSignalQueue = new BlockingQueue<bool>();

        private VRHubClientInstance clientInstance;
        private double intervalInSec;
        private double inactiveTimeoutInSec;
        private double latencyThresholdInSec;
        private double lastEventReceivedTime;
        private Thread thread;
        private bool disposed = false;

        public ClientWatchdog(double intervalInSec, double inactiveTimeoutInSec, double latencyThresholdInSec) {
            this.intervalInSec = intervalInSec;
            this.inactiveTimeoutInSec = inactiveTimeoutInSec;
            this.latencyThresholdInSec = latencyThresholdInSec;
            Start();
        }

        public void SetClientInstance(VRHubClientInstance clientInstance) {
            this.clientInstance = clientInstance;
            // Resets the timestamp before subscribing. Left at 0 it would be decades old, and the
            // first check would time out at once.
            SetLastEventReceivedTimeWithNow();
            clientInstance.VRHubClient.EventReceived += HandleEventReceived;
        }

        private void Start() {
            thread = new Thread(() =>
            {
                bool stop = false;
                while (!stop) {
                    // Only the true enqueued by Stop ends the loop; any other result runs a check.
                    if (watchdogSignalQueue.Dequeue(intervalInSec)) {
                        stop = true;
                        continue;
                    }
                    CheckConnection();
                }
            });
            thread.Start();
        }

        private void Stop() {
            if (thread != null) {
                watchdogSignalQueue.Enqueue(true);
                thread.Join();
                thread = null;
            }
        }

        private void HandleEventReceived(object sender, Event evt) {
            SetLastEventReceivedTimeWithNow();
        }

        private void CheckConnection() {
            if (clientInstance == null || !clientInstance.Connected) {
                return;
            }
            if (IsInactiveTimeout()) {
                logger.Warn("Connection inactive ... disconnect.");
                clientInstance.Disconnect(true);
                return;
            }
            ClientMetric clientMetric = clientInstance.ClientMetric;
            // Latency counts only after a pong has marked the metric valid, so values from before
            // the first pong are ignored.
            if (clientMetric.Valid) {
                // E.g. a smoothed RTT of 0.5 s gives 0.25 s of latency, which disconnects the
                // client when the threshold is 0.2 s.
                if (clientMetric.SmoothedLatency > latencyThresholdInSec) {
                    logger.Warn("Connection latency threshold exceeded ... disconnect");
                    clientInstance.Disconnect(true);
                }
            }
        }

        private void SetLastEventReceivedTimeWithNow() {
            lock (lastEventReceivedTimeLock) {
                lastEventReceivedTime = Now();
            }
        }

        private bool IsInactiveTimeout() {
            lock (lastEventReceivedTimeLock) {
                // E.g. with the last event at 100.0 s, a check at 110.5 s and a 10 s timeout, 10.5
                // > 10, so the connection times out.
                return Now() - lastEventReceivedTime > inactiveTimeoutInSec;
            }
        }

        private double Now() {
            // Seconds since 1970 in UTC, kept as a double so gaps of less than a second still
            // count.
            return (DateTime.UtcNow - StartOfEpoch).TotalSeconds;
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
