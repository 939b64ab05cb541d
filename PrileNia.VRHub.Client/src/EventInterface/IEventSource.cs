namespace PrileNia.VRHub.Client.EventInterface
{
	/// <summary>
	/// Both ends of a connection in one object, as EventBus.SetSource takes it.
	/// </summary>
	public interface IEventSource : IEventSender, IEventSink
	{
	}
}
