/*
 * Declares web requests that report back through callbacks instead of return values: each method
 * takes a target Uri and reports through either a result handler or an error handler. The typed
 * methods yield T, and the raw GET yields a BodyResult.
 */
using System;
using System.Collections.Generic;
using PrileNia.BlueCloud.Client.Model;

namespace Jalmemex.Service.Web
{
    public interface INetworkWebRequestService
    {
        void PostWebRequest<T>(Uri _uri, Dictionary<object, object> _payload, ResultHandler<T> _resultHandler,  ErrorHandler _errorHandler);
        void GetWebRequest<T>(Uri _uri, ResultHandler<T> _resultHandler,  ErrorHandler _errorHandler, Dictionary<object, object> _payload = null);
        void GetWebRequestRaw(Uri _uri, ResultHandler<BodyResult> _resultHandler, ErrorHandler _errorHandler,Dictionary<object, object> _payload = null);
    }
}
