using PrileNia.BlueCloud.Client.Model;
using PrileNia.BlueCloud.Client.Model.Tenant;
using PrileNia.BlueCloud.Client.Web;
using PrileNia.VRHub.Client.Utilities.Logging;

namespace PrileNia.BlueCloud.Client.Service.Tenant.V1
{
    /// <summary>
    /// Checks whether a tenant is available and registers a new one. Both calls may be made before
    /// sign-in, so the Authorization header is sent only when a token is stored.
    /// </summary>
    public class TenantService : AbstractService, ITenantService
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger();

        private const string TENANT_SERVICE_PATH = "/v1/tenant";

        /// <summary> Check tenant availability </summary>
        /// <param name="serviceContext"> context info for the service layer usage </param>
        /// <param name="checkTenantAvailabilityParameters">  Parameters </param>
        /// <param name="resultHandler"> handle successful request </param>
        /// <param name="errorHandler"> handle error response </param>
        public void CheckTenantAvailability(ServiceContext serviceContext, CheckTenantAvailabilityParameters checkTenantAvailabilityParameters, ResultHandler<CheckTenantAvailabilityResult> resultHandler, ErrorHandler errorHandler)
        {
            logger.Debug("CheckTenantAvailability");

            // The tenant id and name are what is checked, so they go into the query, not into the
            // tenant headers; only the values that are set are sent.
            QueryParametersBuilder queryParameters = new QueryParametersBuilder();
            if (checkTenantAvailabilityParameters.HasTenantId) queryParameters.Append("tenantId", checkTenantAvailabilityParameters.TenantId.ToString());
            if (checkTenantAvailabilityParameters.HasTenantName) queryParameters.Append("tenantName", checkTenantAvailabilityParameters.TenantName);
            if (checkTenantAvailabilityParameters.Name != null) queryParameters.Append("name", checkTenantAvailabilityParameters.Name);

            WebRequestBuilder webRequestBuilder = WebRequestBuilder
                                                        .NewWebRequest(serviceContext.GetServiceUrl("{0}/checkTenantAvailability{1}",
                                                        TENANT_SERVICE_PATH, queryParameters.Build()));

            webRequestBuilder.WithMethod("GET");

            if (serviceContext.ContainsAttribute("authorization"))
            {
                webRequestBuilder.WithHeader("Authorization", serviceContext.GetAttribute<string>("authorization"));
            }

            ExecuteWebRequest(webRequestBuilder, resultHandler, errorHandler);
        }

        /// <summary> Register a tenant </summary>
        /// <param name="serviceContext"> context info for the service layer usage </param>
        /// <param name="registerTenantParameters">  Parameters </param>
        /// <param name="resultHandler"> handle successful request </param>
        /// <param name="errorHandler"> handle error response </param>
        public void RegisterTenant(ServiceContext serviceContext, RegisterTenantParameters registerTenantParameters, ResultHandler<DefaultResult> resultHandler, ErrorHandler errorHandler)
        {
            logger.Debug("RegisterTenant");

            WebRequestBuilder webRequestBuilder = WebRequestBuilder
                                                    .NewWebRequest(serviceContext.GetServiceUrl("{0}/register",
                                                    TENANT_SERVICE_PATH));

            webRequestBuilder.WithMethod("POST");

            if (serviceContext.ContainsAttribute("authorization"))
            {
                webRequestBuilder.WithHeader("Authorization", serviceContext.GetAttribute<string>("authorization"));
            }

            // The tenant name, the admin user and the admin profile form the JSON body.
            webRequestBuilder.WithJsonContent(registerTenantParameters);

            ExecuteWebRequest(webRequestBuilder, resultHandler, errorHandler);
        }
    }
}
