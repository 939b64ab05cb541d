using PrileNia.BlueCloud.Client.Model;
using PrileNia.BlueCloud.Client.Model.Tenant;

namespace PrileNia.BlueCloud.Client.Service.Tenant
{
  /// <summary>
  /// Tenant availability is checked before RegisterTenant. The parameter name refers to usernames
  /// but holds tenant parameters.
  /// </summary>
  public interface ITenantService
  {
    void CheckTenantAvailability(ServiceContext serviceContext, CheckTenantAvailabilityParameters checkUsernameAvailabilityParameters,
                                ResultHandler<CheckTenantAvailabilityResult> resultHandler, ErrorHandler errorHandler);

    void RegisterTenant(ServiceContext serviceContext, RegisterTenantParameters registerTenantParameters,
                        ResultHandler<DefaultResult> resultHandler, ErrorHandler errorHandler);
  }
}
