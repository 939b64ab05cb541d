/*
 * Opens a package reader for the package at a given URI.
 */
using System;
namespace Jalmemex.AdvancedPackageManager.PackageManagement
{
    public interface IPackageReaderFactory
    {
        IPackageReader CreatePackageReader(Uri location);
    }
}
