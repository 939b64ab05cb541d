using PrileNia.VRHub.Client.Utilities;
using System;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model.ExtendedReality
{
	/// <summary>
	/// Represents the metrics for an individual connection.
	/// </summary>
	public class ConnectionMetric
	{
		/// <summary>
		/// The smoothed latency of the last several time sync polls.
		/// </summary>
		private System.Nullable<Int32> smoothedLatency;
		/// <summary>
		/// Nullable so a connection with no time sync polls yet can report no latency; ToString
		/// leaves it out when null.
		/// </summary>
		public System.Nullable<Int32> SmoothedLatency
		{
			get { return smoothedLatency; }
			set { this.smoothedLatency = value; }
		}

		/// <summary>
		/// The client clock in milliseconds that was stored at the time
		/// of the first time sync poll.
		/// </summary>
		private System.Nullable<Int64> clientClock;
		/// <summary>
		/// Nullable like SmoothedLatency, and left out of ToString when null.
		/// </summary>
		public System.Nullable<Int64> ClientClock
		{
			get { return clientClock; }
			set { this.clientClock = value; }
		}

		/// <summary>
		/// The total number of events that are being processed by this client per second. Since the client can batch events together in order
		/// to increase ingest performance, this metric represents the total number of times a socket was written to by the client (as opposed to
		/// the getTotalOutgoingEvents metric which represents the total number of events given by the application to the framework).
		/// </summary>
		private Int32 avgEventsPerSecond;
		/// <summary>
		/// Not nullable, so a missing value reads as zero and cannot be told apart from a real
		/// zero.
		/// </summary>
		public System.Int32 AvgEventsPerSecond
		{
			get { return avgEventsPerSecond; }
			set { this.avgEventsPerSecond = value; }
		}

		/// <summary>
		/// The average number of events that have been batched together since the start up of the client.
		/// </summary>
		private Int32 eventsBatchingSize;
		public System.Int32 EventsBatchingSize
		{
			get { return eventsBatchingSize; }
			set { this.eventsBatchingSize = value; }
		}

		/// <summary>
		/// The total number of events received by the application.
		/// </summary>
		private Int32 totalIncomingEvents;
		public System.Int32 TotalIncomingEvents
		{
			get { return totalIncomingEvents; }
			set { this.totalIncomingEvents = value; }
		}

		/// <summary>
		/// The total number of events sent from the application. This does not necessarily mean the number of events received by the server as dropped
		/// events can occur due to other factors.
		/// </summary>
		private Int32 totalOutgoingEvents;
		public System.Int32 TotalOutgoingEvents
		{
			get { return totalOutgoingEvents; }
			set { this.totalOutgoingEvents = value; }
		}

		/// <summary>
		/// The total number of events dropped as a result of the socket being closed in the middle of being sent over the network to the server.
		/// </summary>
		private Int32 totalIncomingEventsDropped;
		public System.Int32 TotalIncomingEventsDropped
		{
			get { return totalIncomingEventsDropped; }
			set { this.totalIncomingEventsDropped = value; }
		}

		/// <summary>
		/// The total number of events dropped as a result of the socket being closed in the middle of being sent over the network to the server.
		/// </summary>
		private Int32 totalOutgoingEventsDropped;
		public System.Int32 TotalOutgoingEventsDropped
		{
			get { return totalOutgoingEventsDropped; }
			set { this.totalOutgoingEventsDropped = value; }
		}

		/// <summary>
		/// The total number bytes read by this client since startup. Only incoming application data is included in this metric (i.e., low level TCP/IP is not included).
		/// </summary>
		private long totalBytesRead;
		/// <summary>
		/// Stored as Int64 because byte totals since startup can pass Int32.MaxValue; event counts
		/// stay Int32.
		/// </summary>
		public System.Int64 TotalBytesRead
		{
			get { return totalBytesRead; }
			set { this.totalBytesRead = value; }
		}

		/// <summary>
		/// The total number bytes written by this client since startup. Only outgoing application data is included in this metric (i.e., low level TCP/IP is not included).
		/// </summary>
		private long totalBytesWritten;
		public System.Int64 TotalBytesWritten
		{
			get { return totalBytesWritten; }
			set { this.totalBytesWritten = value; }
		}

		/// <summary>
		/// Returns a string representation for this request object.
		/// Sensitive information is redacted.
		/// </summary>
		/// <returns>A string representation of this request object.</returns>
		public override System.String ToString()
		{
			var sb = new StringBuilder();
			sb.Append(GetType().FullName + "[");
			// The optional fields come first and each adds its own trailing comma, so the output
			// never holds an empty "X=," slot.
			if (SmoothedLatency != null)
			{
				StringUtil.Append(sb, "SmoothedLatency", SmoothedLatency.Value).Append(",");
			}
			if (ClientClock != null)
			{
				StringUtil.Append(sb, "ClientClock", ClientClock.Value).Append(",");
			}
			StringUtil.Append(sb, "AvgEventsPerSecond", AvgEventsPerSecond).Append(",");
			StringUtil.Append(sb, "EventsBatchingSize", EventsBatchingSize).Append(",");
			StringUtil.Append(sb, "TotalIncomingEvents", TotalIncomingEvents).Append(",");
			StringUtil.Append(sb, "TotalOutgoingEvents", TotalOutgoingEvents).Append(",");
			StringUtil.Append(sb, "TotalIncomingEventsDropped", TotalIncomingEventsDropped).Append(",");
			StringUtil.Append(sb, "TotalOutgoingEventsDropped", TotalOutgoingEventsDropped).Append(",");
			StringUtil.Append(sb, "TotalBytesRead", TotalBytesRead).Append(",");
			// The last field has no comma, which keeps the list well formed whether or not the
			// optional fields were printed.
			StringUtil.Append(sb, "TotalBytesWritten", TotalBytesWritten);
			sb.Append("]");
			return sb.ToString();
		}
	}
}
