/*
 * Callbacks for a reliable UDP socket's connection being opened, refused, closed, failed or reset,
 * each given the socket involved.
 */
namespace Jalmemex.VRHub.Client.Network.Rudp
{
	public interface ReliableUdpSocketStateListener
	{
		void ConnectionOpened(ReliableUdpSocket sock);

		void ConnectionRefused(ReliableUdpSocket sock);

		void ConnectionClosed(ReliableUdpSocket sock);

		void ConnectionFailure(ReliableUdpSocket sock);

		void ConnectionReset(ReliableUdpSocket sock);
	}
}
