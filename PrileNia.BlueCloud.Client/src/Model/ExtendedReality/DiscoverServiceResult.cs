using PrileNia.VRHub.Client.NetworkConfiguration;
using PrileNia.VRHub.Client.Utilities;
using System;
using System.Collections.Generic;

namespace PrileNia.BlueCloud.Client.Model.ExtendedReality
{
	/// <summary>
	/// The resource returned when discovering a service request.
	/// </summary>
	public class DiscoverServiceResult
	{
		/// <summary>
		/// A unique identifier for a class of services which can support
		/// one or more instances.
		/// </summary>
		private String name;
		public System.String Name
		{
			get { return name; }
			set { this.name = value; }
		}

		/// <summary>
		/// The location of the resource, specified as a URL path.
		/// </summary>
		private String location;
		public System.String Location
		{
			get { return location; }
			set { this.location = value; }
		}

		/// <summary>
		/// A unique identifier for the instance of a service class.
		/// </summary>
		private String instanceName;
		public System.String InstanceName
		{
			get { return instanceName; }
			set { this.instanceName = value; }
		}

		/// <summary>
		/// An optional unique identifier for the type of the service.
		/// It can be used to differentiate a service instance if there
		/// is a naming conflict.
		/// </summary>
		private String instanceType;
		public System.String InstanceType
		{
			get { return instanceType; }
			set { this.instanceType = value; }
		}

		/// <summary>
		/// The list of supported endpoints for this service instance.
		/// </summary>
		private List<Endpoint> endpoints;
		public System.Collections.Generic.List<Endpoint> Endpoints
		{
			get { return endpoints; }
			set { this.endpoints = value; }
		}

		/// <summary>
		/// Finds the endpoint of the service instance for the specified scheme,
		/// throws ArgumentException if the scheme is not found.
		/// </summary>
		public Endpoint FindEndpointByScheme(String scheme)
		{
			// Returns the first endpoint that matches with case-sensitive ordinal equality; a null
			// endpoint list or a null scheme throws NullReferenceException rather than
			// ArgumentException.
			foreach (Endpoint endpoint in endpoints)
			{
				if (scheme.Equals(endpoint.Scheme))
				{
					return endpoint;
				}
			}
			throw new ArgumentException("Scheme not supported: " + scheme);
		}

		/// <summary>
		/// Finds the endpoint of the service instance for the specified location,
		/// throws ArgumentException if the location is not found.
		/// </summary>
		public Endpoint FindEndpointByLocation(String location)
		{
			// Same first-match rule as FindEndpointByScheme, comparing against the exact Location
			// string.
			foreach (Endpoint endpoint in endpoints)
			{
				if (location.Equals(endpoint.Location))
				{
					return endpoint;
				}
			}
			throw new ArgumentException("Location not found: " + location);
		}

		/// <summary>
		/// Builds client instance parameters based on service name, instance name/type, and
		/// the scheme configured for this instance.
		/// </summary>
		public ClientInstanceParameters.Builder GetClientInstanceParameters()
		{
			return GetClientInstanceParameters(NetworkConfigurationManager.Client.GetInstanceScheme(instanceName, instanceType));
		}

		/// <summary>
		/// Builds client instance parameters based on service name, instance name/type, and scheme.
		/// If the scheme is unspecified, the scheme configured for this instance is used.
		/// </summary>
		public ClientInstanceParameters.Builder GetClientInstanceParameters(String scheme)
		{
			// A null scheme falls back to the configured instance scheme. If that lookup returns
			// null, the two overloads call each other until the stack overflows.
			if (scheme == null)
			{
				return GetClientInstanceParameters();
			}

			return GetClientInstanceParameters(FindEndpointByScheme(scheme));
		}

		/// <summary>
		/// Builds client instance parameters based on service name, instance name/type, and scheme.
		/// </summary>
		public ClientInstanceParameters.Builder GetClientInstanceParameters(NetworkClientScheme scheme)
		{
			return GetClientInstanceParameters(scheme.ToStringValue());
		}

		/// <summary>
		/// Builds client instance parameters based on service name, instance name/type, and endpoint.
		/// </summary>
		public ClientInstanceParameters.Builder GetClientInstanceParameters(Endpoint endpoint)
		{
			ClientInstanceParameters.Builder builder = ClientInstanceParameters.NewClientInstanceParameters();

			// Forms a composite name such as "svc::type@inst"; a null instanceType leaves
			// "svc::@inst".
			builder.WithName(name + "::" + instanceType + "@" + instanceName);
			builder.WithScheme(endpoint.Scheme);
			builder.WithConnectionUrl(endpoint.Location);
			builder.WithServiceName(name);
			builder.WithInstanceName(instanceName);
			builder.WithInstanceType(instanceType);

			return builder;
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
			StringUtil.Append(sb, "Name", Name).Append(",");
			StringUtil.Append(sb, "Location", Location).Append(",");

			sb.Append("Endpoints=[");
			// Endpoints not given read as none. InstanceName and InstanceType are left out of this
			// dump.
			for (int i = 0; i < Endpoints?.Count; i++)
			{
				sb.Append(Endpoints[i].ToString());

				if (i != Endpoints.Count - 1)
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
