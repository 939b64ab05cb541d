/*
 * Sends the account requests of the /v1/auth endpoints: sign in, sign up, verify and reverify a
 * sign-up, reset a password and change a password. Each method builds the URL through
 * serviceContext.GetServiceUrl and sets method POST. It passes the optional X-TenantId and
 * X-Tenant headers to WithConditional along with the parameters' Has flags, serializes the whole
 * parameters object as the JSON body, and hands the builder to the inherited ExecuteWebRequest
 * with the caller's handlers. SignIn is the one method that writes shared state. It wraps the
 * result handler so that, on success, the tenant values and the returned authorization go into the
 * service context under "tenantId", "tenantName" and "authorization". The config and device-access
 * services read that "authorization" attribute later, so a sign-in has to finish before those
 * calls can send a token.
 */
using PrileNia.VRHub.Client.Utilities.Logging;
using System.Net;
using Newtonsoft.Json;

using IWebRequest = PrileNia.BlueCloud.Client.Web.IWebRequest;
using IWebResponse = PrileNia.BlueCloud.Client.Web.IWebResponse;
using WebRequestBuilder = PrileNia.BlueCloud.Client.Web.WebRequestBuilder;

using DefaultResult = PrileNia.BlueCloud.Client.Model.DefaultResult;
using ErrorResult = PrileNia.BlueCloud.Client.Model.ErrorResult;
using ErrorHandler = PrileNia.BlueCloud.Client.Model.ErrorHandler;
using PrileNia.BlueCloud.Client.Model;

using SignInParameters = PrileNia.BlueCloud.Client.Model.Authorization.SignInParameters;
using SignInResult = PrileNia.BlueCloud.Client.Model.Authorization.SignInResult;
using SignUpParameters = PrileNia.BlueCloud.Client.Model.Authorization.SignUpParameters;
using VerifySignedUpParameters = PrileNia.BlueCloud.Client.Model.Authorization.VerifySignedUpParameters;
using ReverifySignedUpParameters = PrileNia.BlueCloud.Client.Model.Authorization.ReverifySignedUpParameters;
using ResetPasswordParameters = PrileNia.BlueCloud.Client.Model.Authorization.ResetPasswordParameters;
using ChangePasswordParameters = PrileNia.BlueCloud.Client.Model.Authorization.ChangePasswordParameters;

namespace PrileNia.BlueCloud.Client.Service.Authorization.V1
{
    /// <summary>
    /// None of these calls sends an Authorization header, so none of them needs an earlier sign-in.
    /// </summary>
    public class AuthorizationService : AbstractService, IAuthorizationService
    {

        /// <summary>
        /// The base path goes into the "{0}/{1}" pattern, so "signin" gives "/v1/auth/signin"
        /// before GetServiceUrl resolves it against the service.
        /// </summary>
        private const string AUTHORIZATION_SERVICE_PATH = "/v1/auth";

        private static readonly ILogger logger = LoggerFactory.GetLogger();

        public void SignIn(ServiceContext serviceContext,
            SignInParameters signInParameters, ResultHandler<SignInResult> resultHandler, ErrorHandler errorHandler)
        {
            // Only the method name is logged, never the parameters, which carry credentials in the
            // JSON body.
            logger.Debug("SignIn");

            // New web request
            WebRequestBuilder webRequestBuilder = WebRequestBuilder.NewWebRequest(serviceContext.GetServiceUrl("{0}/{1}",
                AUTHORIZATION_SERVICE_PATH, "signin"));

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
                    // This runs inside the success wrapper, so tenant attributes are stored only
                    // when sign-in succeeds. If HasTenantId is false, this code leaves the
                    // "tenantId" key alone.
                    logger.Debug("Set attribute tenantId with value '{0}' to service context", signInParameters.TenantId);
                    serviceContext.SetAttribute("tenantId", signInParameters.TenantId);
                }

                // Tenant name is handled apart from tenant id, so either one, both or neither can
                // end up in the context, matching whichever headers were sent.
                if (signInParameters.HasTenantName)
                {
                    logger.Debug("Set attribute tenantName with value '{0}' to service context", signInParameters.TenantName);
                    serviceContext.SetAttribute("tenantName", signInParameters.TenantName);
                }

