/*
 * Turns a text spec or builder calls into a bandwidth setting and wraps streams in a rate-limited
 * stream when a rate is set. Parse matches the pattern, hands each captured group to a Builder,
 * and Build runs the private constructor, which creates the rate limiter only when a rate is
 * present. OnThrottling then passes either a throttled wrapper or the original stream to the
 * caller's action. GetStringValue and ToString render the same settings as text.
 */
using PrileNia.VRHub.Client.Utilities;
using PrileNia.VRHub.Client.Utilities.RateLimiter;
using PrileNia.VRHub.Client.Utilities.Stream;
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace PrileNia.VRHub.Client.NetworkConfiguration
{
    /// <summary>
    /// Bandwidth limit with optional warm-up, parsed from text such as
    /// "10;unit=MBPS;warmupPeriod=5".
    /// </summary>
    public class NetworkBandwidthControl
    {
        /// <summary>
        /// The pattern is unanchored, so it matches the first digits anywhere in the text and
        /// ignores the rest.
        /// </summary>
        private const string BANDWIDTH_CONTROL_REGEX = @"(?<value>[1-9][0-9]*)(;unit=(?<unit>BPS|MBPS))?(;warmupPeriod=(?<warmupPeriod>[1-9][0-9]*))?(;warmupPeriodUnit=(?<warmupPeriodUnit>Nanoseconds|Microseconds|Milliseconds|Seconds|Minutes|Hours|Days))?(;coldFactor=(?<coldFactor>[0-9\.]*))?";

        /// <summary>
        /// Null means no limit; the rate is kept in bits and only converted to bytes when the
        /// limiter is created.
        /// </summary>
        private long? bitsPerSecond;
        private long? warmupPeriod;
        /// <summary>
        /// The unit and the cold factor only take effect when a warm-up period is set, both in the
        /// constructor and in the text forms.
        /// </summary>
        private TimeUnit warmupPeriodUnit;
        private double coldFactor;

        /// <summary>
        /// Null exactly when bitsPerSecond is null.
        /// </summary>
        private RateLimiter rateLimiter;

        /// <summary>
        /// The builder's fields are value types and are copied here, so changing the builder after
        /// Build does not alter this instance.
        /// </summary>
        private NetworkBandwidthControl(Builder builder)
        {
            bitsPerSecond = builder.bitsPerSecond;

            warmupPeriod = builder.warmupPeriod;
            warmupPeriodUnit = builder.warmupPeriodUnit;
            coldFactor = builder.coldFactor;

            // Without a rate no limiter exists and OnThrottling passes the stream through
            // unchanged.
            if (bitsPerSecond != null)
            {
                if (warmupPeriod != null)
                {
                    // The rate limiter counts bytes, so the bit rate is divided by 8: 10 Mbps is
                    // 10,000,000 bits, or 1,250,000 bytes per second.
                    rateLimiter = RateLimiter.Create(Convert.ToDouble(bitsPerSecond.Value) / 8, warmupPeriod.Value, warmupPeriodUnit, coldFactor);
                }
                else
                {
                    rateLimiter = RateLimiter.Create(Convert.ToDouble(bitsPerSecond.Value) / 8);
                }
            }
        }

        public long? BitsPerSecond
        {
            get
            {
                return bitsPerSecond;
            }
        }

        public long? WarmupPeriod
        {
            get
            {
                return warmupPeriod;
            }
        }

        public TimeUnit WarmupPeriodUnit
        {
            get
            {
                return warmupPeriodUnit;
            }
        }

        public double ColdFactor
        {
            get
            {
                return coldFactor;
            }
        }

        /// <summary>
        /// One limiter is created per instance and reused on every call, so all streams throttled
        /// through the same instance share a single rate.
        /// </summary>
        public void OnThrottling(Stream stream, Action<Stream> streamAction)
        {
            if (rateLimiter != null)
            {
                streamAction(new ThrottledStream(stream, rateLimiter));
            }
            else
            {
                streamAction(stream);
            }
        }

        public string GetStringValue()
        {
            // Always written in BPS so it parses back without loss; when no rate is set the value
            // part is empty.
            return bitsPerSecond + ";unit=BPS" +
                (warmupPeriod != null ? ";warmupPeriod=" + warmupPeriod.Value : "") +
                (warmupPeriod != null ? ";warmupPeriodUnit=" + warmupPeriodUnit : "") +
                (warmupPeriod != null ? ";coldFactor=" + coldFactor.ToString(CultureInfo.InvariantCulture) : "");
        }

        /// <summary>
        /// Mirrors GetStringValue: the unit and the cold factor appear only when a warm-up period
        /// is set.
        /// </summary>
        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.Append(GetType().FullName);
            stringBuilder.Append("[");
            StringUtil.Append(stringBuilder, "BitsPerSecond", BitsPerSecond != null ? BitsPerSecond.Value.ToString() : "null").Append(",");
            StringUtil.Append(stringBuilder, "WarmupPeriod", WarmupPeriod != null ? WarmupPeriod.Value.ToString() : "null");
            if (warmupPeriod != null)
            {
                stringBuilder.Append(",");
                StringUtil.Append(stringBuilder, "WarmupPeriodUnit", WarmupPeriodUnit).Append(",");
                StringUtil.Append(stringBuilder, "ColdFactor", ColdFactor.ToString());
            }
            stringBuilder.Append("]");
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Any text without a digit 1 to 9 fails to match and throws ArgumentException; "0" throws,
        /// while "05" matches and gives 5 Mbps.
        /// </summary>
        public static NetworkBandwidthControl Parse(string bandwidthControl)
        {
            var match = Regex.Match(bandwidthControl, BANDWIDTH_CONTROL_REGEX);
            if (match.Success)
            {
                var builder = new Builder();

                // The value group is required by the pattern, so on a successful match this action
                // always runs.
                StringUtil.IfNotNullOrEmpty(match.Groups["value"].Value, value =>
                {
                    // A missing or unmatched unit falls to MBPS, so "10" means 10,000,000 bits per
                    // second.
                    switch (match.Groups["unit"].Value)
                    {
                        case "BPS":
                            // An overlong digit string makes long.Parse throw OverflowException,
                            // which propagates out of Parse.
                            builder.WithBitsPerSecond(long.Parse(value));
                            break;
                        case "MBPS":
                        default:
                            builder.WithMegabitsPerSecond(long.Parse(value));
                            break;
                    }
                });

                // Without this group the builder keeps a null period, and the constructor creates
                // a limiter with no warm-up.
                StringUtil.IfNotNullOrEmpty(match.Groups["warmupPeriod"].Value, value =>
                {
                    builder.WithWarmupPeriod(long.Parse(value));
                });

                StringUtil.IfNotNullOrEmpty(match.Groups["warmupPeriodUnit"].Value, value =>
                {
                    // The captured name goes to Enum.Parse as written, with case-sensitive
                    // matching.
                    builder.WithWarmupPeriodUnit((TimeUnit)Enum.Parse(typeof(TimeUnit), value));
                });

                // "coldFactor=" with nothing after it captures an empty group, so this is skipped
                // and the default 3.0 stays; "1.2" parses, but "1.2.3" also matches the pattern
                // and makes double.Parse throw FormatException.
                StringUtil.IfNotNullOrEmpty(match.Groups["coldFactor"].Value, value =>
                {
                    // The factor is written with a '.', whatever the current culture.
                    builder.WithColdFactor(double.Parse(value, CultureInfo.InvariantCulture));
                });

                return builder.Build();
            }

            throw new ArgumentException("Invalid bandwidth control: " + bandwidthControl);
        }

        /// <summary>
        /// The Builder constructor is internal, so code outside the assembly gets a builder only
        /// through this method.
        /// </summary>
        public static Builder NewNetworkBandwidthControl()
        {
            return new Builder();
        }

        /// <summary>
        /// Each With call overwrites its field and returns the same builder; WithBitsPerSecond and
        /// WithMegabitsPerSecond set the same field, so the later call wins.
        /// </summary>
        public class Builder
        {
            internal long? bitsPerSecond;

            internal long? warmupPeriod;
            /// <summary>
            /// Warm-up defaults to seconds with a cold factor of 3.0 when only a period is given.
            /// </summary>
            internal TimeUnit warmupPeriodUnit = TimeUnit.Seconds;
            internal double coldFactor = 3.0;

            internal Builder()
            {
            }

            public Builder WithBitsPerSecond(long bitsPerSecond)
            {
                this.bitsPerSecond = bitsPerSecond;
                return this;
            }

            public Builder WithMegabitsPerSecond(long megabitsPerSecond)
            {
                // Decimal megabits: 1 becomes 1,000,000.
                this.bitsPerSecond = megabitsPerSecond * 1000 * 1000;
                return this;
            }

            public Builder WithWarmupPeriod(long warmupPeriod)
            {
                this.warmupPeriod = warmupPeriod;
                return this;
            }

            public Builder WithWarmupPeriodUnit(TimeUnit warmupPeriodUnit)
            {
                this.warmupPeriodUnit = warmupPeriodUnit;
                return this;
            }

            public Builder WithColdFactor(double coldFactor)
            {
                this.coldFactor = coldFactor;
                return this;
            }

            /// <summary>
            /// Each call creates a new instance from the builder's current values, so one builder
            /// can produce several controls.
            /// </summary>
            public NetworkBandwidthControl Build()
            {
                return new NetworkBandwidthControl(this);
            }
        }
    }
}
