using PrileNia.BlueCloud.Client.Model;
using PrileNia.BlueCloud.Client.Model.User;
using PrileNia.BlueCloud.Client.Web;
using PrileNia.VRHub.Client.Utilities.Logging;
using Newtonsoft.Json;
using System;
using System.Text;

namespace PrileNia.BlueCloud.Client.Service.User.V1
{
    /// <summary>
    /// Stateless façade over the user endpoints. Each call builds one request from the context's
    /// service URL and token and hands it to ExecuteWebRequest, which delivers the outcome to
    /// exactly the handlers passed in.
    /// </summary>
    public class UserService : AbstractService, IUserService
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger();

        /// <summary>
        /// Base route for every user endpoint. It is also reported as the path in the locally built
        /// not-logged-in error.
        /// </summary>
        private const string USER_SERVICE_PATH = "/v1/user";

        /// <summary> Change password </summary>
        /// <param name="serviceContext"> context info for the service layer usage </param>
        /// <param name="changePasswordParameters">  Parameters </param>
        /// <param name="resultHandler"> handle successful request </param>
        /// <param name="errorHandler"> handle error response </param>
        public void ChangePassword(ServiceContext serviceContext, ChangePasswordParameters changePasswordParameters, ResultHandler<DefaultResult> resultHandler, ErrorHandler errorHandler)
        {
            logger.Debug("ChangePassword");

            // The username is escaped as a single path segment, so characters like '/' or '?'
            // cannot change the route. A null CurrentUsername makes EscapeDataString throw before
            // any request is built.
            WebRequestBuilder webRequestBuilder = WebRequestBuilder
                                                        .NewWebRequest(serviceContext.GetServiceUrl("{0}/{1}/changePassword", 
                                                        USER_SERVICE_PATH, Uri.EscapeDataString(changePasswordParameters.CurrentUsername)));

            webRequestBuilder.WithMethod("POST");
            // This endpoint always sends the header. GetAttribute is relied on for a missing
            // token, and no local not-logged-in error is raised here.
            webRequestBuilder.WithHeader("Authorization", serviceContext.GetAttribute<string>("authorization"));
            webRequestBuilder.WithJsonContent(changePasswordParameters);

            // Passing both handlers on lets the shared executor decide which one runs for the
            // response status.
            ExecuteWebRequest(webRequestBuilder, resultHandler, errorHandler);
        }

        /// <summary> Check e-mail availability </summary>
        /// <param name="serviceContext"> context info for the service layer usage </param>
        /// <param name="checkEmailAvailabilityParameters">  Parameters </param>
        /// <param name="resultHandler"> handle successful request </param>
        /// <param name="errorHandler"> handle error response </param>
        public void CheckEmailAvailability(ServiceContext serviceContext, CheckEmailAvailabilityParameters checkEmailAvailabilityParameters, ResultHandler<CheckEmailAvailabilityResult> resultHandler, ErrorHandler errorHandler)
        {
            logger.Debug("CheckEmailAvailability");

            WebRequestBuilder webRequestBuilder = WebRequestBuilder
                                                        .NewWebRequest(serviceContext.GetServiceUrl("{0}/{1}?email={2}", 
                                                        USER_SERVICE_PATH, "checkEmailAvailability", 
                                                        Uri.EscapeDataString(checkEmailAvailabilityParameters.Email ?? string.Empty)));

            webRequestBuilder.WithMethod("GET");

            // This check may be made anonymously, so the Authorization header is attached only
            // when a token is stored in the context.
            if(serviceContext.ContainsAttribute("authorization"))
            {
                webRequestBuilder.WithHeader("Authorization", serviceContext.GetAttribute<string>("authorization"));
            }

            // The tenant headers are added only when the parameters say they are set, so a call
            // without tenant info sends neither header. Id and name are independent and both may
            // be sent.
            webRequestBuilder.WithConditional(checkEmailAvailabilityParameters.HasTenantId, 
                                              wrb => wrb.WithHeader("X-TenantId", checkEmailAvailabilityParameters.TenantId.ToString()));

            webRequestBuilder.WithConditional(checkEmailAvailabilityParameters.HasTenantName, 
                                              wrb => wrb.WithHeader("X-Tenant", checkEmailAvailabilityParameters.TenantName));

            ExecuteWebRequest(webRequestBuilder, resultHandler, errorHandler);
        }

