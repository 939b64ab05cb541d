/*
 * Runs list, install and uninstall requests against a package manager facade and reports the
 * outcome to caller-supplied handlers. Each call builds a fresh facade from the request's Options
 * and maps the facade's result into the client model. Inside the delegate handed to Execute it
 * takes one of two paths: on HasError it writes the result as error JSON plus an error line, then
 * calls errorHandler with an ERROR_ code; otherwise it writes JSON and a summary to the console
 * and calls resultHandler. Install also forwards facade progress events to an optional progress
 * handler.
 */
using System;
using Jalmemex.AdvancedPackageManager.Client.Model;
using System.IO;
using System.Reflection;
using Jalmemex.AdvancedPackageManager.Client.Mapper;
using Jalmemex.AdvancedPackageManager.WindowsAMD64.Command.Impl;
using Jalmemex.AdvancedPackageManager.Utilities.Console;
using Jalmemex.AdvancedPackageManager.Utilities.Progress;
using Jalmemex.AdvancedPackageManager.Client.Model.AdvancedPackageManager;

namespace Jalmemex.AdvancedPackageManager.Client.Service.AdvancedPackageManager.V1
{
    public class AdvancedPackageManagerService : AbstractService, IAdvancedPackageManagerService
    {
        private static readonly IConsole console = ConsoleFactory.GetConsole();

        private const string CONFIG_FILE_NAME = "Jalmemex.AdvancedPackageManager.config.json";

        /// <summary>
        /// One mapper per service instance, shared by all three operations.
        /// </summary>
        private ModelToServiceModelMapper modelToServiceModelMapper = new ModelToServiceModelMapper();

        public IAsyncTask ListPackages(ServiceContext serviceContext, ListPackagesParameters listPackagesParameters, ResultHandler<ListPackagesResult> resultHandler, ErrorHandler errorHandler)
        {
            return Execute(delegate { // Execute handler
                // Only the tags go to the facade call itself; the remaining options shape the
                // facade through GetFacade.
                Client.Model.AdvancedPackageManager.ListPackagesResult listPackagesResult = modelToServiceModelMapper.ToServiceModel(GetFacade(listPackagesParameters.Options).ListPackages(listPackagesParameters.Options.Tags));

                if (listPackagesResult.HasError)
                {
                    console.WriteErrorJson(listPackagesResult);
                    console.WriteErrorLine("Error during list packages: {0}", listPackagesResult.Error);

                    // Error handler
                    errorHandler(this, CreateError("ERROR_LIST_PACKAGES", listPackagesResult.Error));
                }
                else
                {
                    console.WriteJson(listPackagesResult);
                    listPackagesResult.Items.ForEach(item =>
                    {
                        // Left-aligned columns padded to 40, 10, 15 and 15 characters; longer
                        // values are not cut, so they push the later columns to the right.
                        console.WriteLine(String.Format("{0,-40} {1,-10} {2,-15} {3,-15}", item.Package.Name, item.Package.Version, item.Package.Platform, item.InstallationStatus));
                    });

                    // Result handler
                    resultHandler(this, listPackagesResult);
                }
            }, errorHandler);
        }

        public IAsyncTask InstallPackage(ServiceContext serviceContext, InstallPackageParameters installPackageParameters, ResultHandler<InstallPackageResult> resultHandler, ErrorHandler errorHandler)
        {
            // Delegates with a null progress handler, which the progress callback below checks
            // before use.
            return InstallPackage(serviceContext, installPackageParameters, resultHandler, errorHandler, null);
        }

