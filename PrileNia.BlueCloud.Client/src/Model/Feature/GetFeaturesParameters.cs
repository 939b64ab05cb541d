using PrileNia.VRHub.Client.Utilities;
using Newtonsoft.Json;
using System;

namespace PrileNia.BlueCloud.Client.Model.Feature
{
	/// <summary>
	/// Represents the parameters used for retrieving features from a cloud service.
	/// </summary>
	public class GetFeaturesParameters
	{
		/// <summary>
		/// The only value this request carries; it is not validated here, so a null name passes
		/// through Build unchanged.
		/// </summary>
		private String featureGroupName;

		#region Constructor
		///<summary>
		/// Constructor restrictions based on builder implementation
		///</summary>
		private GetFeaturesParameters(Builder builder)
		{
			this.featureGroupName = builder.featureGroupName;
		}
		#endregion

		#region Parameters
		/// <summary>
		/// Marked JsonIgnore so the group name is never written into a serialized request body; the
		/// caller must carry it some other way.
		/// </summary>
		[JsonIgnore]
		public System.String FeatureGroupName
		{
			get { return featureGroupName; }
			set { this.featureGroupName = value; }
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
			StringUtil.Append(sb, "FeatureGroupName", FeatureGroupName);
			sb.Append("]");
			return sb.ToString();
		}
		#endregion

		#region NewGetFeaturesParameters builder
		/// <summary>
		/// Instantiates builder for parameters for retrieving features.
		/// </summary>
		/// <returns>builder</returns>
		public static Builder NewGetFeaturesParameters()
		{
			return new Builder();
		}

		///<summary>
		/// Builder for retrieving features.
		///</summary>
		public class Builder
		{
			internal String featureGroupName;

			/// <summary>
			/// The internal constructor forces callers through NewGetFeaturesParameters rather than
			/// creating builders directly.
			/// </summary>
			internal Builder() { }

			/// <summary>
			/// The name of the feature grouping to apply.
			/// </summary>
			public Builder WithFeatureGroupName(System.String featureGroupName)
			{
				this.featureGroupName = featureGroupName;
				return this;
			}

			/// <summary>
			/// Executes the builder and creates a GetFeaturesParameters object.
			/// </summary>
			public GetFeaturesParameters Build()
			{
				// Build copies the current field value, so later builder calls do not affect a
				// parameters object already built.
				return new GetFeaturesParameters(this);
			}
		}
		#endregion
	}
}
