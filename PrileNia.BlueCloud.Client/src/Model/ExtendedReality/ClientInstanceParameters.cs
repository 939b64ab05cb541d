using PrileNia.VRHub.Client.NetworkConfiguration;
using PrileNia.VRHub.Client.Utilities;
using System;
using System.Collections.Generic;

namespace PrileNia.BlueCloud.Client.Model.ExtendedReality
{
	/// <summary>
	/// Represents the parameters used for creating a service client.
	/// </summary>
	public class ClientInstanceParameters
	{
		private String name;
		private String scheme;
		private String connectionUrl;
		private String serviceName;
		private String instanceName;
		private String instanceType;
		private Dictionary<String, String> parameters;
		/// <summary>
		/// Used by GetParameter to turn the stored string back into the requested type.
		/// </summary>
		private TypeConverter typeConverter = new BasicTypeConverter();

		#region Constructor
		///<summary>
		/// Constructor restrictions based on builder implementation
		///</summary>
		internal ClientInstanceParameters(Builder builder)
		{
			this.name = builder.name;
			this.scheme = builder.scheme;
			// An override map keyed by the original URL replaces it here, so the override must
			// match the builder's URL exactly. A null connectionUrl with a non-null map makes
			// ContainsKey throw.
			if (builder.overrideConnectionUrls != null && builder.overrideConnectionUrls.ContainsKey(builder.connectionUrl))
			{
				this.connectionUrl = builder.overrideConnectionUrls[builder.connectionUrl];
			}
			else
			{
				this.connectionUrl = builder.connectionUrl;
			}
			this.serviceName = builder.serviceName;
			this.instanceName = builder.instanceName;
			this.instanceType = builder.instanceType;
			// The builder's dictionary is shared rather than copied, so later WithParameter calls
			// on the same builder also change this object.
			this.parameters = builder.parameters;
		}
		#endregion

		#region Parameters
		public System.String Name
		{
			get { return name; }
			set { this.name = value; }
		}

		public System.String Scheme
		{
			get { return scheme; }
			set { this.scheme = value; }
		}

		public System.String ConnectionUrl
		{
			get { return connectionUrl; }
			set { this.connectionUrl = value; }
		}

		public System.String ServiceName
		{
			get { return serviceName; }
			set { this.serviceName = value; }
		}

		public System.String InstanceName
		{
			get { return instanceName; }
			set { this.instanceName = value; }
		}

		public System.String InstanceType
		{
			get { return instanceType; }
			set { this.instanceType = value; }
		}

		public System.Collections.Generic.Dictionary<String, String> Parameters
		{
			get { return parameters; }
			set { this.parameters = value; }
		}
		#endregion

		#region Methods
		public Boolean ContainsParameter(String parameterName)
		{
			// Throws if Parameters was set to null; check this before GetParameter, because the
			// indexer there throws on a missing key.
			return parameters.ContainsKey(parameterName);
		}

		public T GetParameter<T>(String parameterName)
		{
			// Values are stored as strings, so each read converts again, e.g. "42" read as Int32
			// gives 42.
			return typeConverter.Convert<T>(parameters[parameterName], typeof(T));
		}
		#endregion

		#region NewClientInstanceParameters builder
		/// <summary>
		/// Instantiates builder for the parameters used for creating a service client.
		/// </summary>
		/// <returns>builder</returns>
		public static Builder NewClientInstanceParameters()
		{
			return new Builder();
		}

		///<summary>
		/// Fluent builder for creating a service client. Provided for ease-of-use
		/// in browsing the available options, and assists in creating parameters
		/// correctly.
		///</summary>
		public class Builder
		{
			internal String name;
			internal String scheme;
			internal String connectionUrl;
			/// <summary>
			/// Null means no overrides; the constructor checks for null before using it.
			/// </summary>
			internal Dictionary<String, String> overrideConnectionUrls = null;
			internal String serviceName;
			internal String instanceName;
			internal String instanceType;
			private TypeConverter typeConverter = new BasicTypeConverter();
			internal Dictionary<String, String> parameters = new Dictionary<String, String>();

			internal Builder() { }

			/// <summary>
			/// The name of the client connection. This is often unique per-client when using
			/// the internals of the platform framework.
			/// </summary>
			/// <returns>This builder instance.</returns>
			public Builder WithName(System.String name)
			{
				this.name = name;
				return this;
			}

			/// <summary>
			/// The client scheme for the connection.
			/// </summary>
			/// <returns>This builder instance.</returns>
			public Builder WithScheme(String scheme)
			{
				this.scheme = scheme;
				return this;
			}

			/// <summary>
			/// The connection URL for the client connection, specified as a
			/// URL path containing scheme, host, port, and any relavant path
			/// components. (e.g. 'http://localhost:8080/basePath')
			/// </summary>
			/// <returns>This builder instance.</returns>
			public Builder WithConnectionUrl(String connectionUrl)
			{
				this.connectionUrl = connectionUrl;
				return this;
			}

			/// <summary>
			/// The connection URLs for the client connection, specified as a
			/// URL path containing scheme, host, port, and any relevant path
			/// components. (e.g. 'http://localhost:8080/basePath')
			/// </summary>
			/// <returns>This builder instance.</returns>
			public Builder WithOverrideConnectionUrls(Dictionary<String, String> overrideConnectionUrls)
			{
				this.overrideConnectionUrls = overrideConnectionUrls;
				return this;
			}

			/// <summary>
			/// The name of the service being invoked.
			/// </summary>
			/// <returns>This builder instance.</returns>
			public Builder WithServiceName(String serviceName)
			{
				this.serviceName = serviceName;
				return this;
			}

			/// <summary>
			/// The name of the service instance being invoked.
			/// </summary>
			/// <returns>This builder instance.</returns>
			public Builder WithInstanceName(String instanceName)
			{
				this.instanceName = instanceName;
				return this;
			}

			/// <summary>
			/// The type of the service instance being invoked, if there is a naming
			/// conflict.
			/// </summary>
			/// <returns>This builder instance.</returns>
			public Builder WithInstanceType(String instanceType)
			{
				this.instanceType = instanceType;
				return this;
			}

			/// <summary>
			/// Generic property for configuring client parameters.
			/// </summary>
			/// <remarks>If parameters with duplicate property names already exist in the parameter list, the new property will overwrite the existing parameter.</remarks>
			/// <param name="parameterName">The name of the property.</param>
			/// <param name="value">The value of the property.</param>
			public Builder WithParameter<T>(String parameterName, T value)
			{
				// The remove is not needed for the indexer assignment below to replace an existing
				// key; later values win either way.
				if (parameters.ContainsKey(parameterName))
				{
					parameters.Remove(parameterName);
				}
				// Every value is converted to a string when stored and converted back on read.
				parameters[parameterName] = typeConverter.Convert<String>(value, typeof(String));
				return this;
			}

			/// <summary>
			/// Executes the builder and creates the ClientInstanceParameters object.
			/// </summary>
			public ClientInstanceParameters Build()
			{
				// Each Build call shares this builder's parameter dictionary with the object it
				// returns.
				return new ClientInstanceParameters(this);
			}
		}
		#endregion

	}
}
