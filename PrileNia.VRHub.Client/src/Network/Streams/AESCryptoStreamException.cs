using System;

namespace PrileNia.VRHub.Client.Network.Streams
{
    /// <summary>
    /// An AES frame that cannot be read: too long, or the stream ended inside it.
    /// </summary>
    public class AESCryptoStreamException : Exception
    {
        public AESCryptoStreamException(string message) : base(message)
        {
        }
    }
}
