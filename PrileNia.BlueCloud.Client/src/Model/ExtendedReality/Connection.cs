using PrileNia.VRHub.Client.Utilities;
using System;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model.ExtendedReality
{
	/// <summary>
	/// Represents a connection to a service instance.
	/// </summary>
	public class Connection
	{
		/// <summary>
		/// The connection Id
		/// </summary>
		private String id;
		public System.String Id
		{
			get { return id; }
			set { this.id = value; }
		}

		/// <summary>
		/// The user associated with the connection.
		/// </summary>
		private User user;
		public PrileNia.BlueCloud.Client.Model.ExtendedReality.User User
		{
			get { return user; }
			set { this.user = value; }
		}

		/// <summary>
		/// The metrics for the connection.
		/// </summary>
		private ConnectionMetric metric;
		public PrileNia.BlueCloud.Client.Model.ExtendedReality.ConnectionMetric Metric
		{
			get { return metric; }
			set { this.metric = value; }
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
			StringUtil.Append(sb, "Id", Id);
			// User and Metric are optional; each adds its leading comma only when present, so a
			// bare connection prints as just its Id.
			if (this.User != null)
			{
				sb.Append(",");
				StringUtil.Append(sb, "User", this.User.ToString());
			}
			if (Metric != null)
			{
				sb.Append(",");
				// Nests the metric's full dump, including its type name, inside this one.
				StringUtil.Append(sb, "Metric", Metric.ToString());
			}
			sb.Append("]");
			return sb.ToString();
		}
	}
}
