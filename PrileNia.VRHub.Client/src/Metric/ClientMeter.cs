/*
 * Turns ping round-trip samples into a smoothed RTT and a server clock offset, and publishes both
 * through one ClientMetric. UpdateRTT must run before AlignClock for the same pong, so the
 * acceptance window already includes that sample. SetValid(false) also restarts the smoothing from
 * the next sample.
 */
using PrileNia.VRHub.Client.Utilities;
using PrileNia.VRHub.Client.Utilities.Logging;

namespace PrileNia.VRHub.Client.Metric {
    public class ClientMeter {
        private static readonly ILogger logger = LoggerFactory.GetLogger();

        private readonly ClientMetric clientMetric = new ClientMetric();
        private readonly RTTCalculator rttCalculator = new RTTCalculator();

        public ClientMetric ClientMetric {
            get {
                return clientMetric;
            }
        }

        public void UpdateRTT(int rtt) {
            rttCalculator.UpdateRTT(rtt);
            clientMetric.SetSmoothedRTT(rttCalculator.SmoothedRTT);
            logger.Debug("Smoothed RTT = {0:F3}", rttCalculator.SmoothedRTT);
        }

        public void AlignClock(long clientClock, long serverClock, int measuredRTT) {
            // The integer RTT is treated as milliseconds and scaled to seconds, the unit
            // SmoothedRTT uses.
            double rtt = (double)measuredRTT / 1000;
            // Only samples within two variances of the smoothed RTT move the clock; with 0.21 s
            // and 0.095 s the window is 0.02 to 0.40 s.
            if (rtt >= (rttCalculator.SmoothedRTT - rttCalculator.RTTVar * 2) && rtt <= (rttCalculator.SmoothedRTT + rttCalculator.RTTVar * 2)) {
                // Adds half the smoothed RTT to the send time, e.g. 105 for 0.21 s, to estimate
                // when the server read its clock.
                long fixedClientClock = clientClock + (int)(rttCalculator.SmoothedRTT / 2 * 1000);
                logger.Debug("Align clock: clientClock={0}, serverClock={1}", fixedClientClock, serverClock);
                clientMetric.UpdateClock(fixedClientClock, serverClock);
            }
        }

        public void SetValid(bool valid) {
            if (!valid) {
                rttCalculator.RTTReset();
            }
            clientMetric.SetValid(valid);
        }
    }
}
