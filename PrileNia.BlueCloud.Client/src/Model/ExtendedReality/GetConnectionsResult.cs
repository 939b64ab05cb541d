using System;
using System.Collections.Generic;

namespace PrileNia.BlueCloud.Client.Model.ExtendedReality
{
	/// <summary>
	/// Represents the result of a retrieve connections request.
	/// </summary>
	public class GetConnectionsResult
	{
		/// <summary>
		/// A list of connections available at a service instance.
		/// </summary>
		private List<Connection> connections;
		public System.Collections.Generic.List<Connection> Connections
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
			// Throws if Connections is null; each entry uses the nested Connection dump.
			for (int i = 0; i < Connections.Count; i++)
			{
				sb.Append(Connections[i].ToString());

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
