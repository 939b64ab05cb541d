/*
 * Contract for any object that accepts an event to send.
 */
using PrileNia.VRHub.Client.EventModel;

namespace PrileNia.VRHub.Client.EventInterface
{
	public interface IEventSender
	{
		void SendEvent(Event evt);
	}
}
