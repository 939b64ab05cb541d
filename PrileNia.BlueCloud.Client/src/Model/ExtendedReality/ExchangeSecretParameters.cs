using PrileNia.VRHub.Client.Utilities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace PrileNia.BlueCloud.Client.Model.ExtendedReality
{
	/// <summary>
	/// Represents the parameters used for establishing a secure connection to a service instance.
	/// </summary>
	public class ExchangeSecretParameters
	{
		/// <summary>
		/// A dictionary of attributes associated with the secret.
		/// </summary>
		private Dictionary<String, String> attributes = new Dictionary<String, String>();
		/// <summary>
		/// Unlike most requests here, this class's only content is its serialized "attributes" map.
		/// </summary>
		[JsonProperty("attributes")]
		public System.Collections.Generic.Dictionary<String, String> Attributes
		{
			get { return attributes; }
			set { this.attributes = value; }
		}

		#region Constructor
		///<summary>
		/// Constructor restrictions based on builder implementation
		///</summary>
		private ExchangeSecretParameters(Builder builder)
		{
		}
		#endregion
		#region NewExchangeSecretParameters builder
		/// <summary>
		/// Instantiates builder for the parameters used for establishing a secure connection to a service instance.
		/// </summary>
		/// <returns>builder</returns>
		public static Builder NewExchangeSecretParameters()
		{
			return new Builder();
		}

		///<summary>
		/// Builder for establishing a secure connection to a service instance.
		///</summary>
		public class Builder
		{
			internal Builder() { }

			/// <summary>
			/// Executes the builder and creates the ExchangeSecretParameters object.
			/// </summary>
			public ExchangeSecretParameters Build()
			{
				// Build takes no inputs, so each call returns a new, independent object.
				return new ExchangeSecretParameters(this);
			}
		}
		#endregion
	}
}