        /// <summary> Check username availability </summary>
        /// <param name="serviceContext"> context info for the service layer usage </param>
        /// <param name="checkUsernameAvailabilityParameters">  Parameters </param>
        /// <param name="resultHandler"> handle successful request </param>
        /// <param name="errorHandler"> handle error response </param>
        public void CheckUsernameAvailability(ServiceContext serviceContext, CheckUsernameAvailabilityParameters checkUsernameAvailabilityParameters, ResultHandler<CheckUsernameAvailabilityResult> resultHandler, ErrorHandler errorHandler)
        {
            logger.Debug("CheckUsernameAvailability");

            WebRequestBuilder webRequestBuilder = WebRequestBuilder
                                                        .NewWebRequest(serviceContext.GetServiceUrl("{0}/{1}?username={2}", 
                                                        USER_SERVICE_PATH, "checkUsernameAvailability", 
                                                        Uri.EscapeDataString(checkUsernameAvailabilityParameters.Username)));

            webRequestBuilder.WithMethod("GET");

            if (serviceContext.ContainsAttribute("authorization"))
            {
                webRequestBuilder.WithHeader("Authorization", serviceContext.GetAttribute<string>("authorization"));
            }

            webRequestBuilder.WithConditional(checkUsernameAvailabilityParameters.HasTenantId, 
                                              wrb => wrb.WithHeader("X-TenantId", checkUsernameAvailabilityParameters.TenantId.ToString()));

            webRequestBuilder.WithConditional(checkUsernameAvailabilityParameters.HasTenantName, 
                                              wrb => wrb.WithHeader("X-Tenant", checkUsernameAvailabilityParameters.TenantName));

            ExecuteWebRequest(webRequestBuilder, resultHandler, errorHandler);
        }

        /// <summary> Create a user </summary>
        /// <param name="serviceContext"> context info for the service layer usage </param>
        /// <param name="createUserParameters">  Parameters </param>
        /// <param name="resultHandler"> handle successful request </param>
        /// <param name="errorHandler"> handle error response </param>
        public void CreateUser(ServiceContext serviceContext, CreateUserParameters createUserParameters, ResultHandler<DefaultResult> resultHandler, ErrorHandler errorHandler)
        {
            logger.Debug("CreateUser");

            // Creating posts to the collection path itself, "/v1/user", while registering posts to
            // "/v1/user/register".
            WebRequestBuilder webRequestBuilder = WebRequestBuilder
                                                    .NewWebRequest(serviceContext.GetServiceUrl("{0}", 
                                                    USER_SERVICE_PATH));

            webRequestBuilder.WithMethod("POST");
            webRequestBuilder.WithHeader("Authorization", serviceContext.GetAttribute<string>("authorization"));
            webRequestBuilder.WithJsonContent(createUserParameters);

            ExecuteWebRequest(webRequestBuilder, resultHandler, errorHandler);
        }

        /// <summary> Register a user </summary>
        /// <param name="serviceContext"> context info for the service layer usage </param>
        /// <param name="registerUserParameters">  Parameters </param>
        /// <param name="resultHandler"> handle successful request </param>
        /// <param name="errorHandler"> handle error response </param>
        public void RegisterUser(ServiceContext serviceContext, RegisterUserParameters registerUserParameters, ResultHandler<DefaultResult> resultHandler, ErrorHandler errorHandler)
        {
            logger.Debug("RegisterUser");

            WebRequestBuilder webRequestBuilder = WebRequestBuilder
                                                    .NewWebRequest(serviceContext.GetServiceUrl("{0}/register",
                                                    USER_SERVICE_PATH));

            webRequestBuilder.WithMethod("POST");

            // Registration can happen before sign-in, so the token is optional here, while
            // CreateUser always sends one.
            if (serviceContext.ContainsAttribute("authorization"))
            {
                webRequestBuilder.WithHeader("Authorization", serviceContext.GetAttribute<string>("authorization"));
            }

            // Tenant headers tell the service which tenant the new account belongs to when no
            // token identifies it.
            webRequestBuilder.WithConditional(registerUserParameters.HasTenantId, 
                                              wrb => wrb.WithHeader("X-TenantId", registerUserParameters.TenantId.ToString()));
            
            webRequestBuilder.WithConditional(registerUserParameters.HasTenantName, 
                                              wrb => wrb.WithHeader("X-Tenant", registerUserParameters.TenantName));
            
            // The parameter object is serialized as the body; its tenant fields are JsonIgnore and
            // travel only in the headers.
            webRequestBuilder.WithJsonContent(registerUserParameters);

            ExecuteWebRequest(webRequestBuilder, resultHandler, errorHandler);
        }

