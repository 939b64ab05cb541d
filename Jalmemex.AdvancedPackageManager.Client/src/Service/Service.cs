/*
 * Defines the asynchronous client service contract. Each package operation takes a ServiceContext
 * and its parameters, reports its outcome through result and error callbacks, and returns an
 * IAsyncTask that exposes Join.
 */
namespace Jalmemex.AdvancedPackageManager.Client.Service {
    public delegate void ExecuteHandler();

    public interface IAsyncTask {
        void Join();
    }

    namespace AdvancedPackageManager {
        public interface IAdvancedPackageManagerService {
            /// <summary>
            /// The type argument of each result handler fixes which client result type that
            /// operation delivers.
            /// </summary>
            IAsyncTask ListPackages(ServiceContext serviceContext, Model.AdvancedPackageManager.ListPackagesParameters listPackagesParameters, Model.ResultHandler<Model.AdvancedPackageManager.ListPackagesResult> resultHandler, Model.ErrorHandler errorHandler);

            IAsyncTask InstallPackage(ServiceContext serviceContext, Model.AdvancedPackageManager.InstallPackageParameters installPackageParameters, Model.ResultHandler<Model.AdvancedPackageManager.InstallPackageResult> resultHandler, Model.ErrorHandler errorHandler);
            /// <summary>
            /// This overload adds a progress callback; the shorter overload takes none.
            /// </summary>
            IAsyncTask InstallPackage(ServiceContext serviceContext, Model.AdvancedPackageManager.InstallPackageParameters installPackageParameters, Model.ResultHandler<Model.AdvancedPackageManager.InstallPackageResult> resultHandler, Model.ErrorHandler errorHandler, Model.ProgressHandler progressHandler);

            /// <summary>
            /// Uninstalling has no overload with a progress callback, unlike InstallPackage.
            /// </summary>
            IAsyncTask UninstallPackage(ServiceContext serviceContext, Model.AdvancedPackageManager.UninstallPackageParameters uninstallPackageParameters, Model.ResultHandler<Model.AdvancedPackageManager.UninstallPackageResult> resultHandler, Model.ErrorHandler errorHandler);
        }
    }
}
