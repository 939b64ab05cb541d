/*
 * Result of one uninstall: a package from the first constructor means success, and a message from
 * the second means failure. HasError checks only that the message is non-null, and Newtonsoft
 * omits a null Package or Error from the JSON.
 */
using Newtonsoft.Json;

namespace Jalmemex.AdvancedPackageManager.Client.Model.AdvancedPackageManager
{
    public class UninstallPackageResult
    {
        private readonly Package package;
        private readonly string error;

        public UninstallPackageResult(Package package)
        {
            this.package = package;
        }

        public UninstallPackageResult(string error)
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
