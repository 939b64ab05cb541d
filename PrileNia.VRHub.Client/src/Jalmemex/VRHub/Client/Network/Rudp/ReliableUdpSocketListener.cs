/*
 * Callbacks for each packet sent, retransmitted, or received in or out of order.
 */
namespace Jalmemex.VRHub.Client.Network.Rudp
{
	public interface ReliableUdpSocketListener
	{
		void PacketSent();

		void PacketRetransmitted();

		void PacketReceivedInOrder();

		void PacketReceivedOutOfOrder();
	}
}
