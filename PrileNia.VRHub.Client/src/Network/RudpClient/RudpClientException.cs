/*
 * Exception type for the Rudp client, passing an optional message and inner cause straight to
 * System.Exception.
 */
namespace PrileNia.VRHub.Client.Network.RudpClient
{
    using System;

    public class RudpClientException : Exception
    {
        public RudpClientException()
        {
        }

        public RudpClientException(string message) : base(message)
        {
        }

        /// <summary>
        /// Keeps the causing exception available as InnerException.
        /// </summary>
        public RudpClientException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
