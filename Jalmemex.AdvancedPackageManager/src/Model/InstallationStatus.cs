/*
 * Whether a package is currently installed or uninstalled.
 */
namespace Jalmemex.AdvancedPackageManager.Model
{
    public enum InstallationStatus
    {
        INSTALLED,
        UNINSTALLED
    }
}
