/*
 * Opens TLS-wrapped TCP connections. SecureTcpClient.Connect resolves an endpoint for either the
 * URL host or, through OnProxy's second branch, a proxy host. It connects an IPv4 socket and hands
 * it to SecureTcpConnection, whose constructor performs the client TLS handshake over the base
 * connection's stream. The connection's Stream then exposes the SslStream, and its Shutdown closes
 * that stream after the base teardown. The handler thread starts only after the handshake
 * succeeds.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using PrileNia.VRHub.Client.NetworkConfiguration;
using PrileNia.VRHub.Client.Utilities.Logging;
using PrileNia.VRHub.Client.Network.TcpClient;
using static PrileNia.VRHub.Client.NetworkConfiguration.NetworkConfigurationManager;

namespace PrileNia.VRHub.Client.Network.SecureTcpClient
{
    public class SecureTcpClient : TcpClient.TcpClient
    {
        private NetworkConnectionParameters connectionParameters;

        public SecureTcpClient(Uri connectionUrl, NetworkConnectionParameters connectionParameters) :
            base(connectionUrl)
        {
            this.connectionParameters = connectionParameters;
        }

        public override INetworkConnection Connect()
        {
            // Both branches resolve a host name through ResolveDNS; OnProxy decides which branch
            // supplies the endpoint.
            var endPoint = OnProxy(
                () => new IPEndPoint(ResolveDNS(connectionUrl.Host), connectionUrl.Port),
                (proxy) => new IPEndPoint(ResolveDNS(proxy.Host), proxy.Port));

            // AddressFamily.InterNetwork makes this an IPv4 socket, so the resolved endpoint must
            // be IPv4 for Connect to succeed.
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            SecureTcpConnection connection;
            try
            {
                socket.Connect(endPoint);
                connection = new SecureTcpConnection(socket, this, connectionUrl, connectionParameters);
            }
            catch
            {
                // A failed connect, proxy or TLS handshake leaves no socket open.
                socket.Close();
                throw;
            }
            // Start sits outside the try, so a connect or handshake failure reaches the caller
            // before any handler callback runs.
            connection.Start();
            return connection;
        }
    }

    public class SecureTcpConnection : TcpConnection
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger();

        private Uri connectionUrl;
        private NetworkConnectionParameters connectionParameters;

        private SslStream sslStream;

        internal SecureTcpConnection(Socket socket,
            NetworkClientHandler networkClientHandler, Uri connectionUrl,
            NetworkConnectionParameters connectionParameters) :
            base(socket, networkClientHandler)
        {
            this.connectionUrl = connectionUrl;
            this.connectionParameters = connectionParameters;

            // Passing false for leaveInnerStreamOpen means closing sslStream also closes the base
            // connection's stream.
            sslStream = new SslStream(base.Stream, false,
                new RemoteCertificateValidationCallback(ValidateServerCertificate), null);
            try
            {
                // The server name is the "serverName" parameter, with the URL host as default;
                // certificate revocation checking is off (last argument false).
                sslStream.AuthenticateAsClient(
                        connectionParameters.Get("serverName", connectionUrl.Host), null,
                        SecurityProtocol.ToSslProtocols(), false);
            }
            catch (AuthenticationException exception)
            {
                // Only AuthenticationException is wrapped; other handshake exceptions pass through
                // unchanged, and both reach Connect's catch, which closes the socket.
                throw new SecureTcpClientException("Authentication error", exception);
            }
        }

        public override Stream Stream
        {
            get
            {
                return sslStream;
            }
        }

        private void Shutdown(Action shutdownAction, String description)
        {
            try
            {
                shutdownAction();
            }
            catch (Exception exception)
            {
                logger.Warn("Unable to shutdown: " + description, exception);
            }
        }

        /// <summary>
        /// The base teardown runs first; closing sslStream afterwards is a separately logged step.
        /// </summary>
        protected override void Shutdown()
        {
            base.Shutdown();

            if (sslStream != null)
            {
                Shutdown(() => sslStream.Close(), "sslStream.Close()");
            }
        }
    }
}
