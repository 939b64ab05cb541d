/*
 * Builds an HTTP request for a URI with POST or GET and hands it to the inherited
 * ExecuteWebRequest or ExecuteWebRequestRaw, which deliver either a result or an error through the
 * given handlers. Only the POST path attaches the payload, as JSON.
 */
using System;
using System.Collections.Generic;
using PrileNia.BlueCloud.Client;
using PrileNia.BlueCloud.Client.Model;
using PrileNia.BlueCloud.Client.Service;
using PrileNia.BlueCloud.Client.Web;
using PrileNia.VRHub.Client.Utilities;
using PrileNia.VRHub.Client.Utilities.Logging;
using UnityEngine;
using ILogger = PrileNia.VRHub.Client.Utilities.Logging.ILogger;


namespace Jalmemex.Service.Web.V1
{
    public class NetworkWebRequestService : AbstractService, INetworkWebRequestService
    {
        /// <summary>
        /// Shared by every instance of the service.
        /// </summary>
        private static readonly ILogger logger = LoggerFactory.GetLogger();

        public void PostWebRequest<T>(Uri _uri, Dictionary<object, object> _payload, ResultHandler<T> _resultHandler, ErrorHandler _errorHandler)
        {
            WebRequestBuilder webRequestBuilder = WebRequestBuilder.NewWebRequest(_uri);
            webRequestBuilder.WithMethod("POST");

            // A null payload sends the POST without a body; otherwise the dictionary becomes the
            // JSON content, which is how the name field reaches the server.
            if (_payload != null)
            {
                webRequestBuilder.WithJsonContent(_payload);
            }

            ExecuteWebRequest(webRequestBuilder, _resultHandler, _errorHandler);
        }

        public void GetWebRequest<T>(Uri _uri, ResultHandler<T> _resultHandler, ErrorHandler _errorHandler, Dictionary<object, object> _payload = null)
        {
            WebRequestBuilder webRequestBuilder = WebRequestBuilder.NewWebRequest(_uri);
            webRequestBuilder.WithMethod("GET");

            ExecuteWebRequest(webRequestBuilder, _resultHandler, _errorHandler);
        }

        /// <summary>
        /// Uses the raw execution path, so the handler receives the body as a BodyResult rather
        /// than a typed result.
        /// </summary>
        public void GetWebRequestRaw(Uri _uri, ResultHandler<BodyResult> _resultHandler, ErrorHandler _errorHandler, Dictionary<object, object> _payload = null)
        {
            // Logs the full absolute URI before every raw request.
            Debug.Log(_uri.AbsoluteUri);

            WebRequestBuilder webRequestBuilder = WebRequestBuilder.NewWebRequest(_uri);

            webRequestBuilder.WithMethod("GET");

            ExecuteWebRequestRaw(webRequestBuilder, _resultHandler, _errorHandler);
        }
    }
}
