/*
 * Runs list, install and uninstall requests against a package manager rebuilt for each call. Each
 * public method first calls Initialize. It reads the JSON config file, fills a property manager,
 * runs the environment variables command and detects the platform. It then adds that platform's
 * command factory and creates both repositories and the PackageManager, and the packageManager and
 * platform fields it sets serve the rest of the call. Any exception, from Initialize or later, is
 * caught and its message returned in the result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Jalmemex.AdvancedPackageManager.Command;
using Jalmemex.AdvancedPackageManager.Command.Impl;
using Jalmemex.AdvancedPackageManager.Model;
using Jalmemex.AdvancedPackageManager.PackageManagement;
using Jalmemex.AdvancedPackageManager.PackageManagement.Impl;
using Jalmemex.AdvancedPackageManager.PropertyManagement;
using Jalmemex.AdvancedPackageManager.RepositoryManagement;
using Jalmemex.AdvancedPackageManager.Utilities.Progress;
using Newtonsoft.Json;

namespace Jalmemex.AdvancedPackageManager
{
    /// <summary>
    /// Joins the package manager from a config file: properties, commands, repositories. Every
    /// operation reports a failure through its result's error instead of throwing.
    /// </summary>
    public class AdvancedPackageManagerFacade : IAdvancedPackageManagerFacade, IAdvancedPackageManager
    {
        /// <summary>
        /// Content of the config file. Locations and properties may hold ${...}, env.* included.
        /// </summary>
        private class ConfigFile
        {
            public string LocalRepository;
            public string LocalDownloadDirectory;
            public Dictionary<string, string> RemoteRepositories = new Dictionary<string, string>();
            public Dictionary<string, string> Properties = new Dictionary<string, string>();
        }

        private readonly AdvancedPackageManagerFacadeConfig config;
        private PackageManager packageManager;
        private Platform platform;

        private AdvancedPackageManagerFacade(AdvancedPackageManagerFacadeConfig config)
        {
            this.config = config;
        }

        public static IAdvancedPackageManagerFacade NewInstance(AdvancedPackageManagerFacadeConfig config)
        {
            return new AdvancedPackageManagerFacade(config);
        }

        /// <summary>
        /// Called at the start of each operation, inside its error handling.
        /// </summary>
        private void Initialize()
        {
            // The file is read and parsed again on every operation, so edits take effect on the
            // next call; Newtonsoft maps JSON keys onto ConfigFile's public fields without regard
            // to case.
            ConfigFile configFile = JsonConvert.DeserializeObject<ConfigFile>(File.ReadAllText(config.Config));

            IPropertyManager propertyManager = new PropertyManager();
            propertyManager.AddProperties(configFile.Properties);
            // Caller-supplied properties are added after those from the file, and installationType
            // after both, as the enum's name.
            propertyManager.AddProperties(config.Properties);
            propertyManager.SetProperty("installationType", config.InstallationType.ToString());

            CommandFactory commandFactory = new CommandFactory(propertyManager);
            // Runs before the platform is read and before any location below is resolved; it gets
            // no properties and no subcommands.
            commandFactory.CreateCommand(commandFactory.CreateCommandContext(), GetEnvironmentVariablesCommand.NAME, null, null).Execute();

            platform = commandFactory.CreateCommandContext().Platform;
            ICommandFactory platformCommandFactory;
            // A platform with no registered factory keeps only the base factory.
            if (config.CommandFactories.TryGetValue(platform, out platformCommandFactory))
            {
                commandFactory.AddCommandFactory(platformCommandFactory);
            }

            // The remote entry is looked up by the enum's name, so the config file needs a key
            // such as HTTP or FILE exactly; a missing key throws KeyNotFoundException, which
            // becomes the result's error. The location is then resolved through the property
            // manager.
            IRemoteRepository remoteRepository = RepositoryFactory.GetRemoteRepository(RepositoryConfiguration.NewRepositoryConfiguration()
                .WithLocation(propertyManager.ResolvePropertyValue<string>(configFile.RemoteRepositories[config.Repository.ToString()]))
                .Build());
            ILocalRepository localRepository = RepositoryFactory.GetLocalRepository(RepositoryConfiguration.NewRepositoryConfiguration()
                .WithLocation(propertyManager.ResolvePropertyValue<string>(configFile.LocalRepository))
                .Build());

            // Unlike the repository locations, the download directory is passed on without
            // property resolution.
            packageManager = new PackageManager(remoteRepository, localRepository, propertyManager, commandFactory,
                PackageManagerConfiguration.NewPackageManagerConfiguration()
                    .WithLocalDownloadDirectory(configFile.LocalDownloadDirectory)
                    .Build());
        }

        /// <summary>
        /// Packages of this platform holding every tag; an empty list asks for no tag.
        /// </summary>
        public ListPackagesResult ListPackages(List<string> tags)
        {
            try
            {
                Initialize();

                List<ListPackagesResult.PackageItem> items = new List<ListPackagesResult.PackageItem>();
                foreach (Package package in packageManager.GetPackages())
                {
                    if (package.MatchTags(tags) && package.MatchPlatform(platform))
                    {
                        items.Add(new ListPackagesResult.PackageItem(package,
                            packageManager.IsPackageInstalled(package) ? InstallationStatus.INSTALLED : InstallationStatus.UNINSTALLED));
                    }
                }
                return new ListPackagesResult(items);
            }
            catch (Exception exception)
            {
                // Only the message is kept; the exception type and stack trace are dropped.
                return new ListPackagesResult(exception.Message);
            }
        }

        public InstallPackageResult InstallPackage(string name, string version, ProgressChangedEventHandler progressChangedEventHandler)
        {
            try
            {
                Initialize();
                Package package = FindPackage(name, version);
                // The progress handler is passed straight through, and the result carries the
                // package that was found.
                packageManager.InstallPackage(package, progressChangedEventHandler);
                return new InstallPackageResult(package);
            }
            catch (Exception exception)
            {
                return new InstallPackageResult(exception.Message);
            }
        }

        public UninstallPackageResult UninstallPackage(string name, string version)
        {
            try
            {
                Initialize();
                Package package = FindPackage(name, version);
                packageManager.UninstallPackage(package);
                return new UninstallPackageResult(package);
            }
            catch (Exception exception)
            {
                return new UninstallPackageResult(exception.Message);
            }
        }

        /// <summary>
        /// The package of this name, version and platform, or with Version.LATEST the highest
        /// version of that name.
        /// </summary>
        private Package FindPackage(string name, string version)
        {
            // Filtering by name and platform first means a version present only for another
            // platform counts as not found.
            List<Package> packages = packageManager.GetPackages().Where(package => package.Name == name && package.MatchPlatform(platform)).ToList();
            Package found = null;

            if (version == Model.Version.LATEST)
            {
                foreach (Package package in packages)
                {
                    // The first package seeds the search and is replaced only when GreaterThan
                    // returns true, so among versions it doesn't rank higher the earliest in
                    // GetPackages order stays.
                    if (found == null || package.Version.GreaterThan(found.Version))
                    {
                        found = package;
                    }
                }
            }
            else
            {
                Model.Version wanted = Model.Version.FromStringShortFormat(version);
                found = packages.FirstOrDefault(package => package.Version.Equals(wanted));
            }

            if (found == null)
            {
                // Reached when nothing matches, including LATEST with no package of that name;
                // name foo and version 2.0 give: Package 'foo' with version '2.0' not found.
                throw new PackageException("Package '" + name + "' with version '" + version + "' not found");
            }
            return found;
        }
    }
}
