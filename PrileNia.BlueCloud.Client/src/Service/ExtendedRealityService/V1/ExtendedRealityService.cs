/*
 * Talks to the extended-reality service endpoint and manages local VRHubClientInstance objects.
 * The REST methods build GET, POST or DELETE requests that carry the context's token and a fixed
 * X-TenantControl header. Some of them resolve against serviceContext.ConnectionUrl instead of the
 * default service URL. The instance methods build a connection configuration from
 * ClientInstanceParameters, then create, refresh, connect or disconnect an instance without any
 * HTTP call. For schemes containing "aes", GenerateAndExchangeSecret must run on the parameters
 * builder before Build(). It fills the builder with random keys, nonces and the returned secretId,
 * which CreateClientInstanceConfiguration later reads.
 */
using System;
using System.Security.Cryptography;
using System.Web;

using PrileNia.VRHub.Client;
using PrileNia.VRHub.Client.NetworkConfiguration;
using PrileNia.VRHub.Client.EventModel;
using PrileNia.VRHub.Client.Utilities.Logging;

using PrileNia.BlueCloud.Client.Model;
using PrileNia.BlueCloud.Client.Model.ExtendedReality;
using PrileNia.BlueCloud.Client.Web;

namespace PrileNia.BlueCloud.Client.Service.ExtendedRealityService.V1
{
	public class ExtendedRealityService : AbstractService, IExtendedRealityService
	{
		private static readonly ILogger logger = LoggerFactory.GetLogger();

		private const string EXTENDED_REALITY_SERVICE_PATH = "/v1/xr/service";

		public void DiscoverService(ServiceContext serviceContext, DiscoverServiceParameters discoverServiceParameters, ResultHandler<DiscoverServiceResult> resultHandler, ErrorHandler errorHandler)
		{
			logger.Debug("DiscoverService");

			var webRequestBuilder = WebRequestBuilder.NewWebRequest(serviceContext.GetServiceUrl("{0}/discover?instancename={1}&instancetype={2}", EXTENDED_REALITY_SERVICE_PATH, discoverServiceParameters.InstanceName, discoverServiceParameters.InstanceType));
			webRequestBuilder.WithMethod("GET");
			webRequestBuilder.WithHeader("Authorization", serviceContext.GetAttribute<String>("authorization"));
			webRequestBuilder.WithHeader("X-TenantControl", "AVOID_USE_TENANT_ID_OF_ACCESS_TOKEN");

			// The wrapping delegate copies the requested name and type onto the result before the
			// caller's handler runs. This replaces whatever values the response set for those two
			// fields.
			ExecuteWebRequest<DiscoverServiceResult>(webRequestBuilder, delegate (object sender, DiscoverServiceResult result)
			{
				result.InstanceName = discoverServiceParameters.InstanceName;
				result.InstanceType = discoverServiceParameters.InstanceType;
				resultHandler(sender, result);
			}, errorHandler);
		}

		public void GetService(ServiceContext serviceContext, GetServiceParameters getServiceParameters, ResultHandler<GetServiceResult> resultHandler, ErrorHandler errorHandler)
		{
			logger.Debug("GetService");

			var webRequestBuilder = WebRequestBuilder.NewWebRequest(serviceContext.GetServiceUrl("{0}/{1}", EXTENDED_REALITY_SERVICE_PATH, getServiceParameters.ServiceName));
			webRequestBuilder.WithMethod("GET");
			webRequestBuilder.WithHeader("Authorization", serviceContext.GetAttribute<String>("authorization"));
			webRequestBuilder.WithHeader("X-TenantControl", "AVOID_USE_TENANT_ID_OF_ACCESS_TOKEN");

			ExecuteWebRequest(webRequestBuilder, resultHandler, errorHandler);
		}

