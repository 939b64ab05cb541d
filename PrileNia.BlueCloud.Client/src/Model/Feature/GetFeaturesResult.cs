using System;
using System.Collections.Generic;

namespace PrileNia.BlueCloud.Client.Model.Feature
{
	/// <summary>
	/// The resource returned when getting a features request.
	/// </summary>
	public class GetFeaturesResult
	{
		/// <summary>
		/// The dictionary of features and their associated states.
		/// </summary>
		private Dictionary<string, Feature> features = new Dictionary<string, Feature>();
		/// <summary>
		/// Starts as an empty dictionary, but the setter accepts null, and ToString would then
		/// throw when it enumerates.
		/// </summary>
		public System.Collections.Generic.Dictionary<string, Feature> Features
		{
			get { return features; }
			set { this.features = value; }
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

			sb.Append("Features=[");
			int i = 0;
			// Each entry prints as key=Enabled, with a comma only between entries, e.g.
			// "Features=[a=True,b=False]"; a null Feature value would throw here.
			foreach (var pair in features)
			{
				sb.Append(pair.Key);
				sb.Append('=');
				sb.Append(pair.Value.Enabled);

				if (i != features.Count - 1)
				{
					sb.Append(",");
				}

				i++;
			}
			sb.Append("]");

			sb.Append("]");
			return sb.ToString();
		}

		/// <summary>
		/// Message body for an individual feature.
		/// </summary>
		public class Feature
		{
			/// <summary>
			/// Whether or not the feature is enabled.
			/// </summary>
			private bool enabled;
			public bool Enabled
			{
				get { return enabled; }
				set { this.enabled = value; }
			}
		}
	}
}
