/*
 * Calls the device-authorization endpoints under /v1/device/auth: it gets a passcode for a device,
 * grants, revokes and checks a user's access to a device, and signs in a device. GetPasscode and
 * SignIn send only the optional tenant headers. The three access methods build their URL through
 * CreateDeviceAccessRequest, then add the context's "authorization" token, a fixed X-TenantControl
 * header, the tenant headers and the full parameters as a JSON body. Because they read that token,
 * a sign-in has to have stored it first. SignIn follows the same steps as the account sign-in and
 * writes the same three context keys, so either sign-in supplies the token these calls send. Every
 * request goes through the inherited ExecuteWebRequest.
 */
using PrileNia.VRHub.Client.Utilities.Logging;
using System.Net;
using Newtonsoft.Json;

using IWebRequest = PrileNia.BlueCloud.Client.Web.IWebRequest;
using IWebResponse = PrileNia.BlueCloud.Client.Web.IWebResponse;
using WebRequestBuilder = PrileNia.BlueCloud.Client.Web.WebRequestBuilder;

using GetPasscodeParameters = PrileNia.BlueCloud.Client.Model.DeviceAuthorization.GetPasscodeParameters;
using GetPasscodeResult = PrileNia.BlueCloud.Client.Model.DeviceAuthorization.GetPasscodeResult;
using GrantAccessToDeviceParameters = PrileNia.BlueCloud.Client.Model.DeviceAuthorization.GrantAccessToDeviceParameters;
using RevokeAccessToDeviceParameters = PrileNia.BlueCloud.Client.Model.DeviceAuthorization.RevokeAccessToDeviceParameters;
using IsAccessToDeviceGrantedParameters = PrileNia.BlueCloud.Client.Model.DeviceAuthorization.IsAccessToDeviceGrantedParameters;
using IsAccessToDeviceGrantedAccessibilityResult = PrileNia.BlueCloud.Client.Model.DeviceAuthorization.IsAccessToDeviceGrantedAccessibilityResult;
using SignInParameters = PrileNia.BlueCloud.Client.Model.DeviceAuthorization.SignInParameters;
using SignInResult = PrileNia.BlueCloud.Client.Model.DeviceAuthorization.SignInResult;

using DefaultResult = PrileNia.BlueCloud.Client.Model.DefaultResult;
using ErrorResult = PrileNia.BlueCloud.Client.Model.ErrorResult;
using ErrorHandler = PrileNia.BlueCloud.Client.Model.ErrorHandler;
using PrileNia.BlueCloud.Client.Model;

namespace PrileNia.BlueCloud.Client.Service.DeviceAuthorization.V1
{
    public class DeviceAuthorizationService : AbstractService, IDeviceAuthorizationService
    {

        /// <summary>
        /// Base path. Endpoint names such as "passcode" or "signin" are added as the next path
        /// segment.
        /// </summary>
        private const string DEVICE_AUTHORIZATION_SERVICE_PATH = "/v1/device/auth";

        private static readonly ILogger logger = LoggerFactory.GetLogger();

        /// <summary>
        /// A GET with no body and no Authorization header. deviceId is escaped into the query, and
        /// null becomes empty, giving "?deviceId=".
        /// </summary>
        public void GetPasscode(ServiceContext serviceContext, GetPasscodeParameters getPasscodeParameters, ResultHandler<GetPasscodeResult> resultHandler, ErrorHandler errorHandler)
        {
            logger.Debug("GetPasscode");

            // New web request
            WebRequestBuilder webRequestBuilder = WebRequestBuilder.NewWebRequest(serviceContext.GetServiceUrl("{0}/{1}?deviceId={2}",
                DEVICE_AUTHORIZATION_SERVICE_PATH, "passcode", System.Uri.EscapeDataString(getPasscodeParameters.DeviceId ?? string.Empty)));

            // New GET request
            webRequestBuilder.WithMethod("GET");

            // Conditional X-TenantId
            webRequestBuilder.WithConditional(getPasscodeParameters.HasTenantId,
                wrb => wrb.WithHeader("X-TenantId", getPasscodeParameters.TenantId.ToString()));

            // Conditional X-Tenant
            webRequestBuilder.WithConditional(getPasscodeParameters.HasTenantName,
                wrb => wrb.WithHeader("X-Tenant", getPasscodeParameters.TenantName));

            // Execute web request
            ExecuteWebRequest(webRequestBuilder, resultHandler, errorHandler);
        }

