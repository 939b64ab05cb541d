/*
 * Coordinates listing, installing and removing packages across a remote repository, a local
 * repository and a shared property manager. Install downloads the package into the configured
 * download directory, stores it locally, publishes its details as "package.*" properties, and then
 * runs the install commands read from the stored package's own manifest. Uninstall runs that
 * manifest's uninstall commands before deleting the local copy. The command factory builds
 * commands as trees, which run in manifest order against a CommandContext made from the open
 * package reader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalmemex.AdvancedPackageManager.Command;
using Jalmemex.AdvancedPackageManager.Model;
using Jalmemex.AdvancedPackageManager.PropertyManagement;
using Jalmemex.AdvancedPackageManager.RepositoryManagement;
using Jalmemex.AdvancedPackageManager.Utilities;
using Jalmemex.AdvancedPackageManager.Utilities.Console;
using Jalmemex.AdvancedPackageManager.Utilities.Progress;

namespace Jalmemex.AdvancedPackageManager.PackageManagement.Impl
{
    public class PackageManager : IPackageManager
    {
        private static readonly IConsole console = ConsoleFactory.GetConsole();

        private readonly IRemoteRepository remoteRepository;

        private readonly ILocalRepository localRepository;

        private readonly IPropertyManager propertyManager;

        private readonly ICommandFactory commandFactory;

        private readonly PackageManagerConfiguration packageManagerConfiguration;

        public PackageManager(IRemoteRepository remoteRepository,
            ILocalRepository localRepository,
            IPropertyManager propertyManager,
            ICommandFactory commandFactory,
            PackageManagerConfiguration packageManagerConfiguration)
        {
            this.remoteRepository = remoteRepository;
            this.localRepository = localRepository;
            this.propertyManager = propertyManager;
            this.commandFactory = commandFactory;
            this.packageManagerConfiguration = packageManagerConfiguration;
        }

        /// <summary>
        /// Remote packages come first and are all kept; a local package is added only when no equal
        /// package is already listed, so installed packages absent from the remote also appear.
        /// Resolving attributes also rewrites the package.* properties.
        /// </summary>
        public List<Package> GetPackages()
        {
            List<Package> packages = new List<Package>();

            foreach (Package currentPackage in remoteRepository.GetPackages())
            {
                packages.Add(ResolveAttributes(currentPackage));
            }

            foreach (Package currentPackage in localRepository.GetPackages())
            {
                if (!packages.Contains(currentPackage))
                {
                    packages.Add(ResolveAttributes(currentPackage));
                }
            }

            return packages;
        }

        public void InstallPackage(Package package, ProgressChangedEventHandler progressChangedEventHandler)
        {
            console.WriteDebugLine("Install package '{0}'", package.FullName);

            if (IsPackageInstalled(package))
            {
                throw new PackageException("Package '" + package.FullName + "' already installed");
            }

            // Download and local storage happen before the try block, so a failure in either
            // propagates without the rollback below.
            remoteRepository.GetPackage(package,
                propertyManager.ResolvePropertyValue<String>(packageManagerConfiguration.LocalDownloadDirectory),
                progressChangedEventHandler);

            localRepository.PutPackage(package, propertyManager.ResolvePropertyValue<String>(packageManagerConfiguration.LocalDownloadDirectory));

            ExposePackageInfoToPropertyManager(package);

            try
            {
                // The manifest comes from the stored copy rather than from the package argument,
                // so the commands run are those shipped inside the package.
                using (IPackageReader packageReader = StaticPackageReaderFactoryBinder.GetInstance().CreatePackageReader(localRepository.GetPackageLocation(package)))
                {
                    Package localPackage = packageReader.GetPackageManifest();

                    console.WriteDebugLine("Package manifest: {0}", localPackage.ToString());

                    ExecuteCommands(commandFactory.CreateCommandContext(packageReader), localPackage.InstallCommands);
                }
            }
            catch (Exception exception)
            {
                // The using block has already disposed its reader here; UninstallPackage opens a
                // new one, runs the uninstall commands and deletes the stored copy, and then the
                // original exception is thrown on.
                UninstallPackage(package);

                throw exception;
            }

            console.WriteDebugLine("Install package '{0}' finished", package.FullName);
        }

        /// <summary>
        /// Fetches the whole local list on each call and matches through Package.Equals.
        /// </summary>
        public bool IsPackageInstalled(Package package)
        {
            List<Package> localPackages = localRepository.GetPackages();

            return localPackages.Contains(package);
        }

        public void UninstallPackage(Package package)
        {
            console.WriteDebugLine("Uninstall package '{0}'", package.FullName);

            if (!IsPackageInstalled(package))
            {
                throw new PackageException("Package '" + package.FullName + "' not installed");
            }

            ExposePackageInfoToPropertyManager(package);

            using (IPackageReader packageReader = StaticPackageReaderFactoryBinder.GetInstance().CreatePackageReader(localRepository.GetPackageLocation(package)))
            {
                Package localPackage = packageReader.GetPackageManifest();

                console.WriteDebugLine("Package manifest: {0}", localPackage.ToString());

                ExecuteCommands(commandFactory.CreateCommandContext(packageReader), localPackage.UninstallCommands);
            }

            // Deletion follows the commands because the reader needs the stored package location;
            // if a command throws, deletion is skipped and the package stays installed.
            localRepository.DeletePackage(package);

            console.WriteDebugLine("Uninstall package '{0}' finished", package.FullName);
        }

        /// <summary>
        /// Replaces whatever the previous package left in these seven shared properties; Version
        /// and Platform must be non-null because their short forms are taken.
        /// </summary>
        private void ExposePackageInfoToPropertyManager(Package package)
        {
            propertyManager.SetProperty("package.name", package.Name);
            propertyManager.SetProperty("package.fullName", package.FullName);
            propertyManager.SetProperty("package.version", package.Version.ToStringShortFormat());
            propertyManager.SetProperty("package.platform", package.Platform.ToStringShortFormat());
            propertyManager.SetProperty("package.description", package.Description);
            propertyManager.SetProperty("package.author", package.Author);
            propertyManager.SetProperty("package.license", package.License);
        }

        /// <summary>
        /// Mutates and returns the same instance. The package's details are published first, so
        /// that resolution runs with this package's properties in place; a package without
        /// attributes keeps its existing ResolvedAttributes.
        /// </summary>
        private Package ResolveAttributes(Package package)
        {
            if(package.HasAttributes)
            {
                ExposePackageInfoToPropertyManager(package);

                Dictionary<String, String> resolvedAttributes = new Dictionary<String, String>();

                foreach (KeyValuePair<String, String> attribute in package.Attributes)
                {
                    resolvedAttributes.Add(attribute.Key, propertyManager.ResolvePropertyValue<String>(attribute.Value));
                }

                package.ResolvedAttributes = resolvedAttributes;
            }

            return package;
        }

        /// <summary>
        /// For each top-level command, its whole child tree is built first and then only the parent
        /// is executed; children are just handed to the factory, so whether they run depends on the
        /// created command. An exception from any command stops the rest of the list.
        /// </summary>
        private void ExecuteCommands(CommandContext commandContext, List<Model.Command> manifestCommands)
        {
            foreach (Model.Command manifestCommand in manifestCommands)
            {
                ICommand command = commandFactory.CreateCommand(commandContext, manifestCommand.Name, manifestCommand.Properties, CreateChildCommands(commandContext, manifestCommand.Commands));

                console.WriteDebugLine("Execute command with name '{0}' and properties '{1}'", manifestCommand.Name, StringUtil.ToPrettyString(manifestCommand.Properties));

                command.Execute();
            }
        }

        private List<ICommand> CreateChildCommands(CommandContext commandContext, List<Model.Command> childManifestCommands)
        {
            List<ICommand> commands = new List<ICommand>();

            // A null child list yields an empty list, so every created command receives a non-null
            // child list.
            if(childManifestCommands != null)
            {
                foreach (Model.Command childManifestCommand in childManifestCommands)
                {
                    ICommand childCommand = commandFactory.CreateCommand(commandContext, childManifestCommand.Name, childManifestCommand.Properties, CreateChildCommands(commandContext, childManifestCommand.Commands));

                    commands.Add(childCommand);
                }
            }

            return commands;
        }
    }
}
