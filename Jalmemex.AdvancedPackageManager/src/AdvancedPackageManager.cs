/*
 * Declares the top-level package operations twice with identical signatures, once as an internal
 * interface and once as a public facade. Each lists packages filtered by tags, installs a named
 * version while reporting progress through a callback, and uninstalls a named version. Every
 * operation returns a dedicated result object rather than a bare value.
 */
using System.Collections.Generic;
using Jalmemex.AdvancedPackageManager.Command;
using Jalmemex.AdvancedPackageManager.Model;
using Jalmemex.AdvancedPackageManager.PackageManagement;
using Jalmemex.AdvancedPackageManager.PackageManagement.Impl;
using Jalmemex.AdvancedPackageManager.PropertyManagement;
using Jalmemex.AdvancedPackageManager.RepositoryManagement;
using Jalmemex.AdvancedPackageManager.RepositoryManagement.Impl;
using Jalmemex.AdvancedPackageManager.Utilities;
using Jalmemex.AdvancedPackageManager.Utilities.Progress;

namespace Jalmemex.AdvancedPackageManager
{
    interface IAdvancedPackageManager
    {
        ListPackagesResult ListPackages(List<string> tags);
        InstallPackageResult InstallPackage(string name, string version, ProgressChangedEventHandler progressChangedEventHandler);
        UninstallPackageResult UninstallPackage(string name, string version);
    }

    /// <summary>
    /// Public counterpart of the internal interface above. The two share no inheritance, so a
    /// signature change to one must be copied to the other by hand.
    /// </summary>
    public interface IAdvancedPackageManagerFacade
    {
        ListPackagesResult ListPackages(List<string> tags);
        InstallPackageResult InstallPackage(string name, string version, ProgressChangedEventHandler progressChangedEventHandler);
        UninstallPackageResult UninstallPackage(string name, string version);
    }
}