        /// <summary>
        /// DeviceId and UserId appear twice: in the query built by CreateDeviceAccessRequest and in
        /// the JSON body, which serializes the whole parameters object.
        /// </summary>
        public void GrantAccessToDevice(ServiceContext serviceContext,
            GrantAccessToDeviceParameters grantAccessToDeviceParameters, ResultHandler<DefaultResult> resultHandler, ErrorHandler errorHandler)
        {
            logger.Debug("GrantAccessToDevice");

            // New web request
            WebRequestBuilder webRequestBuilder = CreateDeviceAccessRequest(serviceContext, "grantAccessToDevice", grantAccessToDeviceParameters.DeviceId, grantAccessToDeviceParameters.UserId);

            // New POST request
            webRequestBuilder.WithMethod("POST");
            // Reads the token stored by a sign-in. Without one there is no token value to send.
            webRequestBuilder.WithHeader("Authorization", serviceContext.GetAttribute<string>("authorization"));
            // The same fixed literal is sent with all three access calls, and it is sent before
            // the optional tenant headers.
            webRequestBuilder.WithHeader("X-TenantControl", "AVOID_USE_TENANT_ID_OF_ACCESS_TOKEN");

            // Conditional X-TenantId
            webRequestBuilder.WithConditional(grantAccessToDeviceParameters.HasTenantId,
                wrb => wrb.WithHeader("X-TenantId", grantAccessToDeviceParameters.TenantId.ToString()));

            // Conditional X-Tenant
            webRequestBuilder.WithConditional(grantAccessToDeviceParameters.HasTenantName,
                wrb => wrb.WithHeader("X-Tenant", grantAccessToDeviceParameters.TenantName));

            // JSON body
            webRequestBuilder.WithJsonContent(grantAccessToDeviceParameters);

            // Execute web request using JSON body
            ExecuteWebRequest(webRequestBuilder, resultHandler, errorHandler);
        }

        /// <summary>
        /// Same build sequence as GrantAccessToDevice, only with the "revokeAccessToDevice" path
        /// segment.
        /// </summary>
        public void RevokeAccessToDevice(ServiceContext serviceContext,
            RevokeAccessToDeviceParameters revokeAccessToDeviceParameters, ResultHandler<DefaultResult> resultHandler, ErrorHandler errorHandler)
        {
            logger.Debug("RevokeAccessToDevice");

            // New web request
            WebRequestBuilder webRequestBuilder = CreateDeviceAccessRequest(serviceContext, "revokeAccessToDevice", revokeAccessToDeviceParameters.DeviceId, revokeAccessToDeviceParameters.UserId);

            // New POST request
            webRequestBuilder.WithMethod("POST");
            webRequestBuilder.WithHeader("Authorization", serviceContext.GetAttribute<string>("authorization"));
            // Same fixed X-TenantControl literal as the grant call.
            webRequestBuilder.WithHeader("X-TenantControl", "AVOID_USE_TENANT_ID_OF_ACCESS_TOKEN");

            // Conditional X-TenantId
            webRequestBuilder.WithConditional(revokeAccessToDeviceParameters.HasTenantId,
                wrb => wrb.WithHeader("X-TenantId", revokeAccessToDeviceParameters.TenantId.ToString()));

            // Conditional X-Tenant
            webRequestBuilder.WithConditional(revokeAccessToDeviceParameters.HasTenantName,
                wrb => wrb.WithHeader("X-Tenant", revokeAccessToDeviceParameters.TenantName));

            // JSON body
            webRequestBuilder.WithJsonContent(revokeAccessToDeviceParameters);

            // Execute web request using JSON body
            ExecuteWebRequest(webRequestBuilder, resultHandler, errorHandler);
        }

        /// <summary>
        /// Same build sequence again, but the reply is read as an
        /// IsAccessToDeviceGrantedAccessibilityResult instead of a DefaultResult.
        /// </summary>
        public void IsAccessToDeviceGranted(ServiceContext serviceContext,
            IsAccessToDeviceGrantedParameters isAccessToDeviceGrantedParameters, ResultHandler<IsAccessToDeviceGrantedAccessibilityResult> resultHandler, ErrorHandler errorHandler)
        {
            logger.Debug("IsAccessToDeviceGranted");

            // New web request
            WebRequestBuilder webRequestBuilder = CreateDeviceAccessRequest(serviceContext, "isAccessToDeviceGranted", isAccessToDeviceGrantedParameters.DeviceId, isAccessToDeviceGrantedParameters.UserId);

            // New POST request
            webRequestBuilder.WithMethod("POST");
            webRequestBuilder.WithHeader("Authorization", serviceContext.GetAttribute<string>("authorization"));
            // Same fixed X-TenantControl literal as the grant and revoke calls.
            webRequestBuilder.WithHeader("X-TenantControl", "AVOID_USE_TENANT_ID_OF_ACCESS_TOKEN");

            // Conditional X-TenantId
            webRequestBuilder.WithConditional(isAccessToDeviceGrantedParameters.HasTenantId,
                wrb => wrb.WithHeader("X-TenantId", isAccessToDeviceGrantedParameters.TenantId.ToString()));

            // Conditional X-Tenant
            webRequestBuilder.WithConditional(isAccessToDeviceGrantedParameters.HasTenantName,
                wrb => wrb.WithHeader("X-Tenant", isAccessToDeviceGrantedParameters.TenantName));

            // JSON body
            webRequestBuilder.WithJsonContent(isAccessToDeviceGrantedParameters);

            // Execute web request using JSON body
            ExecuteWebRequest(webRequestBuilder, resultHandler, errorHandler);
        }

