/*
 * Carries the outcome of uninstalling a package: either the package or an error message, chosen by
 * constructor. Both properties skip null when serialized with Newtonsoft.Json, so the JSON shows
 * only the side that was set, plus HasError.
 */
using Newtonsoft.Json;

namespace Jalmemex.AdvancedPackageManager.Model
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
        public Package Package
        {
            get { return package; }
        }

        /// <summary>
        /// True only when an error message is held; it is computed on every read and is still
        /// written to JSON.
        /// </summary>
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
