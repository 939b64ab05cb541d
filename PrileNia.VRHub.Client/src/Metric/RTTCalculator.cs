/*
 * Keeps an exponentially weighted RTT and its mean deviation in seconds; after a reset the next
 * sample starts the estimate over.
 */
using System;

namespace PrileNia.VRHub.Client.Metric {
    class RTTCalculator {
        private bool init;
        private double rtt;
        private double smoothedRTT;
        private double rttVar;

        public RTTCalculator() {
            RTTReset();
        }

        public double RTT {
            get {
                return rtt;
            }
        }

        public double SmoothedRTT {
            get {
                return smoothedRTT;
            }
        }

        public double RTTVar {
            get {
                return rttVar;
            }
        }

        public void RTTReset() {
            init = false;
        }

        public void UpdateRTT(int measuredRTT) {
            rtt = (double)measuredRTT / 1000;
            if (!init) {
                RTTInit();
                init = true;
                return;
            }
            // The variance uses the old smoothed value, so it must run first. After an initial 0.2
            // s sample, a 0.28 s sample gives var 0.075+0.02=0.095 and smoothed 0.175+0.035=0.21.
            rttVar = 0.75 * rttVar + 0.25 * Math.Abs(smoothedRTT - rtt);
            smoothedRTT = 0.875 * smoothedRTT + 0.125 * rtt;
        }

        private void RTTInit() {
            smoothedRTT = rtt;
            rttVar = rtt / 2;
        }
    }
}