        public IAsyncTask InstallPackage(ServiceContext serviceContext, InstallPackageParameters installPackageParameters, ResultHandler<InstallPackageResult> resultHandler, ErrorHandler errorHandler, ProgressHandler progressHandler)
        {
            return Execute(delegate { // Execute handler
                // The callback wraps each facade progress event's value in a client Progress and
                // passes it on with this service as sender.
                Client.Model.AdvancedPackageManager.InstallPackageResult installPackageResult = modelToServiceModelMapper.ToServiceModel(GetFacade(installPackageParameters.Options).InstallPackage(installPackageParameters.Name, installPackageParameters.Version, delegate (object sender, ProgressChangedEvent evt) {
                    // Progress handler 
                    if (progressHandler != null) {
                        progressHandler(this, new Client.Model.Progress(evt.Progress));
                    }
                }));

                // Checked only after the facade call returns, so progress events may already have
                // been delivered even when the install then fails.
                if (installPackageResult.HasError)
                {
                    console.WriteErrorJson(installPackageResult);
                    console.WriteErrorLine("Error during package install: {0}", installPackageResult.Error);

                    // Error handler
                    errorHandler(this, CreateError("ERROR_INSTALL_PACKAGE", installPackageResult.Error));
                }
                else
                {
                    console.WriteJson(installPackageResult);
                    console.WriteLine("Package installed successfully");

                    // Result handler
                    resultHandler(this, installPackageResult);
                }
            }, errorHandler);
        }

        public IAsyncTask UninstallPackage(ServiceContext serviceContext, UninstallPackageParameters uninstallPackageParameters, ResultHandler<UninstallPackageResult> resultHandler, ErrorHandler errorHandler)
        {
            return Execute(delegate { // Execute handler
                // Uninstall passes name and version but no progress callback.
                Client.Model.AdvancedPackageManager.UninstallPackageResult uninstallPackageResult = modelToServiceModelMapper.ToServiceModel(GetFacade(uninstallPackageParameters.Options).UninstallPackage(uninstallPackageParameters.Name, uninstallPackageParameters.Version));

                if (uninstallPackageResult.HasError)
                {
                    console.WriteErrorJson(uninstallPackageResult);
                    console.WriteErrorLine("Error during package uninstall: {0}", uninstallPackageResult.Error);

                    // Error handler
                    errorHandler(this, CreateError("ERROR_UNINSTALL_PACKAGE", uninstallPackageResult.Error));
                }
                else
                {
                    console.WriteJson(uninstallPackageResult);
                    console.WriteLine("Package uninstalled successfully");

                    // Result handler
                    resultHandler(this, uninstallPackageResult);
                }
            }, errorHandler);
        }

        /// <summary>
        /// Creates a new facade on every call. The installation type is INSTALL_AS_USER whenever
        /// InstallAsUser is true, so with both flags set a user install wins. The config file is
        /// looked up beside the executing assembly: an assembly in C:\app gives
        /// C:\app\Jalmemex.AdvancedPackageManager.config.json. The WindowsAMD64 command factory is
        /// registered for the WINDOWS_AMD64 platform.
        /// </summary>
        private static IAdvancedPackageManagerFacade GetFacade(Options options)
        {
            return AdvancedPackageManagerFacade.NewInstance(AdvancedPackageManagerFacadeConfig.NewAdvancedPackageManagerServiceFacadeConfig().WithInstallationType(options.InstallAsUser ? Jalmemex.AdvancedPackageManager.Model.InstallationType.INSTALL_AS_USER : Jalmemex.AdvancedPackageManager.Model.InstallationType.INSTALL_AS_SYSTEM).WithProperties(options.Properties).WithConfig(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar + CONFIG_FILE_NAME).WithRepositoryType(options.Repository).WithCommandFactory(Jalmemex.AdvancedPackageManager.Model.Platform.WINDOWS_AMD64, new Jalmemex.AdvancedPackageManager.WindowsAMD64.Command.Impl.CommandFactory()).Build());
        }

        /// <summary>
        /// Wraps an error code and message into an ErrorResult with status 1 and an empty path, the
        /// shape this class passes to errorHandler when the facade reports an error.
        /// </summary>
        private Client.Model.ErrorResult CreateError(string error, string message)
        {
            ErrorResult.Builder errorResult = ErrorResult.NewErrorResult();
            errorResult.WithStatus(1);
            errorResult.WithError(error);
            errorResult.WithMessage(message);
            errorResult.WithPath("");
            return errorResult.Build();
        }
    }
}
