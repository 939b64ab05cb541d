/*
 * Describes a target as an operating system plus an optional architecture, with shared instances
 * for common combinations. Instances come from the nested Builder or from FromStringShortFormat,
 * which parses text such as "android-arm64", and ToStringShortFormat writes that same form back
 * for the JSON converter. Equals and GetHashCode compare both fields with ordinal, case-sensitive
 * string comparison, and a null architecture equals only another null one.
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
    [JsonConverter(typeof(PlatformJsonConverter))]
    public class Platform
    {
        /// <summary>
        /// These shared instances have public setters, so assigning OperatingSystem or Architecture
        /// on one changes it for every holder; ALL has no architecture and prints as "all".
        /// </summary>
        public static readonly Platform ALL = NewPlatform()
            .WithOperatingSystem("all")
            .Build();
        public static readonly Platform WINDOWS_I386 = NewPlatform()
            .WithOperatingSystem("windows")
            .WithArchitecture("i386")
            .Build();
        public static readonly Platform WINDOWS_AMD64 = NewPlatform()
            .WithOperatingSystem("windows")
            .WithArchitecture("amd64")
            .Build();
        public static readonly Platform ANDROID_ARM32 = NewPlatform()
            .WithOperatingSystem("android")
            .WithArchitecture("arm32")
            .Build();
        public static readonly Platform ANDROID_ARM64 = NewPlatform()
            .WithOperatingSystem("android")
            .WithArchitecture("arm64")
            .Build();

        private string operatingSystem;

        private string architecture;

        private Platform(Builder builder)
        {
            this.operatingSystem = builder.operatingSystem;
            this.architecture = builder.architecture;
        }

        /// <summary>
        /// Equals and GetHashCode read these fields, so changing one on an instance already used as
        /// a dictionary key or set member leaves it filed under its old hash.
        /// </summary>
        public string OperatingSystem { get { return operatingSystem; } set { operatingSystem = value; } }

        public bool HasArchitecture { get { return architecture != null; } }

        public string Architecture { get { return architecture; } set { architecture = value; } }

        /// <summary>
        /// Produces the parse form: the operating system, then "-" and the architecture, passed to
        /// StringUtil.Append with HasArchitecture as its condition; WINDOWS_AMD64 gives
        /// "windows-amd64".
        /// </summary>
        public String ToStringShortFormat()
        {
            StringBuilder builder = new StringBuilder();

            builder.Append(OperatingSystem);

            StringUtil.Append(builder, HasArchitecture, innerSb => innerSb.Append("-").Append(Architecture));

            return builder.ToString();
        }

        public static Platform FromStringShortFormat(String platformStringShortFormat)
        {
            // The pattern is unanchored, so Match takes the first run of letters and digits
            // anywhere and ignores what follows. The greedy first group swallows any letters right
            // after the system, so the architecture fills only after a hyphen: "windows-amd64"
            // gives windows and amd64, "windowsamd64" gives only a system, and " x86_64" gives
            // system "x86".
            Regex regexOperatingSystemAndArchitecture = new Regex("([a-zA-Z0-9]+)\\-?([a-zA-Z0-9]+)?");

            // A null input makes Regex.Match throw ArgumentNullException before any check below.
            Match matchOperatingSystemAndArchitecture = regexOperatingSystemAndArchitecture.Match(platformStringShortFormat);

            if (matchOperatingSystemAndArchitecture.Success)
            {
                Builder builder = new Builder();

                builder.WithOperatingSystem(matchOperatingSystemAndArchitecture.Groups[1].Value);

                // An unmatched optional group has Length 0, so the architecture stays null rather
                // than becoming an empty string.
                if (matchOperatingSystemAndArchitecture.Groups[2].Length > 0)
                {
                    builder.WithArchitecture(matchOperatingSystemAndArchitecture.Groups[2].Value);
                }

                return builder.Build();
            }
            else
            {
                // Reached only when the input holds no letter or digit at all, such as "" or "-".
                throw new ArgumentException("Invalid platform string '" + platformStringShortFormat + "'");
            }
        }

        public override bool Equals(object obj)
        {
            return obj is Platform platform &&
                   operatingSystem == platform.operatingSystem &&
                   architecture == platform.architecture;
        }

        /// <summary>
        /// Hashes the same two fields that Equals compares, so equal platforms hash alike; a null
        /// field contributes EqualityComparer's hash for null.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = -1250021581;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(operatingSystem);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(architecture);
            return hashCode;
        }

        public override String ToString()
        {
            StringBuilder builder = new StringBuilder();

            builder.Append(GetType().FullName);
            builder.Append("[");
            StringUtil.Append(builder, "OperatingSystem", OperatingSystem);
            StringUtil.Append(builder, HasArchitecture, innerSb => StringUtil.Append(innerSb.Append(","), "Architecture", Architecture));
            builder.Append("]");

            return builder.ToString();
        }

        public static Builder NewPlatform()
        {
            return new Builder();
        }

        public class Builder
        {
            internal string operatingSystem;
            internal string architecture;

            public Builder WithOperatingSystem(String operatingSystem)
            {
                this.operatingSystem = operatingSystem;

                return this;
            }

            public Builder WithArchitecture(String architecture)
            {
                this.architecture = architecture;

                return this;
            }

            public Platform Build()
            {
                return new Platform(this);
            }
        }
    }
}
