/*
 * A repository on the local file system, addressed by a file URI in Configuration.Location. The
 * catalog is Location + "/packages.json", and each package is Location + "/" + FullName + ".zip".
 * The file paths come from Uri.LocalPath. GetPackage copies a zip out, PutPackage copies one in
 * and adds it to the catalog, and DeletePackage removes both the zip and its catalog entry. Each
 * catalog change reads the whole list through GetPackages, changes it in memory and writes the
 * whole file back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Jalmemex.AdvancedPackageManager.Model;
using Jalmemex.AdvancedPackageManager.Utilities.Console;
using Jalmemex.AdvancedPackageManager.Utilities.Progress;

using Newtonsoft.Json;

namespace Jalmemex.AdvancedPackageManager.RepositoryManagement.Impl
{
    public class FileRepository : AbstractRepository, ILocalRepository, IRepository, IRemoteRepository
    {
        private static readonly IConsole console = ConsoleFactory.GetConsole();

        public FileRepository(RepositoryConfiguration configuration) : base(configuration)
        {
        }

        public List<Package> GetPackages()
        {
            console.WriteDebugLine("Get packages from repository location '{0}'", Configuration.Location);
            Uri repositoryLocation = new Uri(string.Format("{0}/{1}", Configuration.Location, PACKAGES_FILE));
            // A missing catalog gives an empty list, so the first PutPackage creates the file.
            List<Package> packages = File.Exists(repositoryLocation.LocalPath) ?
                JsonConvert.DeserializeObject<List<Package>>(File.ReadAllText(repositoryLocation.LocalPath)) : new List<Package>();
            console.WriteDebugLine("Number of packages found: {0}", packages.Count);
            return packages;
        }

        public void GetPackage(Package package, string targetLocalDirectory, ProgressChangedEventHandler progressChangedEventHandler)
        {
            // Creating the directory first gives File.Copy a place to write.
            if (!Directory.Exists(targetLocalDirectory))
            {
                console.WriteDebugLine("Target local download directory '{0}' will be created", targetLocalDirectory);
                Directory.CreateDirectory(targetLocalDirectory);
            }
            console.WriteDebugLine("Get package '{0}.zip' from repository location '{1}'", package.FullName, Configuration.Location);
            Uri packageLocation = new Uri(string.Format("{0}/{1}.zip", Configuration.Location, package.FullName));
            string targetPackageLocalFile = string.Format("{0}/{1}.zip", targetLocalDirectory, package.FullName);
            // The check runs before any copy, so a FullName with ".." segments that resolves
            // outside the target directory throws RepositoryException.
            CheckInsideDirectory(targetLocalDirectory, targetPackageLocalFile);
            // Passing true overwrites an earlier copy of the same package.
            File.Copy(packageLocation.LocalPath, targetPackageLocalFile, true);
            console.WriteDebugLine("Get package '{0}.zip' finished", package.FullName);
        }

        public void PutPackage(Package package, string sourceLocalDirectory) {
            if (!Directory.Exists(new Uri(Configuration.Location).LocalPath))
            {
                console.WriteDebugLine("Repository directory '{0}' will be created", Configuration.Location);
                Directory.CreateDirectory(new Uri(Configuration.Location).LocalPath);
            }
            console.WriteDebugLine("Put package '{0}.zip' to repository location '{1}'", package.FullName, Configuration.Location);
            Uri packageLocation = new Uri(string.Format("{0}/{1}.zip", Configuration.Location, package.FullName));
            string sourcePackageLocalFile = string.Format("{0}/{1}.zip", sourceLocalDirectory, package.FullName);
            // Checks the resolved destination in the repository, not the source file.
            CheckInsideDirectory(new Uri(Configuration.Location).LocalPath, packageLocation.LocalPath);
            File.Copy(sourcePackageLocalFile, packageLocation.LocalPath, true);
            // The catalog is updated only after the copy returns, so a failed copy leaves it
            // unchanged.
            AddPackageToCatalog(package);
            console.WriteDebugLine("Put package '{0}.zip' finished", package.FullName);
        }

        public void DeletePackage(Package package)
        {
            console.WriteDebugLine("Delete package '{0}.zip' from repository location '{1}'", package.FullName, Configuration.Location);
            Uri packageLocation = new Uri(string.Format("{0}/{1}.zip", Configuration.Location, package.FullName));
            // File.Delete does not throw when only the file is missing, so the catalog entry is
            // still removed.
            File.Delete(packageLocation.LocalPath);
            RemovePackageFromCatalog(package);
            console.WriteDebugLine("Delete package '{0}.zip' finished", package.FullName);
        }

        public Uri GetPackageLocation(Package package)
        {
            Uri packageLocation = new Uri(string.Format("{0}/{1}.zip", Configuration.Location, package.FullName));
            console.WriteDebugLine("Get package location: {0}", packageLocation.ToString());
            return packageLocation;
        }

        private void AddPackageToCatalog(Package package)
        {
            console.WriteDebugLine("Add package '{0}.zip' to catalog", package.FullName);
            List<Package> packages = GetPackages();
            // No duplicate check, so putting the same package twice lists it twice.
            packages.Add(package);
            Uri repositoryLocation = new Uri(string.Format("{0}/{1}", Configuration.Location, PACKAGES_FILE));
            File.WriteAllText(repositoryLocation.LocalPath, JsonConvert.SerializeObject(packages));
            console.WriteDebugLine("Add package '{0}.zip' to catalog finished", package.FullName);
        }

        private void RemovePackageFromCatalog(Package package)
        {
            console.WriteDebugLine("Remove package '{0}.zip' from catalog", package.FullName);
            List<Package> packages = GetPackages();
            // Removes only the first entry that Package's Equals matches; if none matches, the
            // catalog is rewritten unchanged.
            packages.Remove(package);
            Uri repositoryLocation = new Uri(string.Format("{0}/{1}", Configuration.Location, PACKAGES_FILE));
            File.WriteAllText(repositoryLocation.LocalPath, JsonConvert.SerializeObject(packages));
            console.WriteDebugLine("Remove package '{0}.zip' from catalog finished", package.FullName);
        }

        /// <summary>
        /// Throws RepositoryException unless the full path of file lies under directory. The paths
        /// are compared without regard to case.
        /// </summary>
        private static void CheckInsideDirectory(string directory, string file)
        {
            string directoryPath = Path.GetFullPath(directory);
            if (!directoryPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                // The trailing separator keeps a directory "C:\repo" from accepting
                // "C:\repo2\a.zip", because only "C:\repo\" is then accepted as a prefix.
                directoryPath += Path.DirectorySeparatorChar;
            }
            if (!Path.GetFullPath(file).StartsWith(directoryPath, StringComparison.OrdinalIgnoreCase))
            {
                throw new RepositoryException("Package file '" + file + "' is outside of directory '" + directory + "'");
            }
        }
    }
}
