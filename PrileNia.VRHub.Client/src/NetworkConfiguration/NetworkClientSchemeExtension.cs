/*
 * Converts schemes between enum and text forms and marks RUDP_WS_AES as the only UDP scheme.
 */
using System;

namespace PrileNia.VRHub.Client.NetworkConfiguration
{
    public static class NetworkClientSchemeExtension
    {
        public static bool IsUdpProtocol(this NetworkClientScheme scheme)
        {
            return scheme.Equals(NetworkClientScheme.RUDP_WS_AES);
        }

        public static string ToStringValue(this NetworkClientScheme scheme)
        {
            switch (scheme)
            {
                case NetworkClientScheme.WS_AES:
                    return "ws+aes";
                case NetworkClientScheme.WSS:
                    return "wss";
                case NetworkClientScheme.RUDP_WS_AES:
                    return "rudp+ws+aes";
            }

            // Reached for any value outside the three named members, such as an undefined numeric
            // cast.
            throw new ArgumentException("Invalid scheme " + scheme);
        }
        
        public static NetworkClientScheme ToNetworkClientScheme(this string scheme)
        {
            // Example: "ws+aes" becomes "WS_AES" and parses; an unknown name throws
            // ArgumentException.
            return (NetworkClientScheme)Enum.Parse(typeof(NetworkClientScheme), scheme.ToUpper().Replace('+', '_'));
        }
    }
}
