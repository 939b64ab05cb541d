/*
 * Wraps a connected socket: it sets the socket options, runs an HTTP CONNECT handshake when a
 * proxy is configured, and on Start spawns a thread that runs the handler callbacks. That thread
 * shuts the socket down when the callbacks return or fail. Read and Write each run under their own
 * lock and stop once shutdown begins; their failures are logged and swallowed. Shutdown runs at
 * most once, whether called from that thread or through Disconnect on another.
 */
using PrileNia.VRHub.Client.NetworkConfiguration;
using PrileNia.VRHub.Client.Utilities;
using PrileNia.VRHub.Client.Utilities.Logging;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PrileNia.VRHub.Client.Network.TcpClient
{
    public class TcpConnection : INetworkConnection
    {

        private static readonly ILogger logger = LoggerFactory.GetLogger();

        private Socket socket;

        private NetworkClientHandler networkClientHandler;

        private NetworkStream stream;

        /// <summary>
        /// readEnabled and writeEnabled change only under readLock and writeLock, so a delegate
        /// already running finishes before shutdown turns them off.
        /// </summary>
        private bool readEnabled = true;

        private object readLock = new object();

        private bool writeEnabled = true;

        private object writeLock = new object();

        private Thread thread;

        /// <summary>
        /// Guarded by writeLock so the shutdown sequence runs only once.
        /// </summary>
        private bool shutdownInitiated = false;

        /// <summary>
        /// Sets 128 KiB socket buffers and 10-second send and receive timeouts, and turns Nagle's
        /// algorithm off; any setting that fails is logged and skipped. The proxy handshake runs
        /// here, before Start, so its failure reaches TcpClient.Connect as an exception.
        /// </summary>
        internal TcpConnection(Socket socket, NetworkClientHandler networkClientHandler)
        {
            this.socket = socket;
            this.networkClientHandler = networkClientHandler;

            SetSocketParameter(() => { socket.ReceiveBufferSize = 128 * 1024; }, "ReceiveBufferSize");
            SetSocketParameter(() => { socket.SendBufferSize = 128 * 1024; }, "SendBufferSize");
            SetSocketParameter(() => { socket.ReceiveTimeout = 10000; }, "ReceiveTimeout");
            SetSocketParameter(() => { socket.SendTimeout = 10000; }, "SendTimeout");
            SetSocketParameter(() => { socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.NoDelay, true); }, "TcpNoDelay");

            this.stream = new NetworkStream(socket);

            HandleProxy();
        }

        /// <summary>
        /// HandleConnection runs the session on this thread. When it returns or throws,
        /// Disconnected is raised and the socket is shut down; exceptions are logged only at debug
        /// level.
        /// </summary>
        internal void Start()
        {
            thread = new Thread(() =>
            {
                try
                {
                    networkClientHandler.HandleConnect(this, this);
                    networkClientHandler.HandleConnection(this, this);
                }
                catch (Exception exception)
                {
                    logger.Debug("Unknown exception during connection handling", exception);
                }
                finally
                {
                    networkClientHandler.HandleDisconnect(this, this);
                    Shutdown();
                }
            });
            thread.Start();
        }

        public virtual Stream Stream
        {
            get
            {
                return stream;
            }
        }

        /// <summary>
        /// Runs the delegate under readLock and returns default(T) when reading is disabled or the
        /// delegate throws, so callers must treat that value as failure.
        /// </summary>
        public T Read<T>(ReadDelegate<T> readDelegate)
        {
            lock (readLock)
            {
                if (readEnabled)
                {
                    try
                    {
                        return readDelegate();
                    }
                    catch (Exception exception)
                    {
                        logger.Debug("Exception during connection read", exception);
                    }
                }
            }
            return default(T);
        }

        /// <summary>
        /// Runs the delegate under writeLock; a write after shutdown is skipped without an error.
        /// </summary>
        public void Write(WriteDelegate writeDelegate)
        {
            lock (writeLock)
            {
                if (writeEnabled)
                {
                    try
                    {
                        writeDelegate();
                    }
                    catch (Exception exception)
                    {
                        logger.Debug("Exception during connection write", exception);
                    }
                }
            }
        }

        /// <summary>
        /// Joining from the connection's own thread would never finish, so the join is skipped when
        /// a handler calls Disconnect.
        /// </summary>
        public void Disconnect()
        {
            Shutdown();
            if (Thread.CurrentThread != thread)
            {
                thread.Join();
            }
        }

        private void SetSocketParameter(WriteDelegate socketParameterDelegate, string parameter)
        {
            try
            {
                socketParameterDelegate();
            }
            catch (Exception exception)
            {
                logger.Warn("Unable to set socket parameter: " + parameter, exception);
            }
        }

        /// <summary>
        /// Runs one shutdown step and logs any failure, so the later steps still run.
        /// </summary>
        private void Shutdown(Action shutdownAction, string description)
        {
            try
            {
                shutdownAction.Invoke();
            }
            catch (Exception exception)
            {
                logger.Warn("Unable to shutdown: " + description, exception);
            }
        }

        protected virtual void Shutdown()
        {
            // Taking writeLock waits for any write in progress, and after this no new write
            // delegate runs.
            lock (writeLock)
            {
                if (shutdownInitiated)
                {
                    return;
                }

                shutdownInitiated = true;

                writeEnabled = false;
            }

            // Both directions are shut before readLock is taken: a reader blocked in a receive
            // holds that lock, and shutting the socket makes the receive return so the lock can be
            // acquired.
            Shutdown(new Action(() =>
            {
                socket.Shutdown(SocketShutdown.Send);
            }), "socket.Shutdown(SocketShutdown.Send)");
            Shutdown(new Action(() =>
            {
                socket.Shutdown(SocketShutdown.Receive);
            }), "socket.Shutdown(SocketShutdown.Receive)");

            lock (readLock)
            {
                readEnabled = false;
            }

            if (stream != null)
            {
                Shutdown(new Action(() =>
                {
                    stream.Close();
                }), "stream.Close()");
            }

            Shutdown(new Action(() =>
            {
                socket.Disconnect(false);
            }), "socket.Disconnect(false)");

            Shutdown(new Action(() =>
            {
                socket.Close();
            }), "socket.Close()");
        }

        /// <summary>
        /// Sends an HTTP CONNECT for the connection URL's host and port, adding a Basic
        /// Proxy-Authorization header when the proxy has credentials. It throws TcpClientException
        /// unless the status code is 200, and runs on the raw stream before any other data is sent.
        /// </summary>
        protected void HandleProxy()
        {
            NetworkConfigurationManager.OnProxy((proxy) =>
            {
                Uri connectionUrl = (networkClientHandler as TcpClient).ConnectionUrl;
                logger.Debug("Proxy connect: " + connectionUrl.Host + ":" + connectionUrl.Port);
                StreamUtil.WriteLine(stream, "CONNECT " + connectionUrl.Host + ":" + connectionUrl.Port + " HTTP/1.1");
                StreamUtil.WriteLine(stream, "Host: " + connectionUrl.Host + ":" + connectionUrl.Port);
                StreamUtil.WriteLine(stream, "Proxy-Connection: " + "Keep-Alive");
                proxy.OnCredential((credential) =>
                {
                    StreamUtil.WriteLine(stream, "Proxy-Authorization: " + credential.GetBasicAuthorization());
                });
                StreamUtil.NewLine(stream);
                stream.Flush();

                string proxyResponse = GetProxyResponse();
                logger.Debug("Proxy response: " + proxyResponse);
                // The status code is the second word of the status line ("HTTP/1.1 200 ..."); a
                // failed read gives no response.
                string[] statusLine = (proxyResponse ?? "").Split(' ');
                if (statusLine.Length < 2 || statusLine[1] != "200")
                {
                    throw new TcpClientException("Unable to connect to proxy: " + proxyResponse);
                }
            });
        }

        /// <summary>
        /// Collects response lines up to the first empty line or the end of the stream, under
        /// readLock through Read.
        /// </summary>
        private String GetProxyResponse()
        {
            return Read(() =>
            {
                String line;
                StringBuilder response = new StringBuilder();

                while ((line = StreamUtil.ReadLine(stream)) != null && !StringUtil.IsEmpty(line))
                {
                    response.AppendLine(line);
                }

                return response.ToString();
            });
        }

    }
}
