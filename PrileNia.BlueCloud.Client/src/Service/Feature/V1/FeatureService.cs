using PrileNia.BlueCloud.Client.Model;
using PrileNia.BlueCloud.Client.Model.Feature;
using PrileNia.BlueCloud.Client.Web;
using PrileNia.VRHub.Client.Utilities.Logging;
using System;

namespace PrileNia.BlueCloud.Client.Service.Feature.V1
{
    /// <summary>
    /// Reads the features of a feature group through ExecuteWebRequest, which delivers the outcome
    /// to the handlers passed in.
    /// </summary>
    public class FeatureService : AbstractService, IFeatureService
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger();

        private const string FEATURE_SERVICE_PATH = "/v1/feature";

        /// <summary> Get the features of a feature group </summary>
        /// <param name="serviceContext"> context info for the service layer usage </param>
        /// <param name="getFeaturesParameters">  Parameters </param>
        /// <param name="resultHandler"> handle successful request </param>
        /// <param name="errorHandler"> handle error response </param>
        public void GetFeatures(ServiceContext serviceContext, GetFeaturesParameters getFeaturesParameters, ResultHandler<GetFeaturesResult> resultHandler, ErrorHandler errorHandler)
        {
            logger.Debug("GetFeatures");

            // The feature group name is escaped as a single path segment.
            WebRequestBuilder webRequestBuilder = WebRequestBuilder
                                                        .NewWebRequest(serviceContext.GetServiceUrl("{0}/{1}",
                                                        FEATURE_SERVICE_PATH, Uri.EscapeDataString(getFeaturesParameters.FeatureGroupName)));

            webRequestBuilder.WithMethod("GET");
            webRequestBuilder.WithHeader("Authorization", serviceContext.GetAttribute<string>("authorization"));

            ExecuteWebRequest(webRequestBuilder, resultHandler, errorHandler);
        }
    }
}
