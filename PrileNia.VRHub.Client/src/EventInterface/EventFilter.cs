/*
 * Delegate that takes an event and returns a boolean verdict on it.
 */
using PrileNia.VRHub.Client.EventModel;

namespace PrileNia.VRHub.Client.EventInterface
{
	public delegate bool EventFilter(Event evt);
}
