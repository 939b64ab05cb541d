using System;
using System.Diagnostics;
using System.Threading;

namespace PrileNia.VRHub.Client.Utilities.RateLimiter
{
    /// <summary>
    /// Hands out permits (here: bytes) at a stable rate of permits per second.
    /// <para>Time a limiter is not used is saved as stored permits, up to a maximum, and later
    /// requests spend them first. Without warm-up the maximum is one second of permits, stored
    /// permits cost nothing, and the limiter starts empty. With warm-up the limiter starts full
    /// ("cold"): stored permits above a threshold cost up to coldFactor times the stable interval,
    /// so the rate climbs to the stable rate over the warm-up period, and it goes cold again after
    /// a pause.</para>
    /// <para>A request does not wait for its own permits but for those reserved before it, so the
    /// first request after a pause passes at once and the next one pays for it.</para>
    /// </summary>
    public class RateLimiter
    {
        /// <summary>
        /// Seconds of unused permits a limiter without warm-up can store.
        /// </summary>
        private const double MAX_BURST_SECONDS = 1.0;

        private readonly ISleepingStopwatch stopwatch;
        private readonly object sync = new object();

        private readonly double stableIntervalMicros;
        private readonly double maxPermits;
        /// <summary>
        /// Micros that add one stored permit while the limiter is unused.
        /// </summary>
        private readonly double coolDownIntervalMicros;

        /// <summary>
        /// Warm-up only: stored permits up to thresholdPermits cost the stable interval; above it
        /// the cost per permit rises by slope per permit up to the cold interval at maxPermits.
        /// </summary>
        private readonly bool warmingUp;
        private readonly double thresholdPermits;
        private readonly double slope;

        private double storedPermits;
        private long nextFreeTicketMicros;

        private RateLimiter(ISleepingStopwatch stopwatch, double permitsPerSecond)
        {
            this.stopwatch = stopwatch;
            stableIntervalMicros = 1000000.0 / permitsPerSecond;
            maxPermits = MAX_BURST_SECONDS * permitsPerSecond;
            coolDownIntervalMicros = stableIntervalMicros;
            storedPermits = 0.0;
            nextFreeTicketMicros = stopwatch.ReadMicros();
        }

        private RateLimiter(ISleepingStopwatch stopwatch, double permitsPerSecond, long warmupPeriodMicros, double coldFactor)
        {
            this.stopwatch = stopwatch;
            stableIntervalMicros = 1000000.0 / permitsPerSecond;
            double coldIntervalMicros = stableIntervalMicros * coldFactor;
            // Half of the warm-up period is spent on the permits below the threshold at the stable
            // rate, the other half on the permits above it, whose cost falls linearly from the
            // cold to the stable interval.
            thresholdPermits = 0.5 * warmupPeriodMicros / stableIntervalMicros;
            maxPermits = thresholdPermits + 2.0 * warmupPeriodMicros / (stableIntervalMicros + coldIntervalMicros);
            slope = (coldIntervalMicros - stableIntervalMicros) / (maxPermits - thresholdPermits);
            // An unused limiter fills up from empty to full within the warm-up period.
            coolDownIntervalMicros = warmupPeriodMicros / maxPermits;
            warmingUp = true;
            storedPermits = maxPermits;
            nextFreeTicketMicros = stopwatch.ReadMicros();
        }

        /// <summary>
        /// A limiter with a stable rate that can pass up to one second of unused permits at once.
        /// </summary>
        public static RateLimiter Create(double permitsPerSecond)
        {
            return new RateLimiter(new SystemSleepingStopwatch(), permitsPerSecond);
        }

        /// <summary>
        /// A limiter that starts cold and reaches the stable rate after the warm-up period; at
        /// first a permit takes coldFactor times the stable interval.
        /// </summary>
        public static RateLimiter Create(double permitsPerSecond, long warmupPeriod, TimeUnit unit, double coldFactor)
        {
            return new RateLimiter(new SystemSleepingStopwatch(), permitsPerSecond, ToMicros(warmupPeriod, unit), coldFactor);
        }

