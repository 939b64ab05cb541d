/*
 * Works with named configurations under /v1config: reads, creates, updates and deletes them, and
 * reads an application configuration. Every call except GetApplicationConfig puts the context's
 * "authorization" attribute, stored by a sign-in, into the Authorization header.
 * GetApplicationConfig adds that header only if the attribute exists. Config text travels as
 * application/x-yaml. Create and update send Data as raw content rather than JSON. GetConfig does
 * not use the inherited ExecuteWebRequest: it runs its own response callback so it can hand back
 * the raw body instead of parsing JSON. The other four methods go through ExecuteWebRequest.
 */
using PrileNia.VRHub.Client.Utilities.Logging;
using System.Net;

using IWebRequest = PrileNia.BlueCloud.Client.Web.IWebRequest;
using IWebResponse = PrileNia.BlueCloud.Client.Web.IWebResponse;
using WebRequestBuilder = PrileNia.BlueCloud.Client.Web.WebRequestBuilder;

using DefaultResult = PrileNia.BlueCloud.Client.Model.DefaultResult;
using PrileNia.BlueCloud.Client.Model;
using ErrorResult = PrileNia.BlueCloud.Client.Model.ErrorResult;
using ErrorHandler = PrileNia.BlueCloud.Client.Model.ErrorHandler;

using GetApplicationConfigParameters = PrileNia.BlueCloud.Client.Model.Config.GetApplicationConfigParameters;
using GetApplicationConfigResult = PrileNia.BlueCloud.Client.Model.Config.GetApplicationConfigResult;
using GetConfigParameters = PrileNia.BlueCloud.Client.Model.Config.GetConfigParameters;
using GetConfigResult = PrileNia.BlueCloud.Client.Model.Config.GetConfigResult;
using CreateConfigParameters = PrileNia.BlueCloud.Client.Model.Config.CreateConfigParameters;
using UpdateConfigParameters = PrileNia.BlueCloud.Client.Model.Config.UpdateConfigParameters;
using DeleteConfigParameters = PrileNia.BlueCloud.Client.Model.Config.DeleteConfigParameters;

namespace PrileNia.BlueCloud.Client.Service.Config.V1
{
    public class ConfigService : AbstractService, IConfigService
    {

        /// <summary>
        /// Base path. The configuration name is added as a path segment after it.
        /// </summary>
        private const string CONFIG_SERVICE_PATH = "/v1/config";

        private static readonly ILogger logger = LoggerFactory.GetLogger();

        /// <summary>
        /// The Name is put into the path as given, without escaping, so Name "app" gives
        /// "/v1/config/app".
        /// </summary>
        public void GetConfig(ServiceContext serviceContext,
            GetConfigParameters getConfigParameters, ResultHandler<GetConfigResult> resultHandler, ErrorHandler errorHandler)
        {
            logger.Debug("GetConfig");

            WebRequestBuilder configRequestBuilder = WebRequestBuilder.NewWebRequest(serviceContext.GetServiceUrl("{0}/{1}",
                CONFIG_SERVICE_PATH, getConfigParameters.Name));
            configRequestBuilder.WithMethod("GET");
            // Reads the token stored by SignIn, so this request carries a token only if a sign-in
            // has already run on this context.
            configRequestBuilder.WithHeader("Authorization", serviceContext.GetAttribute<string>("authorization"));
            // Sets the YAML content type although a GET sends no content, the same header the
            // write methods use.
            configRequestBuilder.WithContentType("application/x-yaml");

            // Build the web request to be executed
            IWebRequest configRequest = configRequestBuilder.Build();

            // Execute web request
            logger.Debug(">>> Send web request: " + configRequest.ToString());

            // The response is handled in this callback, and no state object is passed. Either
            // handler is called only from here.
            configRequest.BeginGetResponse(delegate (System.IAsyncResult asyncResult)
            {
                // A request without a response goes to errorHandler.
                IWebResponse webResponse = EndGetResponse(configRequest, asyncResult, errorHandler);
                // If there is no response, the error has already been reported and the result
                // handler is never called.
                if (webResponse == null)
                    return;
                logger.Debug("<<< Receive web response: " + webResponse.ToString());

                // Both 200 and 201 count as success. Any other status is read as a JSON
                // ErrorResult for the error handler.
                if (webResponse.IsOK || webResponse.IsCreated)
                {
                    // Create result instance
                    GetConfigResult result = new GetConfigResult();
                    // The body is stored as it is, without JSON parsing, so the YAML text reaches
                    // the caller unchanged.
                    result.Data = webResponse.GetBody();

                    // Invoke result handler
                    resultHandler(this, result);
                }
                else
                {
                    // Invoke error handler
                    errorHandler(this, webResponse.GetJsonBody<ErrorResult>());
                }

            }, null);
        }