        /// <summary>
        /// Uses the DeviceAuthorization SignInParameters and SignInResult types, not the
        /// Authorization ones, and posts to "/v1/device/auth/signin".
        /// </summary>
        public void SignIn(ServiceContext serviceContext,
            SignInParameters signInParameters, ResultHandler<SignInResult> resultHandler, ErrorHandler errorHandler)
        {
            logger.Debug("SignIn");

            // New web request
            WebRequestBuilder webRequestBuilder = WebRequestBuilder.NewWebRequest(serviceContext.GetServiceUrl("{0}/{1}",
                DEVICE_AUTHORIZATION_SERVICE_PATH, "signin"));

            // New POST request
            webRequestBuilder.WithMethod("POST");

            // Conditional X-TenantId
            webRequestBuilder.WithConditional(signInParameters.HasTenantId,
                wrb => wrb.WithHeader("X-TenantId", signInParameters.TenantId.ToString()));

            // Conditional X-Tenant
            webRequestBuilder.WithConditional(signInParameters.HasTenantName,
                wrb => wrb.WithHeader("X-Tenant", signInParameters.TenantName));

            // JSON body
            webRequestBuilder.WithJsonContent(signInParameters);

            // Execute web request using JSON body
            Model.ResultHandler<SignInResult> resultHandlerThisInvocation = delegate (object sender, SignInResult result)
            {
                // Set attributes given as header
                if (signInParameters.HasTenantId)
                {
                    // Stored only on success and only if the tenant id was sent as a header. The
                    // key is the same "tenantId" that the account sign-in writes.
                    logger.Debug("Set attribute tenantId with value '{0}' to service context", signInParameters.TenantId);
                    serviceContext.SetAttribute("tenantId", signInParameters.TenantId);
                }

                // Handled apart from the tenant id, so the context gets exactly the tenant values
                // that were sent as headers.
                if (signInParameters.HasTenantName)
                {
                    logger.Debug("Set attribute tenantName with value '{0}' to service context", signInParameters.TenantName);
                    serviceContext.SetAttribute("tenantName", signInParameters.TenantName);
                }

                // Set attributes from result
                logger.Debug("Set attribute authorization to service context");
                // Writes the same "authorization" key that the access methods above and
                // ConfigService read, so after a device sign-in those calls send this token.
                serviceContext.SetAttribute("authorization", result.Authorization);

                // Runs after the context is updated, so the caller can send authorized requests
                // straight away.
                resultHandler(sender, result);
            };

            // Errors skip the wrapper and go to errorHandler, so a failed sign-in leaves the
            // context untouched.
            ExecuteWebRequest(webRequestBuilder, resultHandlerThisInvocation, errorHandler);
        }

        /// <summary>
        /// The endpoint string is a path segment, not an HTTP verb. A null userId leaves out
        /// the whole userId parameter, for example
        /// "/v1/device/auth/grantAccessToDevice?deviceId=d1".
        /// </summary>
        private WebRequestBuilder CreateDeviceAccessRequest(ServiceContext serviceContext, string endpoint, string deviceId, string userId)
        {
            // New web request
            if (userId == null)
            {
                // deviceId null is sent as empty, "?deviceId=". Only a null userId takes this
                // branch: an empty string goes to the other branch and gives "&userId=".
                return WebRequestBuilder.NewWebRequest(serviceContext.GetServiceUrl("{0}/{1}?deviceId={2}", DEVICE_AUTHORIZATION_SERVICE_PATH, endpoint, System.Uri.EscapeDataString(deviceId ?? string.Empty)));
            }
            // deviceId and userId are escaped as query values.
            return WebRequestBuilder.NewWebRequest(serviceContext.GetServiceUrl("{0}/{1}?deviceId={2}&userId={3}", DEVICE_AUTHORIZATION_SERVICE_PATH, endpoint, System.Uri.EscapeDataString(deviceId ?? string.Empty), System.Uri.EscapeDataString(userId)));
        }

    }

}
