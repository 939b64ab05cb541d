/*
 * Represents a package version as three numbers plus an optional build number and an optional
 * release name, parsed from and printed to a short form such as "1.2.3-45-beta". The nested
 * Builder collects the parts and the public constructor copies them; FromStringShortFormat fills a
 * Builder from regex groups, and ToStringShortFormat emits the same layout for the JSON converter.
 * Ordering and equality use different fields: CompareTo ignores the release name and treats a
 * missing build number as a tie, while Equals and GetHashCode compare all five fields.
 */
using Jalmemex.AdvancedPackageManager.Converter;
using Jalmemex.AdvancedPackageManager.Utilities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Jalmemex.AdvancedPackageManager.Model
{
    [JsonConverter(typeof(VersionJsonConverter))]
    public class Version : IComparable<Version>
    {
        public const String LATEST = "LATEST";

        private int major;

        private int middle;

        private int minor;

        private int? buildNumber;

        private String releaseName = null;

        public Version(Builder builder)
        {
            this.major = builder.major;
            this.middle = builder.middle;
            this.minor = builder.minor;

            // Only a present build number is copied, so a Builder without one leaves the field
            // null and HasBuildNumber false.
            if (builder.buildNumber.HasValue)
            {
                this.buildNumber = builder.buildNumber.Value;
            }

            this.releaseName = builder.releaseName;
        }

        public int Major { get { return major; } set { major = value; } }

        public int Middle { get { return middle; } set { middle = value; } }

        public int Minor { get { return minor; } set { minor = value; } }

        public bool HasBuildNumber { get { return buildNumber != null; } }

        /// <summary>
        /// Reading this while HasBuildNumber is false throws InvalidOperationException from
        /// Nullable&lt;int&gt;.Value.
        /// </summary>
        public int BuildNumber { get { return buildNumber.Value; } set { buildNumber = value; } }

        public bool HasReleaseName { get { return releaseName != null; } }

        public String ReleaseName { get { return releaseName; } set { releaseName = value; } }

        /// <summary>
        /// Relies on CompareTo returning only -1, 0 or 1; any tie, including one caused by a
        /// missing build number, gives false.
        /// </summary>
        public bool GreaterThan(Version other)
        {
            return CompareTo(other) == 1;
        }

        /// <summary>
        /// Compares major, then middle, then minor, then build number, stopping at the first
        /// difference. The build-number tests are lifted nullable comparisons, which are both false
        /// when either side is null, so 1.2.3 against 1.2.3-5 returns 0, while 1.2.3-4 against
        /// 1.2.3-5 returns -1. A null other throws NullReferenceException on its first property
        /// read.
        /// </summary>
        public int CompareTo(Version other)
        {
            if (Major > other.Major)
            {
                return 1;
            }
            else if (Major < other.Major)
            {
                return -1;
            }
            else if (Middle > other.Middle)
            {
                return 1;
            }
            else if (Middle < other.Middle)
            {
                return -1;
            }
            else if (Minor > other.Minor)
            {
                return 1;
            }
            else if (Minor < other.Minor)
            {
                return -1;
            }
            else if (buildNumber > other.buildNumber)
            {
                return 1;
            }
            else if (buildNumber < other.buildNumber)
            {
                return -1;
            }

            return 0;
        }

        public String ToStringShortFormat()
        {
            StringBuilder builder = new StringBuilder();

            // Version 1.2.3 with build 45 and release "beta" prints "1.2.3-45-beta"; each optional
            // suffix goes through StringUtil.Append with its Has flag as the condition.
            builder.Append(Major).Append(".").Append(Middle).Append(".").Append(Minor);

            StringUtil.Append(builder, HasBuildNumber, innerSb => innerSb.Append("-").Append(BuildNumber));
            StringUtil.Append(builder, HasReleaseName, innerSb => innerSb.Append("-").Append(ReleaseName));

            return builder.ToString();
        }

        public static Version FromStringShortFormat(String versionStringShortFormat)
        {
            // The pattern is unanchored and its hyphens are optional. "1.2.3-45-beta" fills all
            // five groups; in "1.2.3-beta", group 4 stays empty because its digits cannot match
            // the "b"; "v1.2.3" still matches by skipping the "v". Input without three
            // dot-separated digit runs fails and throws below.
            Regex regexMajorMiddleMinorBuildnumberReleaseName = new Regex("([0-9]+)\\.([0-9]+)\\.([0-9]+)\\-?([0-9]+)?\\-?([a-zA-Z0-9]+)?");

            Match matchMajorMiddleMinorBuildnumberReleaseName = regexMajorMiddleMinorBuildnumberReleaseName.Match(versionStringShortFormat);

            if (matchMajorMiddleMinorBuildnumberReleaseName.Success)
            {
                Builder builder = new Builder();

                // The regex puts no limit on digit count, so int.Parse throws OverflowException
                // for a run beyond the int range.
                builder.WithMajor(int.Parse(matchMajorMiddleMinorBuildnumberReleaseName.Groups[1].Value));
                builder.WithMiddle(int.Parse(matchMajorMiddleMinorBuildnumberReleaseName.Groups[2].Value));
                builder.WithMinor(int.Parse(matchMajorMiddleMinorBuildnumberReleaseName.Groups[3].Value));

                // Empty optional groups are skipped, leaving the builder's build number and
                // release name null.
                if (matchMajorMiddleMinorBuildnumberReleaseName.Groups[4].Length > 0)
                {
                    builder.WithBuildNumber(int.Parse(matchMajorMiddleMinorBuildnumberReleaseName.Groups[4].Value));
                }

                if (matchMajorMiddleMinorBuildnumberReleaseName.Groups[5].Length > 0)
                {
                    builder.WithReleaseName(matchMajorMiddleMinorBuildnumberReleaseName.Groups[5].Value);
                }

                return builder.Build();
            }
            else
            {
                throw new ArgumentException("Invalid version string '" + versionStringShortFormat + "'");
            }
        }

        public override bool Equals(object obj)
        {
            return obj is Version version &&
                   major == version.major &&
                   middle == version.middle &&
                   minor == version.minor &&
                   EqualityComparer<int?>.Default.Equals(buildNumber, version.buildNumber) &&
                   releaseName == version.releaseName;
        }

        /// <summary>
        /// Hashes the same five fields that Equals compares, keeping equal versions in the same
        /// bucket; CompareTo ties are not guaranteed equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 2052910583;
            hashCode = hashCode * -1521134295 + major.GetHashCode();
            hashCode = hashCode * -1521134295 + middle.GetHashCode();
            hashCode = hashCode * -1521134295 + minor.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<int?>.Default.GetHashCode(buildNumber);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(releaseName);
            return hashCode;
        }

        public override String ToString()
        {
            StringBuilder builder = new StringBuilder();

            builder.Append(GetType().FullName);
            builder.Append("[");
            StringUtil.Append(builder, "Major", Major).Append(",");
            StringUtil.Append(builder, "Middle", Middle).Append(",");
            StringUtil.Append(builder, "Minor", Minor);
            StringUtil.Append(builder, HasBuildNumber, innerSb => StringUtil.Append(innerSb.Append(","), "BuildNumber", BuildNumber));
            StringUtil.Append(builder, HasReleaseName, innerSb => StringUtil.Append(innerSb.Append(","), "ReleaseName", ReleaseName));
            builder.Append("]");

            return builder.ToString();
        }

        public static Builder NewVersion()
        {
            return new Builder();
        }

        public class Builder
        {
            internal int major;
            internal int middle;
            internal int minor;
            internal int? buildNumber;
            internal String releaseName = null;

            public Builder WithMajor(int major)
            {
                this.major = major;

                return this;
            }

            public Builder WithMiddle(int middle)
            {
                this.middle = middle;

                return this;
            }

            public Builder WithMinor(int minor)
            {
                this.minor = minor;

                return this;
            }

            public Builder WithBuildNumber(int buildNumber)
            {
                this.buildNumber = buildNumber;

                return this;
            }

            public Builder WithReleaseName(String releaseName)
            {
                this.releaseName = releaseName;

                return this;
            }

            public Version Build()
            {
                return new Version(this);
            }
        }
    }
}
