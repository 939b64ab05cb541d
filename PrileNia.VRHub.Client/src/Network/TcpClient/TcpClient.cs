/*
 * Opens an IPv4 TCP connection to the URL's host, or to a proxy when
 * NetworkConfigurationManager.OnProxy picks one. It hands the socket to a TcpConnection, which
 * runs any proxy handshake and then a thread that calls back into this class. The
 * NetworkClientHandler methods are called from that thread and raise Connected, Connection and
 * Disconnected with this client as sender.
 */
using PrileNia.VRHub.Client.NetworkConfiguration;
using PrileNia.VRHub.Client.Utilities;
using System;
using System.Net;
using System.Net.Sockets;

namespace PrileNia.VRHub.Client.Network.TcpClient
{
    public class TcpClient : INetworkClient, NetworkClientHandler, IDisposable
    {
        protected Uri connectionUrl;

        private bool disposed = false;

        public TcpClient(Uri connectionUrl)
        {
            this.connectionUrl = connectionUrl;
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
        /// The endpoint comes from whichever OnProxy branch applies: the URL's host and port, or
        /// the proxy's. The socket is IPv4 to match ResolveDNS. Start runs only after the
        /// constructor, including any proxy CONNECT, has succeeded.
        /// </summary>
        public virtual INetworkConnection Connect()
        {
            IPEndPoint endPoint = NetworkConfigurationManager.OnProxy(
                () => { return new IPEndPoint(ResolveDNS(connectionUrl.Host), connectionUrl.Port); },
                (proxy) => { return new IPEndPoint(ResolveDNS(proxy.Host), proxy.Port); });

            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            TcpConnection connection;
            try
            {
                socket.Connect(endPoint);
                connection = new TcpConnection(socket, this);
            }
            catch
            {
                // A failed connect or proxy handshake leaves no socket open.
                socket.Close();
                throw;
            }
            connection.Start();

            return connection;
        }

        INetworkConnection INetworkClient.Connect()
        {
            return Connect();
        }

        /// <summary>
        /// Called on the connection's thread; if a handler throws, that thread logs the exception
        /// and still raises Disconnected.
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

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Returns the first IPv4 address the host resolves to, skipping other families; throws
        /// TcpClientException if there is none.
        /// </summary>
        protected static IPAddress ResolveDNS(string host)
        {
            foreach (IPAddress address in Dns.GetHostAddresses(host))
            {
                if (address.AddressFamily.Equals(AddressFamily.InterNetwork))
                {
                    return address;
                }
            }
            throw new TcpClientException("Wrong host name or host name not resolved");
        }

    }
}
