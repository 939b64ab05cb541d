using PrileNia.VRHub.Client.Utilities;
using Newtonsoft.Json;
using System;

namespace PrileNia.BlueCloud.Client.Model.ExtendedReality
{
	/// <summary>
	/// Represents the parameters used for deleting a connection at a service instance.
	/// </summary>
	public class DeleteConnectionParameters
	{
		private String serviceName;
		private String instanceName;
		private String instanceType;
		private String connectionId;

		#region Constructor
		///<summary>
		/// Constructor restrictions based on builder implementation
		///</summary>
		private DeleteConnectionParameters(Builder builder)
		{
			// The builder values are copied once; setters afterward change only this object.
			this.serviceName = builder.serviceName;
			this.instanceName = builder.instanceName;
			this.instanceType = builder.instanceType;
			this.connectionId = builder.connectionId;
		}
		#endregion

		#region Parameters
		/// <summary>
		/// All four values are excluded from the JSON body, so they must be carried outside it to
		/// identify the connection.
		/// </summary>
		[JsonIgnore]
		public System.String ServiceName
		{
			get { return serviceName; }
			set { this.serviceName = value; }
		}

		[JsonIgnore]
		public System.String InstanceName
		{
			get { return instanceName; }
			set { this.instanceName = value; }
		}

		/// <summary>
		/// Needed only when two instances share a name; it may stay null.
		/// </summary>
		[JsonIgnore]
		public System.String InstanceType
		{
			get { return instanceType; }
			set { this.instanceType = value; }
		}

		[JsonIgnore]
		public System.String ConnectionId
		{
			get { return connectionId; }
			set { this.connectionId = value; }
		}
		#endregion

		#region Methods
		/// <summary>
		/// Returns a string representation for this request object.
		/// Sensitive information is redacted.
		/// </summary>
		/// <returns>A string representation of this request object.</returns>
		public override System.String ToString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append(this.GetType().FullName + "[");
			// Null values are still printed, so the four fields always appear in the same order.
			StringUtil.Append(sb, "ServiceName", ServiceName).Append(",");
			StringUtil.Append(sb, "InstanceName", InstanceName).Append(",");
			StringUtil.Append(sb, "InstanceType", InstanceType).Append(",");
			StringUtil.Append(sb, "ConnectionId", ConnectionId);
			sb.Append("]");
			return sb.ToString();
		}
		#endregion

		#region NewDeleteConnectionParameters builder
		/// <summary>
		/// Instantiates builder for the parameters used for deleting a connection at
		/// a service instance.
		/// </summary>
		/// <returns>builder</returns>
		public static Builder NewDeleteConnectionParameters()
		{
			return new Builder();
		}

		///<summary>
		/// Fluent builder for deleting a connection at a service instance. Provided
		/// for ease-of-use in browsing the available options, and assists in creating
		/// parameters correctly.
		///</summary>
		public class Builder
		{
			internal String serviceName;
			internal String instanceName;
			internal String instanceType;
			internal String connectionId;

			/// <summary>
			/// Builders are made only through NewDeleteConnectionParameters.
			/// </summary>
			internal Builder() { }

			/// <summary>
			/// The name of the service.
			/// </summary>
			public Builder WithServiceName(System.String serviceName)
			{
				this.serviceName = serviceName;
				return this;
			}

			/// <summary>
			/// The name of the service instance.
			/// </summary>
			public Builder WithInstanceName(System.String instanceName)
			{
				this.instanceName = instanceName;
				return this;
			}

			/// <summary>
			/// The type of the service instance, if there is a naming conflict.
			/// </summary>
			public Builder WithInstanceType(System.String instanceType)
			{
				this.instanceType = instanceType;
				return this;
			}

			/// <summary>
			/// The id of the connection to be deleted.
			/// </summary>
			public Builder WithConnectionId(System.String connectionId)
			{
				this.connectionId = connectionId;
				return this;
			}

			/// <summary>
			/// Executes the builder and creates the DeleteConnectionParameters
			/// object.
			/// </summary>
			public DeleteConnectionParameters Build()
			{
				// No field is required or checked here; a missing connection id passes through.
				return new DeleteConnectionParameters(this);
			}
		}
		#endregion
	}
}
