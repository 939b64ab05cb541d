using PrileNia.BlueCloud.Client.Model;
using PrileNia.BlueCloud.Client.Model.Profile;
using PrileNia.BlueCloud.Client.Web;
using PrileNia.VRHub.Client.Utilities.Logging;
using System;

namespace PrileNia.BlueCloud.Client.Service.Profile.V1
{
    /// <summary>
    /// Reads and writes a user's profile, addressed by username in the path. Each call builds one
    /// request and hands it to ExecuteWebRequest.
    /// </summary>
    public class ProfileService : AbstractService, IProfileService
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger();

        private const string PROFILE_SERVICE_PATH = "/v1/profile";

        /// <summary> Get the profile of a user </summary>
        /// <param name="serviceContext"> context info for the service layer usage </param>
        /// <param name="getProfileParameters">  Parameters </param>
        /// <param name="resultHandler"> handle successful request </param>
        /// <param name="errorHandler"> handle error response </param>
        public void GetProfile(ServiceContext serviceContext, GetProfileParameters getProfileParameters, ResultHandler<GetProfileResult> resultHandler, ErrorHandler errorHandler)
        {
            logger.Debug("GetProfile");

            WebRequestBuilder webRequestBuilder = WebRequestBuilder
                                                        .NewWebRequest(serviceContext.GetServiceUrl("{0}/{1}",
                                                        PROFILE_SERVICE_PATH, Uri.EscapeDataString(getProfileParameters.Username)));

            webRequestBuilder.WithMethod("GET");
            webRequestBuilder.WithHeader("Authorization", serviceContext.GetAttribute<string>("authorization"));

            ExecuteWebRequest(webRequestBuilder, resultHandler, errorHandler);
        }

        /// <summary> Set the profile of a user </summary>
        /// <param name="serviceContext"> context info for the service layer usage </param>
        /// <param name="setProfileParameters">  Parameters </param>
        /// <param name="resultHandler"> handle successful request </param>
        /// <param name="errorHandler"> handle error response </param>
        public void SetProfile(ServiceContext serviceContext, SetProfileParameters setProfileParameters, ResultHandler<DefaultResult> resultHandler, ErrorHandler errorHandler)
        {
            logger.Debug("SetProfile");

            // The username goes into the path; the four profile fields form the JSON body.
            WebRequestBuilder webRequestBuilder = WebRequestBuilder
                                                        .NewWebRequest(serviceContext.GetServiceUrl("{0}/{1}",
                                                        PROFILE_SERVICE_PATH, Uri.EscapeDataString(setProfileParameters.Username)));

            webRequestBuilder.WithMethod("PUT");
            webRequestBuilder.WithHeader("Authorization", serviceContext.GetAttribute<string>("authorization"));
            webRequestBuilder.WithJsonContent(setProfileParameters);

            ExecuteWebRequest(webRequestBuilder, resultHandler, errorHandler);
        }
    }
}