		public void SearchServices(ServiceContext serviceContext, SearchServicesParameters searchServicesParameters, ResultHandler<SearchServicesResult> resultHandler, ErrorHandler errorHandler)
		{
			logger.Debug("SearchServices");

			var webRequestBuilder = WebRequestBuilder.NewWebRequest(serviceContext.GetServiceUrl("{0}/search", EXTENDED_REALITY_SERVICE_PATH));
			webRequestBuilder.WithMethod("GET");
			webRequestBuilder.WithHeader("Authorization", serviceContext.GetAttribute<String>("authorization"));
			webRequestBuilder.WithHeader("X-TenantControl", "AVOID_USE_TENANT_ID_OF_ACCESS_TOKEN");

			ExecuteWebRequest(webRequestBuilder, resultHandler, errorHandler);
		}

		public void GetInstance(ServiceContext serviceContext, GetInstanceParameters getInstanceParameters, ResultHandler<GetInstanceResult> resultHandler, ErrorHandler errorHandler)
		{
			logger.Debug("GetInstance");

			// This overload takes serviceContext.ConnectionUrl as the base address, unlike the
			// path-only calls above. The same form is used by DeleteConnection and the secret
			// exchange.
			var webRequestBuilder = WebRequestBuilder.NewWebRequest(serviceContext.GetServiceUrl(serviceContext.ConnectionUrl, "{0}/{1}/{2}/{3}?selectors={4}", EXTENDED_REALITY_SERVICE_PATH, getInstanceParameters.ServiceName, getInstanceParameters.InstanceName, getInstanceParameters.InstanceType, getInstanceParameters.Selectors));
			webRequestBuilder.WithMethod("GET");
			webRequestBuilder.WithHeader("Authorization", serviceContext.GetAttribute<String>("authorization"));
			webRequestBuilder.WithHeader("X-TenantControl", "AVOID_USE_TENANT_ID_OF_ACCESS_TOKEN");

			ExecuteWebRequest<GetInstanceResult>(webRequestBuilder, resultHandler, errorHandler);
		}

		public void DeleteInstance(ServiceContext serviceContext, DeleteInstanceParameters deleteInstanceParameters, ResultHandler<DefaultResult> resultHandler, ErrorHandler errorHandler)
		{
			logger.Debug("DeleteInstance");

			var webRequestBuilder = WebRequestBuilder.NewWebRequest(serviceContext.GetServiceUrl("{0}/{1}/{2}/{3}", EXTENDED_REALITY_SERVICE_PATH, deleteInstanceParameters.ServiceName, deleteInstanceParameters.InstanceName, deleteInstanceParameters.InstanceType));
			webRequestBuilder.WithMethod("DELETE");
			webRequestBuilder.WithHeader("Authorization", serviceContext.GetAttribute<String>("authorization"));
			webRequestBuilder.WithHeader("X-TenantControl", "AVOID_USE_TENANT_ID_OF_ACCESS_TOKEN");

			ExecuteWebRequest<DefaultResult>(webRequestBuilder, resultHandler, errorHandler);
		}

		public void GetConnections(ServiceContext serviceContext, GetConnectionsParameters getConnectionsParameters, ResultHandler<GetConnectionsResult> resultHandler, ErrorHandler errorHandler)
		{
			logger.Debug("GetConnections");

			var webRequestBuilder = WebRequestBuilder.NewWebRequest(serviceContext.GetServiceUrl("{0}/{1}/connections?selectors={2}", EXTENDED_REALITY_SERVICE_PATH, getConnectionsParameters.ServiceName, getConnectionsParameters.Selectors));
			webRequestBuilder.WithMethod("GET");
			webRequestBuilder.WithHeader("Authorization", serviceContext.GetAttribute<String>("authorization"));
			webRequestBuilder.WithHeader("X-TenantControl", "AVOID_USE_TENANT_ID_OF_ACCESS_TOKEN");

			ExecuteWebRequest<GetConnectionsResult>(webRequestBuilder, resultHandler, errorHandler);
		}

