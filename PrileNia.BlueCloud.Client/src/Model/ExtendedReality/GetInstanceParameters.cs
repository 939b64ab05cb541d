using PrileNia.VRHub.Client.Utilities;
using Newtonsoft.Json;
using System;

namespace PrileNia.BlueCloud.Client.Model.ExtendedReality
{
	/// <summary>
	/// Represents the parameters used for getting a service instance.
	/// </summary>
	public class GetInstanceParameters
	{
		private String serviceName;
		private String instanceName;
		private String instanceType;
		/// <summary>
		/// An optional filter for the user attributes included in the returned connections.
		/// </summary>
		private String selectors;
		#region Constructor
		///<summary>
		/// Constructor restrictions based on builder implementation
		///</summary>
		private GetInstanceParameters(Builder builder)
		{
			this.serviceName = builder.serviceName;
			this.instanceName = builder.instanceName;
			this.instanceType = builder.instanceType;
			this.selectors = builder.selectors;
		}
		#endregion
		#region Parameters
		/// <summary>
		/// All four values are kept out of the JSON body.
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

		[JsonIgnore]
		public System.String InstanceType
		{
			get { return instanceType; }
			set { this.instanceType = value; }
		}

		[JsonIgnore]
		public System.String Selectors
		{
			get { return selectors; }
			set { this.selectors = value; }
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
			// All four fields always print in a fixed order, nulls included.
			StringUtil.Append(sb, "ServiceName", ServiceName).Append(",");
			StringUtil.Append(sb, "InstanceName", InstanceName).Append(",");
			StringUtil.Append(sb, "InstanceType", InstanceType).Append(",");
			StringUtil.Append(sb, "Selectors", Selectors);
			sb.Append("]");
			return sb.ToString();
		}
		#endregion

		#region NewGetInstanceParameters builder
		/// <summary>
		/// Instantiates builder for the parameters used for getting a service instance.
		/// </summary>
		/// <returns>builder</returns>
		public static Builder NewGetInstanceParameters()
		{
			return new Builder();
		}

		///<summary>
		/// Fluent builder for getting a service instance. Provided for ease-of-use
		/// in browsing the available options, and assists in creating parameters
		/// correctly.
		///</summary>
		public class Builder
		{
			internal String serviceName;
			internal String instanceName;
			internal String instanceType;
			internal String selectors;

			/// <summary>
			/// Builders can only be created through NewGetInstanceParameters.
			/// </summary>
			internal Builder() { }

			/// <summary>
			/// The name of a supported service.
			/// </summary>
			public Builder WithServiceName(System.String serviceName)
			{
				this.serviceName = serviceName;
				return this;
			}

			/// <summary>
			/// The name of the service instance to be retrieved.
			/// </summary>
			public Builder WithInstanceName(System.String instanceName)
			{
				this.instanceName = instanceName;
				return this;
			}

			/// <summary>
			/// The type of the service instance being retrieved, if there
			/// is a naming conflict.
			/// </summary>
			public Builder WithInstanceType(System.String instanceType)
			{
				this.instanceType = instanceType;
				return this;
			}

			/// <summary>
			/// (Optional) The set of optional selectors to filter inclusion of
			/// user attributes included in the connections requested by the client.
			/// </summary>
			public Builder WithSelectors(System.String selectors)
			{
				this.selectors = selectors;
				return this;
			}

			/// <summary>
			/// Executes the builder and creates the
			/// GetInstanceParameters object.
			/// </summary>
			public GetInstanceParameters Build()
			{
				// Nothing is required; any field may be null.
				return new GetInstanceParameters(this);
			}
		}
		#endregion
	}
}
