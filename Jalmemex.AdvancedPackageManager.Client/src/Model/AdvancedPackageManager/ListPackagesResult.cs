/*
 * Result of a package listing, chosen by constructor: either packages each paired with its
 * installation status, or an error message. Statuses serialize as enum names through
 * StringEnumConverter. Unlike Error, Items has no NullValueHandling setting, so an error result
 * serializes Items as null rather than leaving it out, and a success result serializes no Error.
 * HasError is true only when the error constructor got a non-null message.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Jalmemex.AdvancedPackageManager.Client.Model.AdvancedPackageManager
{
    public class ListPackagesResult
    {
        public class PackageItem
        {
            private readonly Package package;
            private readonly InstallationStatus installationStatus;

            public PackageItem(Package package, InstallationStatus installationStatus)
            {
                this.package = package;
                this.installationStatus = installationStatus;
            }

            public Package Package { get { return package; } }

            [JsonConverter(typeof(StringEnumConverter))]
            public InstallationStatus InstallationStatus { get { return installationStatus; } }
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

        public List<PackageItem> Items { get { return items; } }

        public bool HasError { get { return error != null; } }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Error { get { return error; } }
    }
}