		public void GetConnectionsMetrics(ServiceContext serviceContext, GetConnectionsMetricsParameters getConnectionsMetricsParameters, ResultHandler<GetConnectionsMetricsResult> resultHandler, ErrorHandler errorHandler)
		{
			logger.Debug("GetConnectionsMetrics");

			var webRequestBuilder = WebRequestBuilder.NewWebRequest(serviceContext.GetServiceUrl("{0}/{1}/connections/metrics", EXTENDED_REALITY_SERVICE_PATH, getConnectionsMetricsParameters.ServiceName));
			webRequestBuilder.WithMethod("GET");
			webRequestBuilder.WithHeader("Authorization", serviceContext.GetAttribute<String>("authorization"));
			webRequestBuilder.WithHeader("X-TenantControl", "AVOID_USE_TENANT_ID_OF_ACCESS_TOKEN");

			ExecuteWebRequest<GetConnectionsMetricsResult>(webRequestBuilder, resultHandler, errorHandler);
		}

		public void DeleteConnection(ServiceContext serviceContext, DeleteConnectionParameters deleteConnectionParameters, ResultHandler<DefaultResult> resultHandler, ErrorHandler errorHandler)
		{
			logger.Debug("DeleteConnection");

			var webRequestBuilder = WebRequestBuilder.NewWebRequest(serviceContext.GetServiceUrl(serviceContext.ConnectionUrl, "{0}/{1}/{2}/{3}/{4}", EXTENDED_REALITY_SERVICE_PATH, deleteConnectionParameters.ServiceName, deleteConnectionParameters.InstanceName, deleteConnectionParameters.InstanceType, deleteConnectionParameters.ConnectionId));
			webRequestBuilder.WithMethod("DELETE");
			webRequestBuilder.WithHeader("Authorization", serviceContext.GetAttribute<String>("authorization"));
			webRequestBuilder.WithHeader("X-TenantControl", "AVOID_USE_TENANT_ID_OF_ACCESS_TOKEN");

			ExecuteWebRequest(webRequestBuilder, resultHandler, errorHandler);
		}

		/// <summary>
		/// Convenience overload that calls Build() on the builder and forwards the result.
		/// </summary>
		public void CreateClientInstance(ServiceContext serviceContext, ClientInstanceParameters.Builder builder, ResultHandler<VRHubClientInstance> resultHandler)
		{
			CreateClientInstance(serviceContext, builder.Build(), resultHandler);
		}

		public void CreateClientInstance(ServiceContext serviceContext, ClientInstanceParameters clientInstanceParameters, ResultHandler<VRHubClientInstance> resultHandler)
		{
			logger.Debug("CreateClientInstance");

			// No request is made, so there is no error handler. The instance is returned
			// synchronously through resultHandler with this service as the sender.
			resultHandler(this, VRHubClientInstance.NewInstance(CreateClientInstanceConfiguration(serviceContext, clientInstanceParameters)));
		}

		public void RefreshClientInstance(ServiceContext serviceContext, VRHubClientInstance clientInstance, ClientInstanceParameters.Builder builder)
		{
			RefreshClientInstance(serviceContext, clientInstance, builder.Build());
		}

		public void RefreshClientInstance(ServiceContext serviceContext, VRHubClientInstance clientInstance, ClientInstanceParameters clientInstanceParameters)
		{
			logger.Debug("RefreshClientInstance");

			// Rebuilds the configuration from scratch. A new token from the context or new secret
			// parameters reaches an existing instance only through this assignment.
			clientInstance.Configuration = CreateClientInstanceConfiguration(serviceContext, clientInstanceParameters);
		}

		public void ConnectToInstance(ServiceContext serviceContext, VRHubClientInstance clientInstance)
		{
			logger.Debug("ConnectToInstance");

			// Connect and the authorize event happen only for an instance that is not yet
			// connected, so repeated calls publish no second authorize event.
			if (!clientInstance.Connected)
			{
				clientInstance.Connect();
				// The event carries the same context token that the REST calls send as the
				// Authorization header.
				clientInstance.EventBus.Publish(Event.NewEvent()
					.withActivity("authorize")
					.withAttribute("accessToken", serviceContext.GetAttribute<String>("authorization")).Build());
			}
		}

