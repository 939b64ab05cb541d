/*
 * Opens reliable-UDP connections to the host and port of a URL and re-raises each connection's
 * lifecycle callbacks as this client's own events. Connect builds a socket profile from named
 * connection parameters, creates the socket, and wraps it in a RudpConnection that gets this
 * client as its handler. The connection's thread then calls HandleConnect, HandleConnection and
 * finally HandleDisconnect. Each of these raises the matching event with this client as sender.
 * Dispose only sets a flag and closes no connection.
 */
using System;
using Jalmemex.VRHub.Client.Network.Rudp;

namespace PrileNia.VRHub.Client.Network.RudpClient
{
    public class RudpClient : INetworkClient, NetworkClientHandler, IDisposable
    {
        protected Uri connectionUrl;
        protected NetworkConnectionParameters connectionParameters;

        private bool disposed = false;

        public event NetworkConnectionHandler Connected;
        public event NetworkConnectionHandler Disconnected;
        public event NetworkConnectionHandler Connection;

        public RudpClient(Uri connectionUrl, NetworkConnectionParameters connectionParameters)
        {
            this.connectionUrl = connectionUrl;
            this.connectionParameters = connectionParameters;
        }

        public Uri ConnectionUrl
        {
            get
            {
                return connectionUrl;
            }
        }

        public virtual INetworkConnection Connect()
        {
            var parameters = connectionParameters;

            // Each setting is looked up in connectionParameters by name, with the literal beside
            // it passed as the default, e.g. "maxSegmentSize" with 8192.
            var profile = new ReliableUdpSocketProfile(
                parameters.Get("maxSendQueueSize", 32),
                parameters.Get("maxReceiveQueueSize", 32),
                parameters.Get("maxSegmentSize", 8192),
                parameters.Get("maxOutstandingSegs", 6),
                parameters.Get("maxRetrans", 12),
                parameters.Get("maxCumulativeAcks", 6),
                parameters.Get("maxOutOfSequence", 6),
                parameters.Get("maxAutoReset", 6),
                parameters.Get("nullSegmentTimeout", 2000),
                parameters.Get("retransmissionTimeout", 600),
                parameters.Get("minRetransmissionTimeout", 2),
                parameters.Get("maxRetransmissionTimeout", 600),
                parameters.Get("retransmissionTimeoutFactor", 12),
                parameters.Get("cumulativeAckTimeout", 300));

            var socket = new ReliableUdpSocket(
                connectionUrl.Host,
                connectionUrl.Port,
                profile);

            // Passing this as the handler routes the connection's callbacks back into the explicit
            // NetworkClientHandler methods below.
            var connection = new RudpConnection(socket, this);
            // Start launches the handler thread, so Connected and Connection subscribers may run
            // before Connect returns to its caller.
            connection.Start();
            return connection;
        }

        INetworkConnection INetworkClient.Connect()
        {
            return Connect();
        }

        /// <summary>
        /// The incoming sender is dropped and this client is raised as sender; with no subscribers
        /// nothing happens.
        /// </summary>
        void NetworkClientHandler.HandleConnect(object sender, INetworkConnection connection)
        {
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
        /// Only records disposal; a second call finds the flag set and does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
