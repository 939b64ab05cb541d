using PrileNia.VRHub.Client.Utilities;
using Newtonsoft.Json;
using System;

namespace PrileNia.BlueCloud.Client.Model.ExtendedReality
{
	///<summary>
	/// Represents the parameters used for retrieving connection metrics.
	///</summary>
	public class GetConnectionsMetricsParameters
	{
		private String serviceName;

		#region Constructor
		///<summary>
		/// Constructor restrictions based on builder implementation
		///</summary>
		private GetConnectionsMetricsParameters(Builder builder)
		{
			this.serviceName = builder.serviceName;
		}
		#endregion

		#region Parameters
		/// <summary>
		/// Kept out of the serialized body; the service must be identified by other means.
		/// </summary>
		[JsonIgnore]
		public System.String ServiceName
		{
			get { return serviceName; }
			set { this.serviceName = value; }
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
			// The only field, so no separator follows it.
			StringUtil.Append(sb, "ServiceName", ServiceName);
			sb.Append("]");
			return sb.ToString();
		}
		#endregion

		#region NewGetConnectionsMetricsParameters builder
		/// <summary>
		/// Instantiates builder for parameters used for retrieving connection metrics.
		/// </summary>
		/// <returns>builder</returns>
		public static Builder NewGetConnectionsMetricsParameters()
		{
			return new Builder();
		}

		///<summary>
		/// Fluent builder for retrieving connection metrics. Provided for ease-of-use
		/// in browsing the available options, and assists in creating parameters
		/// correctly.
		///</summary>
		public class Builder
		{
			internal String serviceName;

			/// <summary>
			/// Builders can only be created through NewGetConnectionsMetricsParameters.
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
			/// Executes the builder and creates the
			/// GetConnectionsMetricsParameters object.
			/// </summary>
			public GetConnectionsMetricsParameters Build()
			{
				// No validation is done; a null service name passes through.
				return new GetConnectionsMetricsParameters(this);
			}
		}
		#endregion
	}
}