		public void DisconnectFromInstance(ServiceContext serviceContext, VRHubClientInstance clientInstance)
		{
			logger.Debug("DisconnectFromInstance");

			if (clientInstance.Connected)
			{
				clientInstance.Disconnect();
			}
		}

		/// <summary>
		/// A fixed id reported as the secret id when no exchange takes place.
		/// </summary>
		private static readonly Guid NULL_SECRET_ID = Guid.Parse("76a4ae35-1d9c-4c14-965a-5356c10ea118");

		public void GenerateAndExchangeSecret(ServiceContext serviceContext, ClientInstanceParameters.Builder clientInstanceParametersBuilder, ExchangeSecretParameters exchangeSecretParameters, ResultHandler<ExchangeSecretResult> resultHandler, ErrorHandler errorHandler)
		{
			logger.Debug("GenerateAndExchangeSecret");

			// This is a substring test, so any scheme containing "aes" goes through the exchange.
			// Other schemes get the fixed id synchronously, with no request and no change to the
			// builder.
			if (!clientInstanceParametersBuilder.scheme.Contains("aes"))
			{
				logger.Debug("Skip GenerateAndExchangeSecret, because scheme {0} used", clientInstanceParametersBuilder.scheme);

				ExchangeSecretResult nullResult = new ExchangeSecretResult();
				nullResult.Id = NULL_SECRET_ID;

				resultHandler(this, nullResult);

				return;
			}

			// Keys are written into the builder before the POST, so they stay there even if the
			// request fails. secretId is only added on success.
			GenerateSecret(clientInstanceParametersBuilder, exchangeSecretParameters);

			var webRequestBuilder = WebRequestBuilder.NewWebRequest(serviceContext.GetServiceUrl(serviceContext.ConnectionUrl, "{0}/secret", EXTENDED_REALITY_SERVICE_PATH));
			webRequestBuilder.WithMethod("POST");
			webRequestBuilder.WithHeader("Authorization", serviceContext.GetAttribute<String>("authorization"));
			webRequestBuilder.WithHeader("X-TenantControl", "AVOID_USE_TENANT_ID_OF_ACCESS_TOKEN");
			webRequestBuilder.WithJsonContent(exchangeSecretParameters);

			ExecuteWebRequest<ExchangeSecretResult>(webRequestBuilder, delegate (object sender, ExchangeSecretResult result)
			{
				// Stores the server's id in the builder so that the configuration built later can
				// send it as the "secretId" connection parameter.
				clientInstanceParametersBuilder.WithParameter("secretId", result.Id.ToString());
				resultHandler(sender, result);
			}, errorHandler);
		}

		#region Internal Methods

		/// <summary>
		/// Builds the connection URL as base + path + /connect with the service, instance name and
		/// type as query values. It then layers the connection parameters on top, adding the AES
		/// entries only for aes schemes.
		/// </summary>
		private VRHubClientInstanceConfiguration CreateClientInstanceConfiguration(ServiceContext serviceContext, ClientInstanceParameters clientInstanceParameters)
		{
			logger.Debug("CreateClientInstanceConfiguration");

			var gatewayConnectionUrl = NetworkConfigurationManager.BypassOnGateway ? clientInstanceParameters.ConnectionUrl : CreateGatewayConnectionUrl(serviceContext, clientInstanceParameters);
			var gatewayPath = NetworkConfigurationManager.BypassOnGateway ? EXTENDED_REALITY_SERVICE_PATH : String.Format("{0}/{1}", EXTENDED_REALITY_SERVICE_PATH, clientInstanceParameters.ServiceName);
			var configurationBuilder = VRHubClientInstanceConfiguration.NewVRHubInstanceConfiguration()
				.WithName(clientInstanceParameters.Name)
				.WithConnectionUrl(String.Format("{0}{1}/connect?servicename={2}&instancename={3}&instancetype={4}", gatewayConnectionUrl, gatewayPath, clientInstanceParameters.ServiceName, clientInstanceParameters.InstanceName, clientInstanceParameters.InstanceType))
				.WithConnectionParameters(clientInstanceParameters.Parameters)
				;

			// The token is copied from the context when the configuration is built. A later token
			// change therefore needs RefreshClientInstance.
			configurationBuilder.WithConnectionParameters( new System.Collections.Generic.Dictionary<string, string>(){
				{ "authorization", serviceContext.GetAttribute<String>("authorization") },
				{ "serviceName", clientInstanceParameters.ServiceName },
				{ "instanceName", clientInstanceParameters.InstanceName },
				{ "instanceType", clientInstanceParameters.InstanceType }
			});

			// Reads five entries that exist only after GenerateAndExchangeSecret has filled the
			// builder and its request succeeded. Otherwise these lookups fail.
			if(clientInstanceParameters.Scheme.Contains("aes")) {
				configurationBuilder.WithConnectionParameters(new System.Collections.Generic.Dictionary<string, string>(){
					{ "secretId", clientInstanceParameters.Parameters["secretId"] },
					{ "aesReadKey", clientInstanceParameters.Parameters["aesReadKey"] },
					{ "aesReadNonce", clientInstanceParameters.Parameters["aesReadNonce"] },
					{ "aesWriteKey", clientInstanceParameters.Parameters["aesWriteKey"] },
					{ "aesWriteNonce", clientInstanceParameters.Parameters["aesWriteNonce"] }
				});
			}

			return configurationBuilder.Build();
		}

