/*
 * Declares tenant operations that return nothing directly; each takes a ServiceContext and its
 * parameters and reports through a result handler or an error handler.
 */
using PrileNia.BlueCloud.Client.Model;
using PrileNia.BlueCloud.Client.Model.Tenant;

namespace PrileNia.BlueCloud.Client.Service.Tenant
{
  /// <summary>
  /// Tenant availability is checked before RegisterTenant.
  /// </summary>
  public interface ITenantService
  {
    void CheckTenantAvailability(ServiceContext serviceContext, CheckTenantAvailabilityParameters checkTenantAvailabilityParameters,
                                ResultHandler<CheckTenantAvailabilityResult> resultHandler, ErrorHandler errorHandler);

    /// <summary>
    /// Success delivers only a DefaultResult, so registration hands no tenant details back to the
    /// caller.
    /// </summary>
    void RegisterTenant(ServiceContext serviceContext, RegisterTenantParameters registerTenantParameters,
                        ResultHandler<DefaultResult> resultHandler, ErrorHandler errorHandler);
  }
}
