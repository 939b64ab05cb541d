/*
 * Exception type for the secure TCP client; because it derives from TcpClientException, a catch
 * for that base type also catches it.
 */
namespace PrileNia.VRHub.Client.Network.SecureTcpClient
{
    using PrileNia.VRHub.Client.Network.TcpClient;

    using System;

    public class SecureTcpClientException : TcpClientException
    {
        public SecureTcpClientException()
        {
        }

        public SecureTcpClientException(string message) : base(message)
        {
        }

        public SecureTcpClientException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
