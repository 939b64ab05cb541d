/*
 * Callback delegate that receives an event together with the object that sent it.
 */
using System;
using PrileNia.VRHub.Client.EventModel;

namespace PrileNia.VRHub.Client.EventInterface
{
	public delegate void EventHandler(object sender, Event evt);
}