        /// <summary> Delete a user </summary>
        /// <param name="serviceContext"> context info for the service layer usage </param>
        /// <param name="deleteUserParameters">  Parameters </param>
        /// <param name="resultHandler"> handle successful request </param>
        /// <param name="errorHandler"> handle error response </param>
        public void DeleteUser(ServiceContext serviceContext, DeleteUserParameters deleteUserParameters, ResultHandler<DefaultResult> resultHandler, ErrorHandler errorHandler)
        {
            logger.Debug("DeleteUser");

            // The user is addressed by username in the path, and DELETE sends no body.
            WebRequestBuilder webRequestBuilder = WebRequestBuilder
                                                        .NewWebRequest(serviceContext.GetServiceUrl("{0}/{1}", 
                                                        USER_SERVICE_PATH, Uri.EscapeDataString(deleteUserParameters.Username)));

            webRequestBuilder.WithMethod("DELETE");
            webRequestBuilder.WithHeader("Authorization", serviceContext.GetAttribute<string>("authorization"));

            ExecuteWebRequest(webRequestBuilder, resultHandler, errorHandler);
        }

        /// <summary> Retrieve the current logged in user object </summary>
        /// <param name="serviceContext"> context info for the service layer usage </param>
        /// <param name="resultHandler"> handle successful request </param>
        /// <param name="errorHandler"> handle error response </param>
        public void GetCurrentUser(ServiceContext serviceContext, ResultHandler<GetCurrentUserResult> resultHandler, ErrorHandler errorHandler)
        {
            logger.Debug("GetCurrentUser");

            WebRequestBuilder webRequestBuilder = WebRequestBuilder
                                                        .NewWebRequest(serviceContext.GetServiceUrl("{0}/current",
                                                        USER_SERVICE_PATH));

            webRequestBuilder.WithMethod("GET");
            webRequestBuilder.WithHeader("Authorization", serviceContext.GetAttribute<string>("authorization"));

            ExecuteWebRequest(webRequestBuilder, resultHandler, errorHandler);
        }

        /// <summary> Get a user by their username </summary>
        /// <param name="serviceContext"> context info for the service layer usage </param>
        /// <param name="getUserParameters">  Parameters </param>
        /// <param name="resultHandler"> handle successful request </param>
        /// <param name="errorHandler"> handle error response </param>
        public void GetUser(ServiceContext serviceContext, GetUserParameters getUserParameters, ResultHandler<GetUserResult> resultHandler, ErrorHandler errorHandler)
        {
            logger.Debug("GetUser");
            
            WebRequestBuilder webRequestBuilder = WebRequestBuilder
                                                        .NewWebRequest(serviceContext.GetServiceUrl("{0}/{1}",
                                                        USER_SERVICE_PATH, Uri.EscapeDataString(getUserParameters.Username)));

            webRequestBuilder.WithMethod("GET");
            webRequestBuilder.WithHeader("Authorization", serviceContext.GetAttribute<string>("authorization"));

            ExecuteWebRequest(webRequestBuilder, resultHandler, errorHandler);
        }

        /// <summary> Search users </summary>
        /// <param name="serviceContext"> context info for the service layer usage </param>
        /// <param name="searchUsersParameters">  Parameters </param>
        /// <param name="resultHandler"> handle successful request </param>
        /// <param name="errorHandler"> handle error response </param>
        public void SearchUsers(ServiceContext serviceContext, SearchUsersParameters searchUsersParameters, ResultHandler<SearchUsersResult> resultHandler, ErrorHandler errorHandler)
        {
            logger.Debug("SearchUsers");
            
            WebRequestBuilder webRequestBuilder = WebRequestBuilder
                                                        .NewWebRequest(serviceContext.GetServiceUrl("{0}/search{1}", 
                                                        USER_SERVICE_PATH, searchUsersParameters.GetQuery()));

            webRequestBuilder.WithMethod("GET");
            webRequestBuilder.WithHeader("Authorization", serviceContext.GetAttribute<string>("authorization"));

            ExecuteWebRequest(webRequestBuilder, resultHandler, errorHandler);
        }

