using System;
using System.Net;
using System.Threading;
using PrileNia.BlueCloud.Client.Model;
using PrileNia.BlueCloud.Client.Web;
using PrileNia.VRHub.Client.Utilities.Logging;

namespace PrileNia.BlueCloud.Client.Service
{
    /// <summary>
    /// Base class to implement services based on web requests
    /// </summary>
    public abstract class AbstractService
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger();
        /// <summary>Constructs a new service abstract</summary>
        protected AbstractService ()
        {
        }

        /// <summary>Execute a web request</summary>
        /// <typeparam name="T">Object to receive from service</typeparam>
        /// <param name="webAsyncTask">Asynchronous task based on web requests</param>
        /// <param name="builder">Build a web request</param>
        /// <param name="resultHandler">Callback for completed requests</param>
        /// <param name="errorHandler">Callback for failed requests</param>
        protected void ExecuteWebRequest<T> (WebAsyncTask webAsyncTask, WebRequestBuilder builder, 
                ResultHandler<T> resultHandler, ErrorHandler errorHandler)
        {
            // A task canceled before sending never calls either handler, so callers must not wait
            // for a callback.
            if(webAsyncTask.IsCanceled)
            {
                logger.Debug("Web request not send due web async task canceled");
                return;
            }

            var webRequest = builder.Build();
            // The request is stored before it is queued, so a Cancel from here on aborts it and
            // does not miss it.
            webAsyncTask.WebRequest = webRequest;

            // The send runs on a pool thread, so this call returns at once. The handlers are
            // called later on another thread.
            ThreadPool.QueueUserWorkItem (new WaitCallback ((state) =>
                { 
                if (logger.IsDebugEnabled())
                    logger.Debug(">>> Send web request: " + webRequest.ToString());

                // A request aborted by a cancel calls neither handler, as one canceled before
                // sending.
                try
                {
                webRequest.BeginGetResponse (new AsyncCallback ((asyncResult) =>
                {
                    if (!webAsyncTask.IsCanceled)
                        HandleWebResponse(webRequest, asyncResult, resultHandler, errorHandler);
                }), null);
                }
                catch (WebException) when (webAsyncTask.IsCanceled)
                {
                }
            }));
        }

        /// <summary>Execute a web request</summary>
        /// <typeparam name="T">Object to receive from service</typeparam>
        /// <param name="builder">Build a web request</param>
        /// <param name="resultHandler">Callback for completed requests</param>
        /// <param name="errorHandler">Callback for failed requests</param>
        protected void ExecuteWebRequest<T> (WebRequestBuilder builder, 
                ResultHandler<T> resultHandler, ErrorHandler errorHandler)
        {
            var webRequest = builder.Build();
   
            ThreadPool.QueueUserWorkItem (new WaitCallback ((state) => 
                { 
                if (logger.IsDebugEnabled())
                    logger.Debug(">>> Send web request: " + webRequest.ToString()); 

                webRequest.BeginGetResponse (new AsyncCallback ((asyncResult) => 
                {
                    HandleWebResponse(webRequest, asyncResult, resultHandler, errorHandler);
                }), null);
            }));
        }

        /// <summary>Handle completed or failed web requests</summary>
        /// <typeparam name="T">Object to receive fron service</typeparam>
        /// <param name="webRequest">Interface to send/receive web requests</param>
        /// <param name="asyncResult">Represent the status of an asynchronous operation</param>
        /// <param name="resultHandler">Callback for competed requests</param>
        /// <param name="errorHandler">Callback for failed requests</param>
        protected void HandleWebResponse<T> (IWebRequest webRequest, IAsyncResult asyncResult, 
                ResultHandler<T> resultHandler, ErrorHandler errorHandler)
        {
            // The response is wrapped even for HTTP errors; a request without a response goes to
            // the error handler.
            var webResponse = EndGetResponse(webRequest, asyncResult, errorHandler);
            if (webResponse == null)
                return;

            // Logging reads the body into the cache before GetJsonBody reads it, so it does not
            // consume the stream twice.
            if (logger.IsDebugEnabled())
                logger.Debug("<<< Receive web response: " + webResponse.ToString());

            // Only 200 and 201 count as success. Any other status, such as 204, is parsed as an
            // ErrorResult.
            if(webResponse.IsOK || webResponse.IsCreated)
                resultHandler(this, webResponse.GetJsonBody<T>());
            else
                errorHandler(this, webResponse.GetJsonBody<ErrorResult>());
        }

