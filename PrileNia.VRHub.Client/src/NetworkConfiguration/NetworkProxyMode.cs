/*
 * Selects how a proxy is set: none, manually, or from the system.
 */
namespace PrileNia.VRHub.Client.NetworkConfiguration
{
	public enum NetworkProxyMode
	{
		NONE,

		MANUAL,

		SYSTEM
	}
}
