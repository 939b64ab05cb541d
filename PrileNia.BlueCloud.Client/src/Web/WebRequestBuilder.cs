using System;
using System.IO;
using System.Net;
using System.Text;
using PrileNia.VRHub.Client.NetworkConfiguration;
using Newtonsoft.Json;

namespace PrileNia.BlueCloud.Client.Web
{
    /// <summary>Build a web request</summary>
    public class WebRequestBuilder
    {
        /// <summary>Create a web request delegate</summary>
        public delegate WebRequestBuilder WebRequestBuilderDelegate(WebRequestBuilder wrb);
        private WebRequest webRequest;
        private string content;

        /// <summary>
        /// WebRequest.Create picks the request type from the URI scheme, so the HTTP-only wrapper
        /// code relies on http or https addresses.
        /// </summary>
        private WebRequestBuilder (Uri requestUri)
        {
            this.webRequest = WebRequest.Create (requestUri);
        }

        /// <summary>Set a request method</summary>
        /// <param name="method">Request method</param>
        /// <returns>WebRequestBuilder - The request builder to chain builder calls</returns>
        public WebRequestBuilder WithMethod (string method)
        {
            webRequest.Method = method;
            return this;
        }

        /// <summary>Set a content type</summary>
        /// <param name="contentType">content type</param>
        /// <returns>WebRequestBuilder - The request builder to chain builder calls</returns>
        public WebRequestBuilder WithContentType (string contentType)
        {
            webRequest.ContentType = contentType;
            return this;
        }

        /// <summary>Set a header</summary>
        /// <param name="headerName">header name</param>
        /// <param name="value">header value</param>
        /// <returns>WebRequestBuilder - The request builder to chain builder calls</returns>
        public WebRequestBuilder WithHeader (string headerName, string value)
        {
            webRequest.Headers[headerName] = value;
            return this;
        }

        /// <summary>Set a request conditional</summary>
        /// <param name="conditional">Condition of this request</param>
        /// <param name="wrbDelegate">WebRequestBuilderDelegate</param>
        /// <returns>WebRequestBuilder - The request builder to chain builder calls</returns>
        public WebRequestBuilder WithConditional (bool conditional, WebRequestBuilderDelegate wrbDelegate)
        {
            // When the condition is false the delegate is never called, so it may assume the
            // condition held.
            if(conditional)
                return wrbDelegate(this);

            return this;
        }

        /// <summary>Set a request content to send</summary>
        /// <param name="content">Content to send</param>
        /// <returns>WebRequestBuilder - The request builder to chain builder calls</returns>
        public WebRequestBuilder WithContent (string content)
        {
            // Kept only so that ToString can show the body that was sent. It stays null when no
            // content is set.
            this.content = content;

            // Content is encoded as UTF-8, the same encoding the responses are read with, so
            // characters outside ASCII reach the server unchanged.
            var data = Encoding.UTF8.GetBytes(content);

            // Opening the request stream ends header setup, so WithContent must come after
            // WithMethod, WithContentType and WithHeader in the chain.
            using (var stream = webRequest.GetRequestStream()) 
            {
                // The whole body is written through the bandwidth control's throttled stream, so
                // this call can block for as long as the throttle allows.
                NetworkConfigurationManager.BandwidthControl.OnThrottling(stream, (innerStream) =>
                {
                    innerStream.Write(data, 0, data.Length);
                });
            }

            return this;
        }

        /// <summary>Set a JSON request content to send</summary>
        /// <typeparam name="T">Object to convert</typeparam>
        /// <param name="value">The object that contains the content to send</param>
        /// <returns>WebRequestBuilder - The request builder to chain builder calls</returns>
        public WebRequestBuilder WithJsonContent<T> (T value)
        {
            // The content type is set first because the WithContent call opens the request stream,
            // after which headers can no longer be changed.
            this.WithContentType ("application/json");
            this.WithContent (JsonConvert.SerializeObject (value));
            return this;
        }

        /// <summary>Build a web request</summary>
        /// <returns>IWebRequest - Interface to send/receive web requests</returns>
        public IWebRequest Build ()
        {
            return new WebRequestWrapper (webRequest, content);
        }

        /// <summary>Create a new web request builder</summary>
        /// <param name="requestUri">URI to send a web request</param>
        /// <returns>WebRequestBuilder</returns>
        public static WebRequestBuilder NewWebRequest (Uri requestUri)
        {
            return new WebRequestBuilder (requestUri);
        }

    }
}
