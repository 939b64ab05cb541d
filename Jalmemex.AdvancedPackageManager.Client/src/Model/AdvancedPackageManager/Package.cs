/*
 * Holds a package's descriptive fields as plain settable values, with one computed flag telling
 * whether any attributes are present.
 */
using System.Collections.Generic;

namespace Jalmemex.AdvancedPackageManager.Client.Model.AdvancedPackageManager
{
    /// <summary>
    /// A package as callers see it: version and platforms in their short string form.
    /// </summary>
    public class Package
    {
        public string Name { get; set; }

        public string ShortName { get; set; }

        /// <summary>
        /// Stored as given; nothing here builds it from Name, Version and Platform.
        /// </summary>
        public string FullName { get; set; }

        public string Version { get; set; }

        public string Platform { get; set; }

        public string TargetPlatform { get; set; }

        public string Description { get; set; }

        public string Author { get; set; }

        public string License { get; set; }

        public HashSet<string> Tags { get; set; }

        public Dictionary<string, string> Attributes { get; set; }

        public Dictionary<string, string> ResolvedAttributes { get; set; }

        /// <summary>
        /// False for a null map as well as an empty one, so callers can test this before reading
        /// Attributes.
        /// </summary>
        public bool HasAttributes { get { return Attributes != null && Attributes.Count > 0; } }
    }
}
