/*
 * User or system installation; commands compare its text form to choose directories.
 */
using Jalmemex.AdvancedPackageManager.Utilities;

namespace Jalmemex.AdvancedPackageManager.Model
{
    public enum InstallationType
    {
        INSTALL_AS_USER,
        INSTALL_AS_SYSTEM
    }
}
