/*
 * Adapts an HTTP response to IWebResponse: status checks, the body as text, as raw bytes or as
 * JSON read with Newtonsoft.Json. The text is read once through bandwidth throttling and kept in
 * body, so ToString, GetBody and GetJsonBody share one read. GetBodyAsBytes reads the stream
 * itself without caching, so it gets the data only if no text read came first.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using PrileNia.VRHub.Client.NetworkConfiguration;
using PrileNia.VRHub.Client.Utilities;
using Newtonsoft.Json;

namespace PrileNia.BlueCloud.Client.Web
{
    internal class WebResponseWrapper : IWebResponse
    {
        private HttpWebResponse httpWebResponse;
        private string body;

        internal WebResponseWrapper(WebResponse webResponse)
        {
            this.httpWebResponse = webResponse as HttpWebResponse;
        }

        public int StatusCode
        {
            // The enum cast gives the numeric code, for example HttpStatusCode.Created becomes
            // 201.
            get { return (int) httpWebResponse.StatusCode; }
        }

        public bool IsOK
        {
            get { return this.httpWebResponse.StatusCode.Equals(HttpStatusCode.OK); }
        }

        public bool IsCreated
        {
            get { return this.httpWebResponse.StatusCode.Equals(HttpStatusCode.Created); }
        }

        public string GetBody()
        {
            // Only null starts a read, so an empty body that was read once stays cached and later
            // calls don't touch the closed stream.
            if(body == null)
            {
                // Closing the stream once read releases the connection.
                using (var responseStream = this.httpWebResponse.GetResponseStream())
                {
                    NetworkConfigurationManager.BandwidthControl.OnThrottling(responseStream, (innerStream) =>
                    {
                        body = new StreamReader(innerStream).ReadToEnd();
                    });
                }
            }

            return body;
        }

        public byte[] GetBodyAsBytes ()
        {
            var ms = new MemoryStream();

            using (var responseStream = this.httpWebResponse.GetResponseStream())
            {
                NetworkConfigurationManager.BandwidthControl.OnThrottling(responseStream, (innerStream) =>
                {
                    // All remaining bytes are copied into memory; ToArray returns an array exactly
                    // as long as the data.
                    innerStream.CopyTo(ms);
                });
            }

            return ms.ToArray();
        }

        public T GetJsonBody<T>()
        {
            // The type comes from the caller, for example T or ErrorResult, depending on the
            // status.
            return JsonConvert.DeserializeObject<T>(GetBody());
        }

        /// <summary>
        /// Returns a String that represents the web response.
        /// </summary>
        /// <returns>A String that represents the web response.</returns>
        public override string ToString()
        {
			var sb = new StringBuilder();
			sb.Append(GetType().FullName);
			sb.Append("[");
			StringUtil.Append<int>(sb, "statusCode", StatusCode).Append(",");
			StringUtil.Append<string>(sb, "body", GetBody());
			sb.Append("]");
			return sb.ToString();
        }
    }
}
