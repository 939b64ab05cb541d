/*
 * A repository that can also store a package from a local directory, delete it and give its
 * location.
 */
using System;
using Jalmemex.AdvancedPackageManager.Model;

namespace Jalmemex.AdvancedPackageManager.RepositoryManagement
{
    public interface ILocalRepository : IRepository
    {
        void PutPackage(Package package, String sourceLocalDirectory);
        void DeletePackage(Package package);
        Uri GetPackageLocation(Package package);
    }
}
