/*
 * Result of one install: the constructor taking a package marks success, and the one taking a
 * message marks failure. HasError only tests the message for null, and Newtonsoft leaves out
 * whichever of Package and Error is null when serializing.
 */
using Newtonsoft.Json;

namespace Jalmemex.AdvancedPackageManager.Client.Model.AdvancedPackageManager
{
    public class InstallPackageResult
    {
        private readonly Package package;
        private readonly string error;

        public InstallPackageResult(Package package)
        {
            this.package = package;
        }

        public InstallPackageResult(string error)
        {
            this.error = error;
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Package Package { get { return package; } }

        public bool HasError { get { return error != null; } }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Error { get { return error; } }
    }
}
