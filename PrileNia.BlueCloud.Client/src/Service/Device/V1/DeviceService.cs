/*
 * Sends authorized HTTP requests to the device endpoint for adding, reading, removing and
 * searching devices. Each method follows the same steps: log the call, format a URL from
 * DEVICE_SERVICE_PATH through serviceContext.GetServiceUrl, set the HTTP verb, copy the context's
 * "authorization" attribute into the Authorization header, and pass the builder with both handlers
 * to the inherited ExecuteWebRequest. The only state shared between calls is the static logger;
 * the token is read from the context on every call.
 */
using System;
using PrileNia.BlueCloud.Client.Model;
using PrileNia.BlueCloud.Client.Web;
using PrileNia.BlueCloud.Client.Model.Device;
using PrileNia.VRHub.Client.Utilities.Logging;

namespace PrileNia.BlueCloud.Client.Service.Device.V1
{
	public class DeviceService : AbstractService, IDeviceService
	{
		private static readonly ILogger logger = LoggerFactory.GetLogger();

		private const string DEVICE_SERVICE_PATH = "/v1/device";

		public void AddDevice(ServiceContext serviceContext, AddDeviceParameters addDeviceParameters, ResultHandler<DefaultResult> resultHandler, ErrorHandler errorHandler)
		{
			logger.Debug("AddDevice");

			var webRequestBuilder = WebRequestBuilder.NewWebRequest(serviceContext.GetServiceUrl("{0}", DEVICE_SERVICE_PATH));
			webRequestBuilder.WithMethod("POST");
			// The token is read from the context at call time, so a token replaced in the context
			// is used by the next request without recreating the service.
			webRequestBuilder.WithHeader("Authorization", serviceContext.GetAttribute<String>("authorization"));
			// The parameters object is serialized as the JSON body; the URL carries only the base
			// path.
			webRequestBuilder.WithJsonContent(addDeviceParameters);

			ExecuteWebRequest(webRequestBuilder, resultHandler, errorHandler);
		}

		public void GetDevice(ServiceContext serviceContext, GetDeviceParameters getDeviceParameters, ResultHandler<GetDeviceResult> resultHandler, ErrorHandler errorHandler)
		{
			logger.Debug("GetDevice");

			// When HasUserId is false the two-placeholder format is chosen, so the escaped UserId
			// is passed but not used. The ?? string.Empty keeps Uri.EscapeDataString from
			// receiving null, which it rejects. Example: DeviceId "a b" with UserId "u1" gives
			// /v1/device/a%20b?userId=u1.
			var webRequestBuilder = WebRequestBuilder.NewWebRequest(serviceContext.GetServiceUrl(getDeviceParameters.HasUserId ? "{0}/{1}?userId={2}" : "{0}/{1}", DEVICE_SERVICE_PATH, Uri.EscapeDataString(getDeviceParameters.DeviceId), Uri.EscapeDataString(getDeviceParameters.UserId ?? string.Empty)));
			webRequestBuilder.WithMethod("GET");
			webRequestBuilder.WithHeader("Authorization", serviceContext.GetAttribute<String>("authorization"));

			ExecuteWebRequest(webRequestBuilder, resultHandler, errorHandler);
		}

		public void RemoveDevice(ServiceContext serviceContext, RemoveDeviceParameters removeDeviceParameters, ResultHandler<DefaultResult> resultHandler, ErrorHandler errorHandler)
		{
			logger.Debug("RemoveDevice");

			// Builds the same URL as GetDevice, with the same optional userId query, but the
			// request is sent as DELETE.
			var webRequestBuilder = WebRequestBuilder.NewWebRequest(serviceContext.GetServiceUrl(removeDeviceParameters.HasUserId ? "{0}/{1}?userId={2}" : "{0}/{1}", DEVICE_SERVICE_PATH, Uri.EscapeDataString(removeDeviceParameters.DeviceId), Uri.EscapeDataString(removeDeviceParameters.UserId ?? string.Empty)));
			webRequestBuilder.WithMethod("DELETE");
			webRequestBuilder.WithHeader("Authorization", serviceContext.GetAttribute<String>("authorization"));

			ExecuteWebRequest(webRequestBuilder, resultHandler, errorHandler);
		}
		
		public void SearchDevices(ServiceContext serviceContext, SearchDevicesParameters searchDevicesParameters, ResultHandler<SearchDevicesResult> resultHandler, ErrorHandler errorHandler)
		{
			logger.Debug("SearchDevices");

			// GetQuery's output is appended directly after "/search" with no separator, so any
			// leading "?" must come from GetQuery.
			var webRequestBuilder = WebRequestBuilder.NewWebRequest(serviceContext.GetServiceUrl("{0}/search{1}", DEVICE_SERVICE_PATH, searchDevicesParameters.GetQuery()));
			webRequestBuilder.WithMethod("GET");
			webRequestBuilder.WithHeader("Authorization", serviceContext.GetAttribute<String>("authorization"));

			ExecuteWebRequest(webRequestBuilder, resultHandler, errorHandler);
		}
	}
}
