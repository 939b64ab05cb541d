using System;
using System.Collections.Generic;

namespace PrileNia.BlueCloud.Client.Model.ExtendedReality
{
	///<summary>
	/// Represents the result of a retrieve connection metrics request.
	///</summary>
	public class GetConnectionsMetricsResult
	{
		/// <summary>
		/// A list of connections available at a service instance.
		/// </summary>
		private List<Connection> connections;
		public System.Collections.Generic.List<PrileNia.BlueCloud.Client.Model.ExtendedReality.Connection> Connections
		{
			get { return connections; }
			set { this.connections = value; }
		}

		/// <summary>
		/// Returns a string representation for this request object.
		/// Sensitive information is redacted.
		/// </summary>
		/// <returns>A string representation of this request object.</returns>
		public override System.String ToString()
		{
			var sb = new System.Text.StringBuilder();
			sb.Append(GetType().FullName + "[");
			sb.Append("Connections=[");
			// Throws if Connections is null; an empty list prints as "Connections=[]".
			for (int i = 0; i < Connections.Count; i++)
			{
				sb.Append(Connections[i].ToString());

				// Puts a comma only between entries, never after the last one.
				if (i != Connections.Count - 1)
				{
					sb.Append(",");
				}
			}
			sb.Append("]");

			sb.Append("]");
			return sb.ToString();
		}
	}
}
