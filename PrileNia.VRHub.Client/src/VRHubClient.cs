using PrileNia.VRHub.Client.EventInterface;
using PrileNia.VRHub.Client.EventModel;
using PrileNia.VRHub.Client.Network;
using System.Collections.Generic;
using EventHandler = PrileNia.VRHub.Client.EventInterface.EventHandler;

namespace PrileNia.VRHub.Client
{
	/// <summary>
	/// One hub connection as an event source. Sent events are written with EventEncoding and
	/// flushed, one by one; events sent before the WebSocket upgrade is done are held back and
	/// written, in order, once it is. Received events are raised on the connection's thread.
	/// </summary>
	public class VRHubClient : IEventSource
	{
		private readonly object sendLock = new object();

		private readonly List<Event> heldBackEvents = new List<Event>();

		private INetworkConnection connection;

		public event EventHandler EventReceived;

		public void SendEvent(Event evt)
		{
			lock (sendLock)
			{
				if (connection == null)
				{
					heldBackEvents.Add(evt);
					return;
				}
				Write(evt);
			}
		}

		/// <summary>
		/// Connection handler of the WebSocket client: sends the held-back events, then reads
		/// events until the stream ends or fails; the connection ends when this returns.
		/// </summary>
		internal void HandleConnection(object sender, INetworkConnection connection)
		{
			lock (sendLock)
			{
				this.connection = connection;
				foreach (Event evt in heldBackEvents)
				{
					Write(evt);
				}
				heldBackEvents.Clear();
			}

			Event received;
			while ((received = connection.Read(() => EventEncoding.Read(connection.Stream))) != null)
			{
				if (EventReceived != null)
				{
					EventReceived(this, received);
				}
			}
		}

		private void Write(Event evt)
		{
			connection.Write(() =>
			{
				EventEncoding.Write(connection.Stream, evt);
				connection.Stream.Flush();
			});
		}
	}
}