        /// <summary> Change a User </summary>
        /// <param name="serviceContext"> context info for the service layer usage </param>
        /// <param name="updateUserParameters">  Parameters </param>
        /// <param name="resultHandler"> handle successful request </param>
        /// <param name="errorHandler"> handle error response </param>
        public void UpdateUser(ServiceContext serviceContext, UpdateUserParameters updateUserParameters, ResultHandler<DefaultResult> resultHandler, ErrorHandler errorHandler)
        {
            logger.Debug("UpdateUser");

            // The path carries the current username, while the body may carry changed fields, so a
            // rename keeps addressing the existing account.
            WebRequestBuilder webRequestBuilder = WebRequestBuilder
                                                        .NewWebRequest(serviceContext.GetServiceUrl("{0}/{1}", 
                                                        USER_SERVICE_PATH, Uri.EscapeDataString(updateUserParameters.CurrentUsername)));

            // PUT with the full parameter object as JSON, so fields left unset are still
            // serialized as they are.
            webRequestBuilder.WithMethod("PUT");
            webRequestBuilder.WithHeader("Authorization", serviceContext.GetAttribute<string>("authorization"));
            webRequestBuilder.WithJsonContent(updateUserParameters);

            ExecuteWebRequest(webRequestBuilder, resultHandler, errorHandler);
        }

        /// <summary> Gets the currently logged in user </summary>
        /// <param name="serviceContext"> context info for the service layer usage </param>
        /// <param name="resultHandler"> handle successful request </param>
        /// <param name="errorHandler"> handle error response </param>
        public void GetLoggedInUser(ServiceContext serviceContext, ResultHandler<GetLoggedInUserResult> resultHandler, ErrorHandler errorHandler)
        {
            logger.Debug("GetLoggedInUser");

            if (serviceContext.ContainsAttribute("authorization"))
            {
                // Reads the second dot-separated segment of the stored token, the payload part of
                // a JWT-style header value. Throws IndexOutOfRangeException if the value has no
                // dot, and NullReferenceException if the attribute is present but null; neither is
                // routed to errorHandler.
                string sUserEncoded = serviceContext.GetAttribute<string>("authorization").Split('.')[1];
                // The payload uses the URL-safe Base64 alphabet, which Convert.FromBase64String
                // rejects, so '-' and '_' are mapped back to '+' and '/' first.
                sUserEncoded = sUserEncoded.Replace('-', '+').Replace('_', '/');
                // Token segments are sent without '=' padding, but FromBase64String needs a length
                // that is a multiple of 4. A remainder of 1 cannot come from valid Base64 and
                // still fails after padding.
                if (sUserEncoded.Length % 4 > 0)
                {
                    // Pads up to the next multiple of 4, for example a 22-character segment gets 2
                    // '=' characters and becomes 24.
                    sUserEncoded += new string('=', 4 - sUserEncoded.Length % 4);
                }

                // Decodes the payload locally with no network call and no signature check, so the
                // result reflects whatever claims the stored token carries, even if expired. The
                // result handler runs synchronously on the caller's thread.
                resultHandler(this, JsonConvert.DeserializeObject<GetLoggedInUserResult>(Encoding.UTF8.GetString(Convert.FromBase64String(sUserEncoded))));
            }
            else
            {
                // Without a stored authorization value this reports a locally built 400 error,
                // shaped like a service error response so callers can handle both the same way.
                errorHandler(this, ErrorResult
                    .NewErrorResult()
                    .WithStatus(400)
                    .WithError("ERROR_USER_NOT_LOGGED_IN")
                    .WithMessage("User not logged in")
                    .WithPath(USER_SERVICE_PATH)
                    .Build());
            }
        }
    }
}
