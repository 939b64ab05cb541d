/*
 * Holds the last published RTT, a validity flag and one client/server clock pair, and derives the
 * one-way latency and a running server clock from them.
 */
using PrileNia.VRHub.Client.Utilities;

namespace PrileNia.VRHub.Client.Metric {
    public class ClientMetric {

        private object sync = new object();

        private double smoothedRTT;
        private long clientClock;
        private long serverClock;

        private bool valid;

        public double SmoothedRTT {
            get {
                return smoothedRTT;
            }
        }

        public double SmoothedLatency {
            get {
                return smoothedRTT / 2;
            }
        }

        public long ServerClock {
            get {
                lock (sync) {
                    // Advances the stored server time by the client time elapsed since the pair
                    // was taken, and the lock keeps both values from the same UpdateClock call.
                    // E.g. the pair (1,000,105, 5,000) read at client time 1,000,605 gives 5,500.
                    return serverClock + (DateTimeUtil.NowEpoch() - clientClock);
                }
            }
        }

        public bool Valid {
            get {
                return valid;
            }
        }

        internal void SetSmoothedRTT(double smoothedRTT) {
            this.smoothedRTT = smoothedRTT;
        }

        internal void UpdateClock(long clientClock, long serverClock) {
            lock (sync) {
                this.clientClock = clientClock;
                this.serverClock = serverClock;
            }
        }

        internal void SetValid(bool valid) {
            this.valid = valid;
        }
    }
}
