using System;

namespace PrileNia.VRHub.Client.Network.TcpClient
{
    /// <summary>
    /// Failure to reach the host: name not resolved, or the proxy refused the CONNECT.
    /// </summary>
    public class TcpClientException : Exception
    {
        public TcpClientException()
        {
        }

        public TcpClientException(string message) : base(message)
        {
        }

        public TcpClientException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
