using PrileNia.VRHub.Client.Utilities;
using Newtonsoft.Json;
using System;

namespace PrileNia.BlueCloud.Client.Model.ExtendedReality
{
	///<summary>
	/// Represents the parameters used for retrieving connections.
	///</summary>
	public class GetConnectionsParameters
	{
		private String serviceName;
		/// <summary>
		/// An optional filter string that is passed through as given; this class never parses it.
		/// </summary>
		private String selectors;

		#region Constructor
		///<summary>
		/// Constructor restrictions based on builder implementation
		///</summary>
		private GetConnectionsParameters(Builder builder)
		{
			this.serviceName = builder.serviceName;
			this.selectors = builder.selectors;
		}
		#endregion

		#region Parameters
		/// <summary>
		/// Both values are kept out of the JSON body.
		/// </summary>
		[JsonIgnore]
		public System.String ServiceName
		{
			get { return serviceName; }
			set { this.serviceName = value; }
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
			// Selectors prints even when null, so the layout stays fixed.
			StringUtil.Append(sb, "ServiceName", ServiceName).Append(",");
			StringUtil.Append(sb, "Selectors", Selectors);
			sb.Append("]");
			return sb.ToString();
		}
		#endregion

		#region NewGetConnectionsParameters builder
		/// <summary>
		/// Instantiates builder for parameters used for retrieving connections.
		/// </summary>
		/// <returns>builder</returns>
		public static Builder NewGetConnectionsParameters()
		{
			return new Builder();
		}

		///<summary>
		/// Fluent builder for retrieving connections. Provided for ease-of-use
		/// in browsing the available options, and assists in creating parameters
		/// correctly.
		///</summary>
		public class Builder
		{
			internal String serviceName;
			internal String selectors;

			/// <summary>
			/// Builders can only be created through NewGetConnectionsParameters.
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
			/// (Optional) The set of optional selectors to filter connections
			/// returned by the server.
			/// </summary>
			public Builder WithSelectors(System.String selectors)
			{
				this.selectors = selectors;
				return this;
			}

			/// <summary>
			/// Executes the builder and creates the GetConnectionsParameters
			/// object.
			/// </summary>
			public GetConnectionsParameters Build()
			{
				// Only the service name is needed for a meaningful request, but nothing here
				// enforces it.
				return new GetConnectionsParameters(this);
			}
		}
		#endregion
	}
}
