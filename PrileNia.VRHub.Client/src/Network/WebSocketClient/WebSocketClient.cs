/*
 * Wraps a transport client chosen from the URL scheme and turns each of its connections into a
 * WebSocket connection. The constructor builds the transport and subscribes to its Connection and
 * Disconnected events. Connect only opens the transport. The transport's Connection event then
 * drives the upgrade in HandleTransportConnection, which stores the WebSocketConnection in a field
 * and then raises this client's Connected and Connection events, in that order.
 * HandleTransportDisconnected reads the same field to report the WebSocket connection, or the
 * transport's own connection when no WebSocketConnection was created.
 */
using PrileNia.VRHub.Client.NetworkConfiguration;
using PrileNia.VRHub.Client.Utilities.Logging;
using System;

namespace PrileNia.VRHub.Client.Network.WebSocketClient
{
    /// <summary>
    /// WebSocket over the transport the URL scheme names: ws+aes over TCP (AES frames below the
    /// upgrade), wss over TLS, rudp+ws+aes over reliable UDP (AES frames as for ws+aes).
    /// Connected and Connection are raised with the WebSocketConnection once the upgrade is
    /// accepted, on the connection's thread; Disconnected always follows when the transport
    /// connection ends.
    /// </summary>
    public class WebSocketClient : INetworkClient, NetworkClientHandler, IDisposable
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger();

        private Uri connectionUrl;

        private NetworkConnectionParameters connectionParameters;

        private INetworkClient networkClient;

        private WebSocketConnection webSocketConnection;

        public WebSocketClient(Uri connectionUrl, NetworkConnectionParameters connectionParameters)
        {
            this.connectionUrl = connectionUrl;
            this.connectionParameters = connectionParameters;

            // A scheme that maps to none of the three cases throws NotSupportedException, so no
            // client object is built and no event is wired.
            switch (connectionUrl.Scheme.ToNetworkClientScheme())
            {
                case NetworkClientScheme.WS_AES:
                    networkClient = new TcpClient.TcpClient(connectionUrl);
                    break;
                case NetworkClientScheme.WSS:
                    networkClient = new SecureTcpClient.SecureTcpClient(connectionUrl, connectionParameters);
                    break;
                case NetworkClientScheme.RUDP_WS_AES:
                    networkClient = new RudpClient.RudpClient(connectionUrl, connectionParameters);
                    break;
                default:
                    throw new NotSupportedException("Scheme not supported yet: " + connectionUrl.Scheme);
            }

            // Both handlers are attached here, before Connect can be called, so events the
            // transport raises for the first connection are not missed.
            networkClient.Connection += HandleTransportConnection;
            networkClient.Disconnected += HandleTransportDisconnected;
        }

        public event NetworkConnectionHandler Connected;

        public event NetworkConnectionHandler Disconnected;

        public event NetworkConnectionHandler Connection;

        public Uri ConnectionUrl
        {
            get
            {
                return connectionUrl;
            }
        }

        /// <summary>
        /// Opens the transport connection and returns it; the upgrade runs afterwards on the
        /// connection's thread.
        /// </summary>
        public INetworkConnection Connect()
        {
            return networkClient.Connect();
        }

        private void HandleTransportConnection(object sender, INetworkConnection connection)
        {
            try
            {
                // The field is set before the upgrade runs, so a transport disconnect during the
                // upgrade is reported with the WebSocketConnection rather than the raw transport
                // connection.
                webSocketConnection = new WebSocketConnection(connection, connectionUrl, connectionParameters);
                webSocketConnection.HandleUpgradeWebSocket();
            }
            catch (Exception exception)
            {
                // The failure is logged and rethrown into whatever raised the transport's
                // Connection event; Connected and Connection are not raised for a failed upgrade.
                logger.Warn("Web socket upgrade failed: " + connectionUrl, exception);
                throw;
            }

            // The explicit interface methods are only reachable through the interface type, hence
            // the local variable.
            NetworkClientHandler handler = this;
            handler.HandleConnect(this, webSocketConnection);
            handler.HandleConnection(this, webSocketConnection);
        }

        /// <summary>
        /// Reports the stored WebSocketConnection when one exists, otherwise the transport
        /// connection passed in.
        /// </summary>
        private void HandleTransportDisconnected(object sender, INetworkConnection connection)
        {
            ((NetworkClientHandler)this).HandleDisconnect(this, (INetworkConnection)webSocketConnection ?? connection);
        }

        void NetworkClientHandler.HandleConnect(object sender, INetworkConnection connection)
        {
            // With no subscribers the event field is null, and invoking it would throw a
            // NullReferenceException.
            if (Connected != null)
            {
                Connected(this, connection);
            }
        }

        void NetworkClientHandler.HandleDisconnect(object sender, INetworkConnection connection)
        {
            if (Disconnected != null)
            {
                Disconnected(this, connection);
            }
        }

        void NetworkClientHandler.HandleConnection(object sender, INetworkConnection connection)
        {
            if (Connection != null)
            {
                Connection(this, connection);
            }
        }

        /// <summary>
        /// Disposal is passed on to the transport client chosen in the constructor.
        /// </summary>
        public void Dispose()
        {
            networkClient.Dispose();
        }
    }
}
