using PrileNia.VRHub.Client.Utilities;
using Newtonsoft.Json;
using System;

namespace PrileNia.BlueCloud.Client.Model.ExtendedReality
{
	/// <summary>
	/// Represents the parameters used for discovering a service.
	/// </summary>
	public class DiscoverServiceParameters
	{
		private String instanceName;
		private String instanceType;

		#region Constructor
		///<summary>
		/// Constructor restrictions based on builder implementation
		///</summary>
		private DiscoverServiceParameters(Builder builder)
		{
			this.instanceName = builder.instanceName;
			this.instanceType = builder.instanceType;
		}
		#endregion

		#region Parameters
		/// <summary>
		/// Both discovery keys are excluded from the JSON body.
		/// </summary>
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
			// Both fields always print, in a fixed order, even when null.
			StringUtil.Append(sb, "InstanceName", InstanceName).Append(",");
			StringUtil.Append(sb, "InstanceType", InstanceType);
			sb.Append("]");
			return sb.ToString();
		}
		#endregion

		#region NewDiscoverServiceParameters builder
		/// <summary>
		/// Instantiates builder for the parameters used for discovering a service.
		/// </summary>
		/// <returns>builder</returns>
		public static Builder NewDiscoverServiceParameters()
		{
			return new Builder();
		}

		///<summary>
		/// Fluent builder for discovering a service. Provided for ease-of-use
		/// in browsing the available options, and assists in creating parameters
		/// correctly.
		///</summary>
		public class Builder
		{
			internal String instanceName;
			internal String instanceType;

			/// <summary>
			/// Builders can only be created through NewDiscoverServiceParameters.
			/// </summary>
			internal Builder() { }

			/// <summary>
			/// The name of the service instance to be discovered.
			/// </summary>
			public Builder WithInstanceName(System.String instanceName)
			{
				this.instanceName = instanceName;
				return this;
			}

			/// <summary>
			/// The type of the service instance being discovered.
			/// </summary>
			public Builder WithInstanceType(System.String instanceType)
			{
				this.instanceType = instanceType;
				return this;
			}

			/// <summary>
			/// Executes the builder and creates the DiscoverServiceParameters
			/// object.
			/// </summary>
			public DiscoverServiceParameters Build()
			{
				// Neither value is required; both can be null.
				return new DiscoverServiceParameters(this);
			}
		}
		#endregion
	}
}
