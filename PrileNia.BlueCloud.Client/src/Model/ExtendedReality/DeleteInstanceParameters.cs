using PrileNia.VRHub.Client.Utilities;
using Newtonsoft.Json;
using System;

namespace PrileNia.BlueCloud.Client.Model.ExtendedReality
{
	/// <summary>
	/// Represents the parameters used for deleting a service instance.
	/// </summary>
	public class DeleteInstanceParameters
	{
		private String serviceName;
		private String instanceName;
		private String instanceType;
		#region Constructor
		///<summary>
		/// Constructor restrictions based on builder implementation
		///</summary>
		private DeleteInstanceParameters(Builder builder)
		{
			this.serviceName = builder.serviceName;
			this.instanceName = builder.instanceName;
			this.instanceType = builder.instanceType;
		}
		#endregion
		#region Parameters
		/// <summary>
		/// These fields are kept out of any serialized body, which means the instance must be
		/// identified in some other part of the request.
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
		/// Optional, and used only when two instances share a name.
		/// </summary>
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
			// All three fields always print, in a fixed order, including nulls.
			StringUtil.Append(sb, "ServiceName", ServiceName).Append(",");
			StringUtil.Append(sb, "InstanceName", InstanceName).Append(",");
			StringUtil.Append(sb, "InstanceType", InstanceType);
			sb.Append("]");
			return sb.ToString();
		}
		#endregion

		#region NewDeleteInstanceParameters builder
		/// <summary>
		/// Instantiates builder for the parameters used for deleting a
		/// service instance.
		/// </summary>
		/// <returns>builder</returns>
		public static Builder NewDeleteInstanceParameters()
		{
			return new Builder();
		}

		///<summary>
		/// Fluent builder for deleteing a service instance. Provided for ease-of-use
		/// in browsing the available options, and assists in creating parameters
		/// correctly.
		///</summary>
		public class Builder
		{
			internal String serviceName;
			internal String instanceName;
			internal String instanceType;

			/// <summary>
			/// Builders can only be created through NewDeleteInstanceParameters.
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
			/// The name of the service instance to be deleted.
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
			/// Executes the builder and creates the
			/// DeleteInstanceParameters object.
			/// </summary>
			public DeleteInstanceParameters Build()
			{
				// Nothing is validated, so a null service or instance name reaches the request
				// as-is.
				return new DeleteInstanceParameters(this);
			}
		}
		#endregion

	}
}
