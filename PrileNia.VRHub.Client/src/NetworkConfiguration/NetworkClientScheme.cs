/*
 * Names the transport schemes a network client configuration can select.
 */
namespace PrileNia.VRHub.Client.NetworkConfiguration
{
	public enum NetworkClientScheme
    {
		WS_AES,
        WSS,
        RUDP_WS_AES
    }
}
