/*
 * Event categories; Event.Type picks the most specific id present, component first.
 */
namespace PrileNia.VRHub.Client.EventModel
{
	public enum EventType
	{
		SYSTEM,
		WORLD,
		ENTITY,
		COMPONENT
	}
}