                // Set attributes from result
                logger.Debug("Set attribute authorization to service context");
                // Stores the token under "authorization", the key that ConfigService and
                // DeviceAuthorizationService read into their Authorization header. It is stored
                // before the caller's handler runs.
                serviceContext.SetAttribute("authorization", result.Authorization);

                // The caller's handler is called last, with the original sender, so it already
                // sees the updated context and can send authorized calls at once.
                resultHandler(sender, result);
            };

            // The wrapper replaces resultHandler here. Errors go straight to the caller's
            // errorHandler, and on an error the context is not written at all.
            ExecuteWebRequest(webRequestBuilder, resultHandlerThisInvocation, errorHandler);

        }

        /// <summary>
        /// Same request shape as SignIn, but the result is a plain DefaultResult and the service
        /// context is neither read nor written.
        /// </summary>
        public void SignUp(ServiceContext serviceContext,
            SignUpParameters signUpParameters, Model.ResultHandler<DefaultResult> resultHandler, ErrorHandler errorHandler)
        {
            logger.Debug("SignUp");

            // New web request
            WebRequestBuilder webRequestBuilder = WebRequestBuilder.NewWebRequest(serviceContext.GetServiceUrl("{0}/{1}",
                AUTHORIZATION_SERVICE_PATH, "signup"));

            // New POST request
            webRequestBuilder.WithMethod("POST");

            // Conditional X-TenantId
            webRequestBuilder.WithConditional(signUpParameters.HasTenantId,
                wrb => wrb.WithHeader("X-TenantId", signUpParameters.TenantId.ToString()));

            // Conditional X-Tenant
            webRequestBuilder.WithConditional(signUpParameters.HasTenantName,
                wrb => wrb.WithHeader("X-Tenant", signUpParameters.TenantName));

            // JSON body
            webRequestBuilder.WithJsonContent(signUpParameters);

            // Execute web request using JSON body
            ExecuteWebRequest(webRequestBuilder, resultHandler, errorHandler);
        }

        /// <summary>
        /// usernameOrEmail and otp go into the query string and also into the JSON body, because
        /// the whole parameters object is serialized. Each query value is escaped, with null sent
        /// as empty: "a b@x" becomes "a%20b%40x", and a null Otp gives "otp=".
        /// </summary>
        public void VerifySignedUp(ServiceContext serviceContext,
            VerifySignedUpParameters verifySignedUpParameters, Model.ResultHandler<DefaultResult> resultHandler, ErrorHandler errorHandler)
        {
            logger.Debug("VerifySignedUp");

            // New web request
            WebRequestBuilder webRequestBuilder = WebRequestBuilder.NewWebRequest(serviceContext.GetServiceUrl("{0}/{1}?usernameOrEmail={2}&otp={3}",
                AUTHORIZATION_SERVICE_PATH, "verifySignedUp", System.Uri.EscapeDataString(verifySignedUpParameters.UsernameOrEmail ?? string.Empty), System.Uri.EscapeDataString(verifySignedUpParameters.Otp ?? string.Empty)));

            // New POST request
            webRequestBuilder.WithMethod("POST");

            // Conditional X-TenantId
            webRequestBuilder.WithConditional(verifySignedUpParameters.HasTenantId,
                wrb => wrb.WithHeader("X-TenantId", verifySignedUpParameters.TenantId.ToString()));

            // Conditional X-Tenant
            webRequestBuilder.WithConditional(verifySignedUpParameters.HasTenantName,
                wrb => wrb.WithHeader("X-Tenant", verifySignedUpParameters.TenantName));

            // JSON body
            webRequestBuilder.WithJsonContent(verifySignedUpParameters);

            // Execute web request using JSON body
            ExecuteWebRequest(webRequestBuilder, resultHandler, errorHandler);
        }

        /// <summary>
        /// Same as VerifySignedUp, but with only usernameOrEmail in the query. A null value gives
        /// "?usernameOrEmail=".
        /// </summary>
        public void ReverifySignedUp(ServiceContext serviceContext,
            ReverifySignedUpParameters reverifySignedUpParameters, Model.ResultHandler<DefaultResult> resultHandler, ErrorHandler errorHandler)
        {
            logger.Debug("ReverifySignedUp");

            // New web request
            WebRequestBuilder webRequestBuilder = WebRequestBuilder.NewWebRequest(serviceContext.GetServiceUrl("{0}/{1}?usernameOrEmail={2}",
                AUTHORIZATION_SERVICE_PATH, "reverifySignedUp", System.Uri.EscapeDataString(reverifySignedUpParameters.UsernameOrEmail ?? string.Empty)));

            // New POST request
            webRequestBuilder.WithMethod("POST");

            // Conditional X-TenantId
            webRequestBuilder.WithConditional(reverifySignedUpParameters.HasTenantId,
                wrb => wrb.WithHeader("X-TenantId", reverifySignedUpParameters.TenantId.ToString()));

            // Conditional X-Tenant
            webRequestBuilder.WithConditional(reverifySignedUpParameters.HasTenantName,
                wrb => wrb.WithHeader("X-Tenant", reverifySignedUpParameters.TenantName));

            // JSON body
            webRequestBuilder.WithJsonContent(reverifySignedUpParameters);

            // Execute web request using JSON body
            ExecuteWebRequest(webRequestBuilder, resultHandler, errorHandler);
        }

        /// <summary>
        /// Same shape as ReverifySignedUp, with only usernameOrEmail escaped into the query and the
        /// full parameters in the body.
        /// </summary>
        public void ResetPassword(ServiceContext serviceContext,
            ResetPasswordParameters resetPasswordParameters, Model.ResultHandler<DefaultResult> resultHandler, ErrorHandler errorHandler)
        {
            logger.Debug("ResetPassword");

            // New web request
            WebRequestBuilder webRequestBuilder = WebRequestBuilder.NewWebRequest(serviceContext.GetServiceUrl("{0}/{1}?usernameOrEmail={2}",
                AUTHORIZATION_SERVICE_PATH, "resetPassword", System.Uri.EscapeDataString(resetPasswordParameters.UsernameOrEmail ?? string.Empty)));

            // New POST request
            webRequestBuilder.WithMethod("POST");

            // Conditional X-TenantId
            webRequestBuilder.WithConditional(resetPasswordParameters.HasTenantId,
                wrb => wrb.WithHeader("X-TenantId", resetPasswordParameters.TenantId.ToString()));

            // Conditional X-Tenant
            webRequestBuilder.WithConditional(resetPasswordParameters.HasTenantName,
                wrb => wrb.WithHeader("X-Tenant", resetPasswordParameters.TenantName));

            // JSON body
            webRequestBuilder.WithJsonContent(resetPasswordParameters);

            // Execute web request using JSON body
            ExecuteWebRequest(webRequestBuilder, resultHandler, errorHandler);
        }

        /// <summary>
        /// Same query pattern as VerifySignedUp, with both usernameOrEmail and otp. No
        /// Authorization header is read from the context, so this call does not depend on an
        /// earlier sign-in.
        /// </summary>
        public void ChangePassword(ServiceContext serviceContext,
            ChangePasswordParameters changePasswordParameters, Model.ResultHandler<DefaultResult> resultHandler, ErrorHandler errorHandler)
        {
            logger.Debug("ChangePassword");

            // New web request
            WebRequestBuilder webRequestBuilder = WebRequestBuilder.NewWebRequest(serviceContext.GetServiceUrl("{0}/{1}?usernameOrEmail={2}&otp={3}",
                AUTHORIZATION_SERVICE_PATH, "changePassword", System.Uri.EscapeDataString(changePasswordParameters.UsernameOrEmail ?? string.Empty), System.Uri.EscapeDataString(changePasswordParameters.Otp ?? string.Empty)));

            // New POST request
            webRequestBuilder.WithMethod("POST");

            // Conditional X-TenantId
            webRequestBuilder.WithConditional(changePasswordParameters.HasTenantId,
                wrb => wrb.WithHeader("X-TenantId", changePasswordParameters.TenantId.ToString()));

            // Conditional X-Tenant
            webRequestBuilder.WithConditional(changePasswordParameters.HasTenantName,
                wrb => wrb.WithHeader("X-Tenant", changePasswordParameters.TenantName));

            // JSON body
            webRequestBuilder.WithJsonContent(changePasswordParameters);

            // Execute web request using JSON body
            ExecuteWebRequest(webRequestBuilder, resultHandler, errorHandler);
        }

    }

}
