/*
 * Contract for extended-reality services: discovery, lookup and search, instance and connection
 * management, connection metrics, and the lifecycle of a VRHubClientInstance. Remote queries
 * follow the usual pattern of parameters plus result and error handlers. The client-instance
 * methods differ: creation reports only through a result handler, and refresh, connect and
 * disconnect take the instance directly with no callbacks. The VRHubClientInstance delivered by
 * CreateClientInstance is the object later passed to RefreshClientInstance, ConnectToInstance and
 * DisconnectFromInstance.
 */
using PrileNia.BlueCloud.Client.Model;
using PrileNia.BlueCloud.Client.Model.ExtendedReality;
using PrileNia.VRHub.Client;

namespace PrileNia.BlueCloud.Client.Service.ExtendedRealityService
{
  public interface IExtendedRealityService
  {
    void DiscoverService(ServiceContext serviceContext, DiscoverServiceParameters discoverServiceParameters,
                         ResultHandler<DiscoverServiceResult> resultHandler, ErrorHandler errorHandler);

    void GetService(ServiceContext serviceContext, GetServiceParameters getServiceParameters,
                    ResultHandler<GetServiceResult> resultHandler, ErrorHandler errorHandler);

    void SearchServices(ServiceContext serviceContext, SearchServicesParameters searchServicesParameters,
                        ResultHandler<SearchServicesResult> resultHandler, ErrorHandler errorHandler);

    void GetInstance(ServiceContext serviceContext, GetInstanceParameters getInstanceParameters,
                     ResultHandler<GetInstanceResult> resultHandler, ErrorHandler errorHandler);

    void DeleteInstance(ServiceContext serviceContext, DeleteInstanceParameters deleteInstanceParameters,
                        ResultHandler<DefaultResult> resultHandler, ErrorHandler errorHandler);

    void GetConnections(ServiceContext serviceContext, GetConnectionsParameters getConnectionsParameters,
                        ResultHandler<GetConnectionsResult> resultHandler, ErrorHandler errorHandler);

    void GetConnectionsMetrics(ServiceContext serviceContext, GetConnectionsMetricsParameters getConnectionsMetricsParameters,
                               ResultHandler<GetConnectionsMetricsResult> resultHandler, ErrorHandler errorHandler);

    void DeleteConnection(ServiceContext serviceContext, DeleteConnectionParameters deleteConnectionParameters,
                          ResultHandler<DefaultResult> resultHandler, ErrorHandler errorHandler);

    /// <summary>
    /// The overloads accept either a ClientInstanceParameters.Builder or already built
    /// ClientInstanceParameters, and neither takes an ErrorHandler.
    /// </summary>
    void CreateClientInstance(ServiceContext serviceContext, ClientInstanceParameters.Builder builder,
                              ResultHandler<VRHubClientInstance> resultHandler);

    void CreateClientInstance(ServiceContext serviceContext, ClientInstanceParameters clientInstanceParameters,
                              ResultHandler<VRHubClientInstance> resultHandler);

    /// <summary>
    /// Takes an existing instance plus new parameters, as a Builder or built. It returns no result
    /// and takes no callback.
    /// </summary>
    void RefreshClientInstance(ServiceContext serviceContext, VRHubClientInstance clientInstance,
                               ClientInstanceParameters.Builder builder);

    void RefreshClientInstance(ServiceContext serviceContext, VRHubClientInstance clientInstance,
                               ClientInstanceParameters clientInstanceParameters);

    /// <summary>
    /// Connect and disconnect take only the context and the instance, with no parameters or
    /// callbacks.
    /// </summary>
    void ConnectToInstance(ServiceContext serviceContext, VRHubClientInstance clientInstance);

    void DisconnectFromInstance(ServiceContext serviceContext, VRHubClientInstance clientInstance);

    /// <summary>
    /// Takes a Builder rather than built parameters, alongside the exchange parameters. It is the
    /// only client-instance method here with an ErrorHandler.
    /// </summary>
    void GenerateAndExchangeSecret(ServiceContext serviceContext, ClientInstanceParameters.Builder builder,
                                   ExchangeSecretParameters exchangeSecretParameters, ResultHandler<ExchangeSecretResult> resultHandler,
                                   ErrorHandler errorHandler);
  }
}
