/*
 * Source of packages: lists what it holds and copies one package into a local directory while
 * reporting progress.
 */
using System;
using System.Collections.Generic;
using Jalmemex.AdvancedPackageManager.Model;
using Jalmemex.AdvancedPackageManager.Utilities.Progress;

namespace Jalmemex.AdvancedPackageManager.RepositoryManagement
{
    public interface IRepository
    {
        List<Package> GetPackages();
        void GetPackage(Package package, String targetLocalDirectory, ProgressChangedEventHandler progressChangedEventHandler);
    }
}
