/*
 * A remote repository read over HTTP with WebRequest, using the same URL layout as the file
 * repository: Location + "/packages.json" for the catalog and Location + "/" + FullName + ".zip"
 * for each package. GetPackages downloads and deserialises the catalog. GetPackage streams a zip
 * into the target directory and reports progress to a console logger and to an optional handler.
 * No method here writes to the repository.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

using Jalmemex.AdvancedPackageManager.Model;
using Jalmemex.AdvancedPackageManager.Utilities.Console;
using Jalmemex.AdvancedPackageManager.Utilities.Progress;

using Newtonsoft.Json;

namespace Jalmemex.AdvancedPackageManager.RepositoryManagement.Impl
{
    public class HttpRepository : AbstractRepository, IRemoteRepository, IRepository
    {
        private static readonly IConsole console = ConsoleFactory.GetConsole();

        public HttpRepository(RepositoryConfiguration configuration) : base(configuration)
        {
        }

        public void GetPackage(Package package, string targetLocalDirectory, ProgressChangedEventHandler progressChangedEventHandler)
        {
            if (!Directory.Exists(targetLocalDirectory))
            {
                console.WriteDebugLine("Target local download directory '{0}' will be created", targetLocalDirectory);
                Directory.CreateDirectory(targetLocalDirectory);
            }
            console.WriteDebugLine("Get package '{0}.zip' from repository location '{1}'", package.FullName, Configuration.Location);
            Uri packageLocation = new Uri(string.Format("{0}/{1}.zip", Configuration.Location, package.FullName));
            string targetPackageLocalFile = string.Format("{0}/{1}.zip", targetLocalDirectory, package.FullName);
            // Runs before the request, so a FullName that would escape the target directory throws
            // before anything is downloaded.
            CheckInsideDirectory(targetLocalDirectory, targetPackageLocalFile);
            // GetResponse throws WebException for error statuses; the status check below rejects
            // any other non-200 response that does come back.
            var request = WebRequest.Create(packageLocation);
            request.Method = "GET";
            using HttpWebResponse response = (request.GetResponse() as HttpWebResponse);
            if (!(response.StatusCode == HttpStatusCode.OK))
            {
                throw new RepositoryException("Unable to get package '" + packageLocation + "' from repository");
            }
            console.WriteDebugLine("Package size: {0}", response.ContentLength);
            // Create truncates an older download of the same name.
            using (Stream zippedFile = File.Create(targetPackageLocalFile))
            {
                ProgressConsoleLogger progressConsoleLogger = new ProgressConsoleLogger();
                // Every progress event goes to the console logger and, if a handler was given, to
                // that handler with this repository as sender. ContentLength is -1 when the server
                // sends no length.
                using (ProgressStreamWrapper progressStream = new ProgressStreamWrapper((_, evt) => 
                {
                    progressConsoleLogger.WriteProgress(evt);
                    progressChangedEventHandler?.Invoke(this, evt);
                }
                , response.GetResponseStream(), response.ContentLength))
                {
                    // Copies until the response stream ends, whatever the reported length.
                    progressStream.CopyTo(zippedFile);
                }
            }
            console.WriteDebugLine("Get package '{0}.zip' finished", package.FullName);
        }

        public List<Package> GetPackages()
        {
            console.WriteDebugLine("Get packages from repository location '{0}'", Configuration.Location);
            Uri repositoryLocation = new Uri(string.Format("{0}/{1}", Configuration.Location, PACKAGES_FILE));
            var request = WebRequest.Create(repositoryLocation);
            request.Method = "GET";
            using HttpWebResponse response = (request.GetResponse() as HttpWebResponse);
            if (!(response.StatusCode == HttpStatusCode.OK))
            {
                throw new RepositoryException("Unable to get packages catalog '" + repositoryLocation + "' from repository");
            }
            string data;
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                data = reader.ReadToEnd();
            }
            // The body must be a JSON array of packages; unlike the file repository, a missing
            // catalog throws instead of giving an empty list.
            List<Package> packages = JsonConvert.DeserializeObject<List<Package>>(data);

            console.WriteDebugLine("Number of packages found: {0}", packages.Count);
            return packages;
        }

        /// <summary>
        /// Same containment check as in FileRepository: the full path of file must start with
        /// directory plus a trailing separator, compared without regard to case.
        /// </summary>
        private static void CheckInsideDirectory(string directory, string file)
        {
            string directoryPath = Path.GetFullPath(directory);
            if (!directoryPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                directoryPath += Path.DirectorySeparatorChar;
            }
            if (!Path.GetFullPath(file).StartsWith(directoryPath, StringComparison.OrdinalIgnoreCase))
            {
                throw new RepositoryException("Package file '" + file + "' is outside of directory '" + directory + "'");
            }
        }
    }
}
