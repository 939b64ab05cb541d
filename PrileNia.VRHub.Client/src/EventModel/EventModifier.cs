namespace PrileNia.VRHub.Client.EventModel
{
	/// <summary>
	/// The event modifier is used to influence the distribution of an event or to enforce quality of service (QOS).
	/// </summary>
	public enum EventModifier
	{
		/// <summary>
		/// <para>Volatile events are neither persisted by VR Hub nor are worlds and entities resyncs possible. Typically when a volatile events makes it's way from A to B and if B is actually to slow to handle it, the event will be enqueued
		/// at the inbox of B and no harm is done from A to B. If the inbox of B is full, A will receive an error message.</para>
		/// 
		/// <para>A volatile event is implicitly a transient event and is stored to the event log. That means, volatile events are logged but 
		/// not persisted in the VR Hub database. The overhead is just the time it takes VR Hub to guarantee delivery of the message
		/// to all entities.</para>
		/// </summary>
		VOLATILE,

		/// <summary>
		/// <para>A transient event is stored to the event log. That means, transient events are logged but not persisted in the VR Hub database. 
		/// Typically in distributed spaces there are events that are influencing the whole VR for a particular short period of time, e.g.
		/// "mining" events in "World of Warcraft" or a bullet gets shot.</para>
		/// 
		/// <para>A transient 
		/// event has an event time budget which is constraint by server and the event sending users.
		/// Within such a time budget, e.g. 50ms or 500ms, the event is expected to be received by the
		/// users' Hubs. If not received within the time budget, an event failure is logged and no delivery is guaranteed.
		/// That is also the difference to a volatile event: A transient event is not during the whole life-cycle of a process
		/// blocking the thread for processing. The guarantee only survives during the whole internal event flow of VRHub. The
		/// target components will, in real-time scenarios, hopefully receive the messages without latency.</para>
		/// </summary>
		TRANSIENT,

		/// <summary>
		/// <para>Persistent events are both logged and persisted.</para>
		/// 
		/// <para>A persistent event has an event backlog size which allows the server
		/// to buffer of up to <code>event backlog size</code> pending events in the target entities inbox. If the time is not fast enough
		/// for applying and acknowledging changes locally, it is the highest priority to wait for the user to catch up and process
		/// events in the target entities inboxes. A persistent event tries to make the delivery of the event guaranteed. 
		/// Therfore events can be stored at the server and at the
		/// clients to resync inconsistent state later on if neccessary.</para>
		/// 
		/// <para>Persistent events are persisted to secondary storage and are stored even if VR Hub gets restarted.</para>
		/// </summary>
		PERSISTENT
	}
}
