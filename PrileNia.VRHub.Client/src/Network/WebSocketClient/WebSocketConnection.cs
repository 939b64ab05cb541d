/*
 * Performs the client side of the WebSocket opening handshake over an existing connection, then
 * exposes a WebSocketStream for framed data. When the URL scheme ends in "aes", the handshake and
 * all later traffic pass through an AESCryptoStream layered on the connection's stream. Read and
 * Write delegate to the wrapped connection, so they share its locks and stop when it shuts down.
 * Stream is null until HandleUpgradeWebSocket succeeds.
 */
using PrileNia.VRHub.Client.Network.Streams;
using PrileNia.VRHub.Client.Utilities;
using PrileNia.VRHub.Client.Utilities.Logging;
using System;
using System.IO;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace PrileNia.VRHub.Client.Network.WebSocketClient
{
    public class WebSocketConnection : INetworkConnection
    {
        /// <summary>
        /// The fixed GUID the WebSocket protocol appends to the client key before hashing it for
        /// Sec-WebSocket-Accept.
        /// </summary>
        private const string acceptGuid = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";

        private static readonly ILogger logger = LoggerFactory.GetLogger();

        private static readonly RandomNumberGenerator randomNumber = new RNGCryptoServiceProvider();

        private static String[] SINGLE_COLON = { ":" };

        private INetworkConnection connection;

        private Uri connectionUrl;

        private NetworkConnectionParameters connectionParameters;
       
        /// <summary>
        /// The transport the handshake uses, raw or AES; webSocketStream adds WebSocket framing on
        /// top of it.
        /// </summary>
        private Stream stream;

        private Stream webSocketStream;

        private bool shutdownInitiated = false;

        internal WebSocketConnection(INetworkConnection connection, Uri connectionUrl, NetworkConnectionParameters connectionParameters)
        {
            this.connection = connection;
            this.connectionUrl = connectionUrl;
            this.connectionParameters = connectionParameters;

            if (connectionUrl.Scheme.EndsWith("aes"))
            {
                stream = new AESCryptoStream(connection.Stream, connectionParameters);
            }
            else
            {
                stream = connection.Stream;
            }
        }

        internal INetworkConnection Connection
        {
            get
            {
                return connection;
            }
        }

        public Stream Stream
        {
            get
            {
                return webSocketStream;
            }
        }

        /// <summary>
        /// Closes this layer first, then shuts down the wrapped connection.
        /// </summary>
        public void Disconnect()
        {
            Shutdown();
            connection.Disconnect();
        }

        public T Read<T>(ReadDelegate<T> readDelegate)
        {
            return connection.Read(readDelegate);
        }

        public void Write(WriteDelegate writeDelegate)
        {
            connection.Write(writeDelegate);
        }

        /// <summary>
        /// Sends the upgrade request inside a single Write so no other write interleaves, adding
        /// Authorization when the parameters contain it. The final Flush matters for the AES
        /// stream, which sends nothing until flushed. The reply is accepted only if its
        /// Sec-WebSocket-Accept matches the key.
        /// </summary>
        internal void HandleUpgradeWebSocket()
        {
            string secWebSocketKey = CreateSecWebSocketKey();

            connection.Write(() =>
            {
                StreamUtil.WriteLine(stream, String.Format("GET {0} HTTP/1.1", connectionUrl.PathAndQuery));
                StreamUtil.WriteLine(stream, String.Format("Host: {0}:{1}", connectionUrl.Host, connectionUrl.Port));
                StreamUtil.WriteLine(stream, "Connection: Upgrade");
                StreamUtil.WriteLine(stream, "Upgrade: websocket");
                StreamUtil.WriteLine(stream, String.Format("Origin: http://{0}:{1}", connectionUrl.Host, connectionUrl.Port));
                StreamUtil.WriteLine(stream, "Sec-WebSocket-Key: " + secWebSocketKey);
                StreamUtil.WriteLine(stream, "Sec-WebSocket-Version: 13");

                if (connectionParameters.Contains("authorization"))
                {
                    StreamUtil.WriteLine(stream, String.Format("Authorization: {0}", connectionParameters.Get<string>("authorization")));
                }

                StreamUtil.NewLine(stream);
                stream.Flush();
            });

            logger.Debug("Upgrade web socket request sent");

            Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            string response = GetUpgradeWebSocketResponse(connection, headers);
            logger.Debug("Upgrade web socket response received: {0}", response);

            if (!(headers.ContainsKey("Sec-WebSocket-Accept") && WebSocketConnection.CheckSecWebSocketAccept(secWebSocketKey, headers["Sec-WebSocket-Accept"])))
            {
                throw new IOException("Web socket connection not accepted: " + response);
            }

            webSocketStream = new WebSocketStream(stream);
        }
        /// <summary>
        /// Reads header lines until an empty line or the end of the stream. Each line is split at
        /// its first colon, so values such as host:port stay whole, and a repeated name keeps its
        /// last value. Lines without a colon go only into the returned text.
        /// </summary>
        private string GetUpgradeWebSocketResponse(INetworkConnection connection, Dictionary<string, string> headers)
        {
            return connection.Read(() => 
            {
                string line;
                StringBuilder response = new StringBuilder();

                while ((line = StreamUtil.ReadLine(stream)) != null && !StringUtil.IsEmpty(line))
                {
                    response.AppendLine(line);

                    string[] keyValue = line.Split(SINGLE_COLON, 2, StringSplitOptions.None);
                    if (keyValue.Length == 2)
                    {
                        headers[keyValue[0].Trim()] = keyValue[1].Trim();
                    }
                }

                return response.ToString();
            });
        }

        /// <summary>
        /// Sixteen random bytes encoded as base64 give a 24-character key.
        /// </summary>
        private static string CreateSecWebSocketKey()
        {
            byte[] random = new byte[16];
            WebSocketConnection.randomNumber.GetBytes(random);
            return Convert.ToBase64String(random);
        }

        /// <summary>
        /// The expected value is base64 of the SHA-1 of the key followed by acceptGuid; the
        /// 24-character key plus the 36-character GUID fits the builder's capacity of 64.
        /// </summary>
        private static bool CheckSecWebSocketAccept(string key, string value)
        {
            StringBuilder builder = new StringBuilder(key, 64);
            builder.Append(acceptGuid);

            SHA1 sha1 = new SHA1CryptoServiceProvider();

            return value != null && value.Equals(Convert.ToBase64String(sha1.ComputeHash(Encoding.UTF8.GetBytes(builder.ToString()))));
        }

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

        /// <summary>
        /// Runs inside Write, so it holds the connection's write lock and is skipped once that
        /// connection has shut down. The flag makes repeated calls close the stream only once, and
        /// closing an AESCryptoStream only flushes it.
        /// </summary>
        internal void Shutdown()
        {
            Write(() =>
            {
                if (!shutdownInitiated)
                {
                    shutdownInitiated = true;

                    Shutdown(new Action(() =>
                    {
                        stream.Close();
                    }), "stream.Close()");
                }
            });
        }

    }

}