        /// <summary>
        /// Takes the permits, sleeping as long as the permits reserved before require.
        /// </summary>
        public void Acquire(int permits)
        {
            long waitMicros;
            lock (sync)
            {
                long nowMicros = stopwatch.ReadMicros();
                long momentAvailable = Reserve(permits, nowMicros);
                waitMicros = Math.Max(momentAvailable - nowMicros, 0);
            }
            stopwatch.SleepMicrosUninterruptibly(waitMicros);
        }

        /// <summary>
        /// Books the permits and returns the moment the caller may go on.
        /// </summary>
        private long Reserve(int permits, long nowMicros)
        {
            // Time unused since the last reservation turns into stored permits.
            if (nowMicros > nextFreeTicketMicros)
            {
                storedPermits = Math.Min(maxPermits, storedPermits + (nowMicros - nextFreeTicketMicros) / coolDownIntervalMicros);
                nextFreeTicketMicros = nowMicros;
            }

            long momentAvailable = nextFreeTicketMicros;
            double storedPermitsToSpend = Math.Min(permits, storedPermits);
            double freshPermits = permits - storedPermitsToSpend;
            double waitMicros = StoredPermitsToWaitTime(storedPermitsToSpend) + freshPermits * stableIntervalMicros;

            nextFreeTicketMicros += (long)waitMicros;
            storedPermits -= storedPermitsToSpend;
            return momentAvailable;
        }

        /// <summary>
        /// Cost of taking permitsToTake from the top of the stored permits.
        /// </summary>
        private double StoredPermitsToWaitTime(double permitsToTake)
        {
            if (!warmingUp)
            {
                return 0.0;
            }

            double micros = 0.0;
            double permitsAboveThreshold = storedPermits - thresholdPermits;
            if (permitsAboveThreshold > 0.0)
            {
                // Area under the linear part between the current top and the new top.
                double permitsAboveThresholdToTake = Math.Min(permitsAboveThreshold, permitsToTake);
                micros = permitsAboveThresholdToTake
                    * (PermitsToInterval(permitsAboveThreshold) + PermitsToInterval(permitsAboveThreshold - permitsAboveThresholdToTake)) / 2.0;
                permitsToTake -= permitsAboveThresholdToTake;
            }
            return micros + stableIntervalMicros * permitsToTake;
        }

        private double PermitsToInterval(double permitsAboveThreshold)
        {
            return stableIntervalMicros + permitsAboveThreshold * slope;
        }

        private static long ToMicros(long duration, TimeUnit unit)
        {
            switch (unit)
            {
                case TimeUnit.Nanoseconds:
                    return duration / 1000;
                case TimeUnit.Microseconds:
                    return duration;
                case TimeUnit.Milliseconds:
                    return duration * 1000;
                case TimeUnit.Seconds:
                    return duration * 1000 * 1000;
                case TimeUnit.Minutes:
                    return duration * 60 * 1000 * 1000;
                case TimeUnit.Hours:
                    return duration * 60 * 60 * 1000 * 1000;
                case TimeUnit.Days:
                    return duration * 24 * 60 * 60 * 1000 * 1000;
            }

            throw new ArgumentException("Invalid time unit " + unit);
        }

        /// <summary>
        /// Monotonic clock of the process and thread sleep.
        /// </summary>
        private class SystemSleepingStopwatch : ISleepingStopwatch
        {
            private readonly Stopwatch stopwatch = Stopwatch.StartNew();

            public long ReadMicros()
            {
                // TimeSpan ticks are 100 ns.
                return stopwatch.Elapsed.Ticks / 10;
            }

            public void SleepMicrosUninterruptibly(long micros)
            {
                bool interrupted = false;
                long endMicros = ReadMicros() + micros;
                long remainingMicros = micros;
                while (remainingMicros > 0)
                {
                    try
                    {
                        // Rounded up to whole milliseconds, so the sleep never ends early.
                        Thread.Sleep((int)((remainingMicros + 999) / 1000));
                    }
                    catch (ThreadInterruptedException)
                    {
                        interrupted = true;
                    }
                    remainingMicros = endMicros - ReadMicros();
                }

                // An interrupt is kept for the caller's next blocking call.
                if (interrupted)
                {
                    Thread.CurrentThread.Interrupt();
                }
            }
        }
    }
}
