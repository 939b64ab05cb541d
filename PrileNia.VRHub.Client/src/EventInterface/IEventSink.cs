/*
 * Contract that notifies subscribers through EventReceived whenever an event comes in.
 */
using System;
using PrileNia.VRHub.Client.EventModel;

namespace PrileNia.VRHub.Client.EventInterface
{
	public interface IEventSink
	{
		event EventHandler EventReceived;
	}
}
