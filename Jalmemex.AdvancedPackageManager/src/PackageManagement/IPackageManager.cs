/*
 * Contract for listing packages, installing one with progress reporting, uninstalling one and
 * checking whether a package is installed.
 */
using System.Collections.Generic;
using Jalmemex.AdvancedPackageManager.Model;
using Jalmemex.AdvancedPackageManager.Utilities.Progress;

namespace Jalmemex.AdvancedPackageManager.PackageManagement
{
    public interface IPackageManager
    {
        List<Package> GetPackages();
        void InstallPackage(Package package, ProgressChangedEventHandler progressChangedEventHandler);
        void UninstallPackage(Package package);
        bool IsPackageInstalled(Package package);
    }
}
