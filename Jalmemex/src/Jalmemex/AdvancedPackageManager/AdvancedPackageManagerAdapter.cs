/*
 * Wraps the package service's list, install and uninstall calls as static methods that pass the
 * shared service context from AdvancedPackageManagerContext and relay the service's result, error
 * and progress callbacks to the caller's handlers. Each method returns the service's IAsyncTask,
 * so the caller can keep hold of the pending call. One ListPackages overload also filters the
 * returned items by package name before the caller's handler sees them.
 */
using Jalmemex.AdvancedPackageManager.Client.Model.AdvancedPackageManager;
using Jalmemex.AdvancedPackageManager.Client.Service.AdvancedPackageManager;
using Jalmemex.AdvancedPackageManager.Client.Service.AdvancedPackageManager.V1;
using Jalmemex.AdvancedPackageManager.Client.Service;
using Jalmemex.AdvancedPackageManager.Client.Model;
namespace Jalmemex.AdvancedPackageManager
{
    public class AdvancedPackageManagerAdapter
    {
        /// <summary>
        /// Created once, when the class is first used, and shared by every method here. The context
        /// sent with each call is assigned only by AdvancedPackageManagerContext.Initialize, so it
        /// is null until that method runs.
        /// </summary>
        public static IAdvancedPackageManagerService AdvancedPacManService = ServiceFactory.CreateService<AdvancedPackageManagerService>();
        public static IAsyncTask ListPackages(ListPackagesParameters _parameters, ResultHandler<ListPackagesResult> _resultHandler, ErrorHandler _errorHandler)
        {
            return AdvancedPacManService.ListPackages(AdvancedPackageManagerContext.serviceContext, _parameters, (_sender, _result) =>
             {
                 _resultHandler(_sender, _result);
             }, (_sender, _result) =>
             {
                 _errorHandler(_sender, _result);
             });
        }

        public static IAsyncTask ListPackages(ListPackagesParameters _parameters, ResultHandler<ListPackagesResult> _resultHandler, ErrorHandler _errorHandler, string _nameContainsFilter)
        {
            return AdvancedPacManService.ListPackages(AdvancedPackageManagerContext.serviceContext, _parameters, (_sender, _result) =>
            {
                // Removes non-matching items from the result in place before passing it on. The
                // index moves forward only when an item is kept, because RemoveAt shifts the next
                // item into slot i. Example: names alpha, beta, alphabet with filter alph: alpha
                // is kept and i becomes 1, beta is removed, alphabet moves into slot 1 and is
                // kept, leaving alpha and alphabet.
                for (int i = 0; i < _result.Items.Count;)
                {

                    // The match is ordinal and case-sensitive, and an empty filter keeps every
                    // item.
                    if (!_result.Items[i].Package.Name.Contains(_nameContainsFilter))
                    {
                        _result.Items.RemoveAt(i);
                    }
                    else
                    {
                        i++;
                    }
                }
                _resultHandler(_sender, _result);
            }, (_sender, _result) =>
            {
                _errorHandler(_sender, _result);
            });
        }

        public static IAsyncTask InstallPackage(InstallPackageParameters _parameters, ResultHandler<InstallPackageResult> _resultHandler, ErrorHandler _errorHandler)
        {
            return AdvancedPacManService.InstallPackage(AdvancedPackageManagerContext.serviceContext, _parameters, (_sender, _result) =>
             {
                 _resultHandler(_sender, _result);
             }, (_sender, _result) =>
             {
                 _errorHandler(_sender, _result);
             });
        }

        public static IAsyncTask InstallPackage(InstallPackageParameters _parameters, ResultHandler<InstallPackageResult> _resultHandler, ErrorHandler _errorHandler, ProgressHandler _progressHandler)
        {
            return AdvancedPacManService.InstallPackage(AdvancedPackageManagerContext.serviceContext, _parameters, (_sender, _result) =>
            {
                _resultHandler(_sender, _result);
            }, (_sender, _result) =>
            {
                _errorHandler(_sender, _result);
            }, (_sender, _progress) =>
            {
                _progressHandler(_sender, _progress);
            });
        }
        public static IAsyncTask UninstallPackage(UninstallPackageParameters _parameters, ResultHandler<UninstallPackageResult> _resultHandler, ErrorHandler _errorHandler)
        {
            return AdvancedPacManService.UninstallPackage(AdvancedPackageManagerContext.serviceContext, _parameters, (_sender, _result) =>
            {
                _resultHandler(_sender, _result);
            }, (_sender, _result) =>
            {
                _errorHandler(_sender, _result);
            });
        }
    }
}
