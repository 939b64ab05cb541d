/*
 * Describes a package by name, version and platform, plus descriptive metadata, tags, attributes
 * and install and uninstall command lists. Identity rests only on name, version and platform:
 * Equals, GetHashCode and FullName use just these three. MatchPlatform and MatchTags let callers
 * filter packages against a requested platform or set of tags. ResolvedAttributes is kept in
 * memory only and is never written to JSON.
 */
using Jalmemex.AdvancedPackageManager.Utilities;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Text;

namespace Jalmemex.AdvancedPackageManager.Model
{

    public class Package
    {
        private string name;
        private string shortName;
        private Model.Version version;
        private Platform platform;
        private Platform targetPlatform;
        private string description;
        private string author;
        private string license;
        /// <summary>
        /// Tags and both attribute maps start as empty collections, while the command lists start
        /// as null and are left out of JSON until they are set.
        /// </summary>
        private HashSet<string> tags = new HashSet<string>();
        private Dictionary<string, string> attributes = new Dictionary<string, string>();
        private Dictionary<string, string> resolvedAttributes = new Dictionary<string, string>();
        private List<Command> installCommands;
        private List<Command> uninstallCommands;

        public string Name
        {
            get { return name; }
            set { this.name = value; }
        }

        public string ShortName
        {
            get { return shortName; }
            set { this.shortName = value; }
        }

        /// <summary>
        /// Joins name, short version and short platform with underscores. It throws if Version or
        /// Platform has not been set.
        /// </summary>
        public string FullName
        {
            get { return $"{name}_{version.ToStringShortFormat()}_{platform.ToStringShortFormat()}"; }
        }

        public Model.Version Version
        {
            get { return version; }
            set { this.version = value; }
        }

        public Platform Platform
        {
            get { return platform; }
            set { this.platform = value; }
        }

        public bool HasTargetPlatform
        {
            get { return targetPlatform != null; }
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Platform TargetPlatform
        {
            get { return targetPlatform; }
            set { this.targetPlatform = value; }
        }

        public string Description
        {
            get { return description; }
            set { this.description = value; }
        }

        public string Author
        {
            get { return author; }
            set { this.author = value; }
        }

        public string License
        {
            get { return license; }
            set { this.license = value; }
        }

        /// <summary>
        /// Because the set starts empty, it serializes as an empty array unless a caller assigns
        /// null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public HashSet<string> Tags
        {
            get { return tags; }
            set { this.tags = value; }
        }

        /// <summary>
        /// False both when the map is null and when it is empty, so callers can skip a separate
        /// null check.
        /// </summary>
        public bool HasAttributes
        {
            get { return attributes != null && attributes.Count > 0; }
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<string, string> Attributes
        {
            get { return attributes; }
            set { this.attributes = value; }
        }

        public bool HasResolvedAttributes
        {
            get { return resolvedAttributes != null && resolvedAttributes.Count > 0; }
        }

        /// <summary>
        /// Excluded from serialization, so resolved values never reach JSON output and must be
        /// rebuilt after a package is read.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, string> ResolvedAttributes
        {
            get { return resolvedAttributes; }
            set { this.resolvedAttributes = value; }
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<Command> InstallCommands
        {
            get { return installCommands; }
            set { this.installCommands = value; }
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<Command> UninstallCommands
        {
            get { return uninstallCommands; }
            set { this.uninstallCommands = value; }
        }

        /// <summary>
        /// Matches when the operating systems are equal and the package either declares no
        /// architecture or has the same one as the request; a package whose platform is ALL matches
        /// any request. For example, a package with an operating system and no architecture matches
        /// every architecture of that system. A null argument throws.
        /// </summary>
        public bool MatchPlatform(Platform platform)
        {
            return (platform.OperatingSystem.Equals(this.Platform.OperatingSystem)
                    && (!this.Platform.HasArchitecture
                            || platform.Architecture.Equals(this.Platform.Architecture)))
                || Platform.ALL.Equals(this.Platform);
        }

        /// <summary>
        /// Every requested tag must be in the package's set, and extra package tags are ignored. An
        /// empty request list returns true without touching the set.
        /// </summary>
        public bool MatchTags(List<string> tags)
        {
            foreach (string tag in tags)
            {
                if (!this.tags.Contains(tag))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Package name, version and platform have deep equivalency
        /// </summary>
        public override bool Equals(object obj)
        {
            // Description, tags, attributes and commands are ignored, so two packages that differ
            // only there compare equal and collapse into one entry in a HashSet or dictionary key.
            var package = obj as Package;
            return package != null &&
                   name == package.name &&
                   EqualityComparer<Model.Version>.Default.Equals(version, package.version) &&
                   EqualityComparer<Platform>.Default.Equals(platform, package.platform);
        }

        /// <summary>
        /// Package name, version and platform define the hash
        /// </summary>
        public override int GetHashCode()
        {
            // Combines the same three fields as Equals, so packages that compare equal always hash
            // equal; adding a field to one method requires adding it to the other.
            var hashCode = -245605593;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(name);
            hashCode = hashCode * -1521134295 + EqualityComparer<Model.Version>.Default.GetHashCode(version);
            hashCode = hashCode * -1521134295 + EqualityComparer<Platform>.Default.GetHashCode(platform);
            return hashCode;
        }

        /// <summary>
        /// Version and Platform are converted with ToString directly, so an unset value throws
        /// here. Tags, attributes and commands are not printed.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(GetType().FullName);
            sb.Append("[");
            StringUtil.Append(sb, "Name", Name).Append(",");
            StringUtil.Append(sb, "Version", this.Version.ToString()).Append(",");
            StringUtil.Append(sb, "Platform", this.Platform.ToString()).Append(",");
            // TargetPlatform is printed only when set, and its trailing comma comes from the
            // callback.
            StringUtil.Append(sb, HasTargetPlatform,
                innerSb => StringUtil.Append(innerSb, "TargetPlatform", TargetPlatform).Append(","));
            StringUtil.Append(sb, "Description", Description).Append(",");
            StringUtil.Append(sb, "Author", Author).Append(",");
            StringUtil.Append(sb, "License", License);
            sb.Append("]");
            return sb.ToString();
        }
    }
}
