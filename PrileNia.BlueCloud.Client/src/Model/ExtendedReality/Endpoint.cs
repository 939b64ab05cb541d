using PrileNia.VRHub.Client.Utilities;
using System;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model.ExtendedReality
{
	/// <summary>
	/// One reachable address of a service instance; DiscoverServiceResult matches endpoints by
	/// Scheme or Location.
	/// </summary>
	public class Endpoint
	{
		/// <summary>
		/// Specifies the preferred connection scheme, which should
		/// be <code>service</code> for service-to-service communication,
		/// <code>http</code> for client-to-service communication, or
		/// <code>https</code> for secure client-to-service communication.
		/// The service should be <code>http</code> if it will not do
		/// <code>https</code>, e.g. when it is fronted by an SSL
		/// termination handler, or hosted behind a load balancer.
		/// </summary>
		private String scheme;
		public System.String Scheme
		{
			get { return scheme; }
			set { this.scheme = value; }
		}

		/// <summary>
		/// Specifies the publicly addressable host name of the server
		/// the service is hosted on.
		/// </summary>
		private String host;
		public System.String Host
		{
			get { return host; }
			set { this.host = value; }
		}

		/// <summary>
		/// Specifies the port number the service is hosted on.
		/// e.g. <code>8000</code>
		/// </summary>
		private Int32 port;
		/// <summary>
		/// A plain Int32 that is never range-checked, so a missing port reads as 0.
		/// </summary>
		public System.Int32 Port
		{
			get { return port; }
			set { this.port = value; }
		}

		/// <summary>
		/// Specifies the URI based on the protocol scheme, host
		/// name, and port of the address of the service. This
		/// can be used as the base url of further RESTful API
		/// calls.
		/// </summary>
		private String location;
		/// <summary>
		/// Used directly as the client connection URL, and as the key for URL overrides, so it must
		/// match exactly.
		/// </summary>
		public System.String Location
		{
			get { return location; }
			set { this.location = value; }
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
			StringUtil.Append(sb, "Scheme", Scheme).Append(",");
			StringUtil.Append(sb, "Host", Host).Append(",");
			// The port always prints, even when it is 0.
			StringUtil.Append(sb, "Port", Port).Append(",");
			StringUtil.Append(sb, "Location", Location);
			sb.Append("]");
			return sb.ToString();
		}
	}
}