		/// <summary>
		/// One static generator is shared by every service instance and every call.
		/// </summary>
		private static RNGCryptoServiceProvider random = new RNGCryptoServiceProvider();

		/// <summary>
		/// Each value is stored twice as the same Base64 string: under a short name in the request
		/// attributes and under an "aes"-prefixed name in the builder. Keys are 32 bytes (44 Base64
		/// characters) and nonces are 12 bytes (16 characters).
		/// </summary>
		private void GenerateSecret(ClientInstanceParameters.Builder clientInstanceParametersBuilder, ExchangeSecretParameters exchangeSecretParameters)
		{
			exchangeSecretParameters.Attributes["readKey"] = GenerateRandomBytes(32);
			clientInstanceParametersBuilder.WithParameter("aesReadKey", exchangeSecretParameters.Attributes["readKey"]);

			exchangeSecretParameters.Attributes["readNonce"] = GenerateRandomBytes(12);
			clientInstanceParametersBuilder.WithParameter("aesReadNonce", exchangeSecretParameters.Attributes["readNonce"]);

			exchangeSecretParameters.Attributes["writeKey"] = GenerateRandomBytes(32);
			clientInstanceParametersBuilder.WithParameter("aesWriteKey", exchangeSecretParameters.Attributes["writeKey"]);

			exchangeSecretParameters.Attributes["writeNonce"] = GenerateRandomBytes(12);
			clientInstanceParametersBuilder.WithParameter("aesWriteNonce", exchangeSecretParameters.Attributes["writeNonce"]);
		}

		/// <summary>
		/// Fills length random bytes and returns them as Base64, whose length is 4 × ceil(length /
		/// 3) characters.
		/// </summary>
		private string GenerateRandomBytes(int length)
		{
			byte[] randomBytes = new byte[length];
			random.GetBytes(randomBytes);
			return Convert.ToBase64String(randomBytes);
		}

		/// <summary>
		/// Keeps only the scheme of the instance URL and takes the host and port from the context's
		/// ConnectionUrl; any path is dropped. Uri.Port reports the scheme's default port when none
		/// is written, so the result always contains an explicit port. The Uri constructor throws
		/// if ConnectionUrl is not a valid absolute URI.
		/// </summary>
		private string CreateGatewayConnectionUrl(ServiceContext serviceContext, ClientInstanceParameters clientInstanceParameters)
		{
			var serviceConnectionUri = new Uri(clientInstanceParameters.ConnectionUrl);
			return string.Format("{0}://{1}:{2}", serviceConnectionUri.Scheme, serviceContext.ConnectionUrl.Host, serviceContext.ConnectionUrl.Port);
		}
		#endregion
	}
}
