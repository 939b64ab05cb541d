/*
 * Declares the client callback signatures for results, errors and progress, and the two-value
 * client installation status.
 */
namespace Jalmemex.AdvancedPackageManager.Client.Model {
    public delegate void ResultHandler<T>(object sender, T result);

    public delegate void ErrorHandler(object sender, ErrorResult result);

    public delegate void ProgressHandler(object sender, Progress progress);

    namespace AdvancedPackageManager {
        public enum InstallationStatus {
            INSTALLED,
            UNINSTALLED,
        }
    }
}
