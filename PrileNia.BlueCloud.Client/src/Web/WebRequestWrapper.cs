/*
 * Wraps a built WebRequest together with the content string it was given, so that AbstractService
 * can start, end and abort it through IWebRequest. Replies come back as WebResponseWrapper, and
 * HTTP error replies become ordinary responses instead of exceptions, so callers decide success by
 * the status code alone. ToString gives the text that is logged before sending.
 */
using System;
using System.Net;
using System.Text;
using PrileNia.VRHub.Client.Utilities;

namespace PrileNia.BlueCloud.Client.Web
{
    internal class WebRequestWrapper : IWebRequest
    {
        private WebRequest webRequest;
        private string content;

        internal WebRequestWrapper(WebRequest webRequest, string content)
        {
            this.webRequest = webRequest;
            this.content = content;
        }

        public Uri RequestUri 
        {
            get { return this.webRequest.RequestUri; }
        }

        public IWebResponse GetResponse()
        {
            return new WebResponseWrapper(webRequest.GetResponse());
        }

        public IAsyncResult BeginGetResponse(AsyncCallback callback, object state)
        {
            return webRequest.BeginGetResponse(callback, state);
        }

        /// <summary>
        /// For an error status such as 404, the framework throws a WebException that still carries
        /// the reply; that reply is wrapped and returned, so AbstractService sees StatusCode 404
        /// and sends it to the error handler.
        /// </summary>
        public IWebResponse EndGetResponse(IAsyncResult asyncResult)
        {
            try
            {
                return new WebResponseWrapper(webRequest.EndGetResponse(asyncResult));
            }
            // ex.Response is null when no reply was received, for example on abort or a
            // connection failure. The exception is then passed on.
            catch(WebException ex) when (ex.Response != null)
            {
                return new WebResponseWrapper(ex.Response);
            }
        }

        /// <summary>
        /// Abort makes a pending EndGetResponse throw a WebException without a response.
        /// </summary>
        public void Cancel()
        {
            webRequest.Abort();
        }

        /// <summary>
        /// Returns a String that represents the web request.
        /// </summary>
        /// <returns>A String that represents the web request.</returns>
        public override string ToString()
        {
			var sb = new StringBuilder();
			sb.Append(GetType().FullName);
			sb.Append("[");
			StringUtil.Append<string>(sb, "requestUri", webRequest.RequestUri.ToString()).Append(",");

			var headerSb = new StringBuilder();
			headerSb.Append("[");
			// Commas are put only between entries, so three headers give two commas.
			for(int c = 0; c < webRequest.Headers.Count; c++)
			{
                string key = webRequest.Headers.Keys.Get(c);
                string value = webRequest.Headers[key];
                // The name check ignores case, because HTTP header names are case-insensitive; the
                // masked value keeps the credential out of debug logs.
                if(string.Equals(key, "Authorization", StringComparison.OrdinalIgnoreCase))
                    value = "***";
				StringUtil.Append<string>(headerSb, key, value);
				if(c != (webRequest.Headers.Count - 1))
					headerSb.Append(",");
			}
			headerSb.Append("]");

            StringUtil.Append<string>(sb, "headers", headerSb.ToString()).Append(",");
			StringUtil.Append<string>(sb, "method", webRequest.Method).Append(",");
            StringUtil.Append<string>(sb, "contentType", webRequest.ContentType).Append(",");
			// The builder's copy of the content is used, because the request stream has already
			// been written and can't be read back.
			StringUtil.Append<string>(sb, "content", this.content);
			sb.Append("]");
			return sb.ToString();
        }
    }
}
