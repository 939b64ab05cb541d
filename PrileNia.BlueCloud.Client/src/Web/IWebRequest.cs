using System;

namespace PrileNia.BlueCloud.Client.Web
{
    /// <summary>
    /// Represents an HTTP web request that transmits data over in HTTP using a request/response model.
    /// </summary>
    public interface IWebRequest
    {
        /// <summary>Request URI of the Internet resource associated with the request
        /// are persistent and are not modified by subsequent assignments.
        /// </summary>
        /// <returns>A Uri instance containing the URI of the Internet resource associated with the request.</returns>
        Uri RequestUri { get; }

        /// <summary>Returns a response from an Internet resource.
        /// 
        /// </summary>
        /// <returns>IWebResponse An IWebResponse instance that contains the response from the Internet resource.</returns>
        IWebResponse GetResponse();

        /// <summary>Request an asynchronous call to get the response.
        /// Objects are not guaranteed to be thread safe. Calling the BegingGetResponse and 
        /// EndGetResponse methods simultaneously can cause an InvalidOperationException to be thrown. Since null
        /// may be passed via this request, callers should be cautioned that asynchronous requests for streams and responses may
        /// result in the web exception if they set a callback without using the values contained in the IAsyncResult.AsyncState property.</summary>
        /// <returns>The state that is passed in as a parameter.</returns>
        /// <param name="callback">Call back to be invoked when stream is open.
        /// 
        /// </param><param name="state">State of the asynchronous call.
        /// 
        /// </param>
        IAsyncResult BeginGetResponse(AsyncCallback callback, object state);

        /// <summary>Returns a response from the server that is represented
        /// by a System.Net.IWebResponse.
        /// objects are not guaranteed to be thread safe. Calling the BegingGetResponse and 
        /// EndGetResponse methods simultaneously can cause an InvalidOperationException to be thrown.</summary>
        /// <returns>An IWebResponse instance containing the response from the server.</returns>
        /// <param name="asyncResult">A reference to the pending request for a response.
        /// 
        /// </param>
        IWebResponse EndGetResponse(IAsyncResult asyncResult);

        /// <summary>Cancels an asynchronous request.
        /// 
        /// </summary>
        void Cancel();
    }
}
