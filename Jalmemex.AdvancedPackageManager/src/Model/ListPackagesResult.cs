/*
 * Carries the outcome of listing packages: either a list of items, each pairing a package with its
 * installation status, or an error message. The constructor used decides which one is set. Unlike
 * Error, Items has no null-skipping attribute, so an error result still serializes an Items entry
 * with a null value.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;

namespace Jalmemex.AdvancedPackageManager.Model
{
    public class ListPackagesResult
    {
        /// <summary>
        /// One list entry: a package and its status, both fixed at construction.
        /// </summary>
        public class PackageItem
        {
            private readonly Package package;
            private readonly InstallationStatus installationStatus;

            public PackageItem(Package package, InstallationStatus installationStatus)
            {
                this.package = package;
                this.installationStatus = installationStatus;
            }

            public Package Package
            {
                get { return package; }
            }

            /// <summary>
            /// Writes the status as the enum member's name rather than its numeric value.
            /// </summary>
            [JsonConverter(typeof(StringEnumConverter))]
            public InstallationStatus InstallationStatus
            {
                get { return installationStatus; }
            }
        }

        private readonly List<PackageItem> items;
        private readonly string error;

        public ListPackagesResult(List<PackageItem> items)
        {
            this.items = items;
        }
        public ListPackagesResult(string error)
        {
            this.error = error;
        }

        public List<PackageItem> Items
        {
            get { return items; }
        }

        public bool HasError
        {
            get { return error != null; }
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Error
        {
            get { return error; }
        }
    }
}