        /// <summary>
        /// POST to the named path with the YAML text as the body. The server's reply is handled by
        /// ExecuteWebRequest as a DefaultResult.
        /// </summary>
        public void CreateConfig(ServiceContext serviceContext,
            CreateConfigParameters createConfigParameters, ResultHandler<DefaultResult> resultHandler, ErrorHandler errorHandler)
        {
            logger.Debug("CreateConfig");

            WebRequestBuilder configRequestBuilder = WebRequestBuilder.NewWebRequest(serviceContext.GetServiceUrl("{0}/{1}",
                CONFIG_SERVICE_PATH, createConfigParameters.Name));
            configRequestBuilder.WithMethod("POST");
            configRequestBuilder.WithHeader("Authorization", serviceContext.GetAttribute<string>("authorization"));
            configRequestBuilder.WithContentType("application/x-yaml");
            // Data is sent as raw content, not serialized, so it must already be the YAML text.
            configRequestBuilder.WithContent(createConfigParameters.Data);

            // Execute web request
            ExecuteWebRequest(configRequestBuilder, resultHandler, errorHandler);

        }

        /// <summary>
        /// Same as CreateConfig except the method is PUT.
        /// </summary>
        public void UpdateConfig(ServiceContext serviceContext,
            UpdateConfigParameters updateConfigParameters, ResultHandler<DefaultResult> resultHandler, ErrorHandler errorHandler)
        {
            logger.Debug("UpdateConfig");

            WebRequestBuilder configRequestBuilder = WebRequestBuilder.NewWebRequest(serviceContext.GetServiceUrl("{0}/{1}",
                CONFIG_SERVICE_PATH, updateConfigParameters.Name));
            configRequestBuilder.WithMethod("PUT");
            configRequestBuilder.WithHeader("Authorization", serviceContext.GetAttribute<string>("authorization"));
            configRequestBuilder.WithContentType("application/x-yaml");
            configRequestBuilder.WithContent(updateConfigParameters.Data);

            // Execute web request
            ExecuteWebRequest(configRequestBuilder, resultHandler, errorHandler);

        }

        /// <summary>
        /// DELETE to the named path with no content. Only the name and the token are sent.
        /// </summary>
        public void DeleteConfig(ServiceContext serviceContext,
            DeleteConfigParameters deleteConfigParameters, ResultHandler<DefaultResult> resultHandler, ErrorHandler errorHandler)
        {
            logger.Debug("DeleteConfig");

            WebRequestBuilder configRequestBuilder = WebRequestBuilder.NewWebRequest(serviceContext.GetServiceUrl("{0}/{1}",
                CONFIG_SERVICE_PATH, deleteConfigParameters.Name));
            configRequestBuilder.WithMethod("DELETE");
            configRequestBuilder.WithHeader("Authorization", serviceContext.GetAttribute<string>("authorization"));
            configRequestBuilder.WithContentType("application/x-yaml");

            // Execute web request
            ExecuteWebRequest(configRequestBuilder, resultHandler, errorHandler);

        }

        public void GetApplicationConfig(ServiceContext serviceContext,
            GetApplicationConfigParameters getApplicationConfigParameters, ResultHandler<GetApplicationConfigResult> resultHandler, ErrorHandler errorHandler)
        {
            logger.Debug("GetApplicationConfig");

            // The "application" segment sits between the base path and the name: Name "app" gives
            // "/v1/config/application/app".
            WebRequestBuilder configRequestBuilder = WebRequestBuilder.NewWebRequest(serviceContext.GetServiceUrl("{0}/application/{1}",
                CONFIG_SERVICE_PATH, getApplicationConfigParameters.Name));
            configRequestBuilder.WithMethod("GET");
            configRequestBuilder.WithContentType("application/json");
            // Unlike the other methods, this one checks for the token first, so without a sign-in
            // the request is sent without an Authorization header.
            if (serviceContext.ContainsAttribute("authorization")) { configRequestBuilder.WithHeader("Authorization", serviceContext.GetAttribute<string>("authorization")); }

            // Execute web request
            ExecuteWebRequest(configRequestBuilder, resultHandler, errorHandler);
        }

    }
}