        /// <summary>Execute a web request raw</summary>
        /// <param name="webAsyncTask">Asynchronous task based on web requests</param>
        /// <param name="builder">Build a web request</param>
        /// <param name="resultHandler">Callback for completed requests</param>
        /// <param name="errorHandler">Callback for failed requests</param>
        protected void ExecuteWebRequestRaw (WebAsyncTask webAsyncTask, WebRequestBuilder builder, 
                ResultHandler<BodyResult> resultHandler, ErrorHandler errorHandler)
        {
            if(webAsyncTask.IsCanceled)
            {
                logger.Debug("Web request not send due web async task canceled");
                return;
            }

            var webRequest = builder.Build();
            webAsyncTask.WebRequest = webRequest;

            ThreadPool.QueueUserWorkItem (new WaitCallback ((state) =>
                { 
                if (logger.IsDebugEnabled())
                    logger.Debug(">>> Send web request: " + webRequest.ToString());

                webRequest.BeginGetResponse (new AsyncCallback ((asyncResult) =>
                {
                    HandleWebResponseRaw(webRequest, asyncResult, resultHandler, errorHandler);
                }), null);
            }));
        }

        /// <summary>Execute a web request raw</summary>
        /// <param name="builder">Build a web request</param>
        /// <param name="resultHandler">Callback for completed requests</param>
        /// <param name="errorHandler">Callback for failed requests</param>
        protected void ExecuteWebRequestRaw (WebRequestBuilder builder, 
                ResultHandler<BodyResult> resultHandler, ErrorHandler errorHandler)
        {
            var webRequest = builder.Build();
   
            ThreadPool.QueueUserWorkItem (new WaitCallback ((state) => 
                { 
                if (logger.IsDebugEnabled())
                    logger.Debug(">>> Send web request: " + webRequest.ToString());
                    
                webRequest.BeginGetResponse (new AsyncCallback ((asyncResult) => 
                {
                    HandleWebResponseRaw(webRequest, asyncResult, resultHandler, errorHandler);
                }), null);
            }));
        }

        /// <summary>End a web request; one that got no response, such as a refused connection or
        /// a time-out, is reported to the error handler and gives null</summary>
        /// <param name="webRequest">Interface to send/receive web requests</param>
        /// <param name="asyncResult">Represent the status of an asynchronous operation</param>
        /// <param name="errorHandler">Callback for failed requests</param>
        protected IWebResponse EndGetResponse (IWebRequest webRequest, IAsyncResult asyncResult, ErrorHandler errorHandler)
        {
            try
            {
                return webRequest.EndGetResponse(asyncResult);
            }
            catch (WebException exception)
            {
                errorHandler(this, ErrorResult.NewErrorResult().WithError("ERROR_REQUEST").WithMessage(exception.Message)
                    .WithPath(webRequest.RequestUri.AbsolutePath).Build());
                return null;
            }
        }

        /// <summary>Handle completed or failed web requests raw</summary>
        /// <param name="webRequest">Interface to send/receive web requests</param>
        /// <param name="asyncResult">Represent the status of an asynchronous operation</param>
        /// <param name="resultHandler">Callback for competed requests</param>
        /// <param name="errorHandler">Callback for failed requests</param>
        protected void HandleWebResponseRaw (IWebRequest webRequest, IAsyncResult asyncResult, 
                ResultHandler<BodyResult> resultHandler, ErrorHandler errorHandler)
        {
            var webResponse = EndGetResponse(webRequest, asyncResult, errorHandler);
            if (webResponse == null)
                return;

            // With debug on, ToString reads the text body and closes its stream, so GetBodyAsBytes
            // below can't read it again.
            if (logger.IsDebugEnabled())
                logger.Debug("<<< Receive web response: " + webResponse.ToString());

            if(webResponse.IsOK || webResponse.IsCreated)
            {
                resultHandler(this, new BodyResult(webResponse.GetBodyAsBytes(), true));
            }
            else
            {
                // Create basic ErrorResult in a fail save manner
                var builder = ErrorResult.NewErrorResult();
                builder.WithStatus(webResponse.StatusCode);
                builder.WithError("ERROR_REQUEST");
                builder.WithMessage(webResponse.GetBody());
                // The path is taken from the request URI of the failed call.
                builder.WithPath(webRequest.RequestUri.AbsolutePath);

                // The handler receives the error built above, which needs no JSON body.
                errorHandler(this, builder.Build());
            }
        }
    }
}
