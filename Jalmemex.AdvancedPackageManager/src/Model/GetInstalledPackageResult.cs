/*
 * Carries the outcome of looking up an installed package: either a package or an error message.
 * Which one is present depends on the constructor used, and the other field stays null.
 */
using Newtonsoft.Json;

namespace Jalmemex.AdvancedPackageManager.Model
{
    public class GetInstalledPackageResult
    {
        private readonly Package package;
        private readonly string error;

        public GetInstalledPackageResult(Package package)
        {
            this.package = package;
        }
        public GetInstalledPackageResult(string error)
        {
            this.error = error;
        }

        public Package Package
        {
            get { return package; }
        }

        /// <summary>
        /// A result counts as failed only when it holds an error message; a result built from a
        /// package never reports an error.
        /// </summary>
        public bool HasError
        {
            get { return error != null; }
        }

        public string Error
        {
            get { return error; }
        }
    }
}
