/*
 * Reads a package's manifest and extracts its files or directories; disposable, so callers must
 * release it.
 */
using System;
using Jalmemex.AdvancedPackageManager.Model;

namespace Jalmemex.AdvancedPackageManager.PackageManagement
{
    public interface IPackageReader: IDisposable
    {
        Package GetPackageManifest();
        void ExtractFile(string fileName, string targetDirectory);
        void ExtractDirectory(string directory, string targetDirectory);
    }
}
