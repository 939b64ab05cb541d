using PrileNia.VRHub.Client.Utilities;
using Newtonsoft.Json;
using System;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model.Config
{
    /// <summary>
    /// Generated annotated bindable interface. 
    /// </summary>
    public class GetApplicationConfigParameters
    {
        private string name;
        
        /// <summary>
        /// Private constructor taking the builder instance.
        /// </summary>
        /// <param name="builder">Builder instance.</param>
        private GetApplicationConfigParameters(Builder builder)
        {
            // The name is copied once from the builder.
            this.name = builder.name;
        }
        
        /// <summary>
        /// name (optional)
        /// </summary>
        [JsonIgnore]
        public string Name
        {
            // JsonIgnore keeps the name out of any JSON body built from this object.
            get { return this.name; }
            set { this.name = value; }
        }

        /// <summary>
        /// Return the string presentation.
        /// </summary>
        /// <returns>String presentation.</returns>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append(GetType().FullName);
            sb.Append("[");
            StringUtil.Append(sb, "Name", Name);
            sb.Append("]");
            return sb.ToString();
        }

        /// <summary>
        /// Create a new instance of builder.
        /// </summary>
        /// <returns>Builder instance.</returns>
        public static Builder NewGetApplicationConfigParameters()
        {
            return new Builder();
        }
        
        /// <summary>
        /// Builder class for GetApplicationConfigParameters.
        /// </summary>
        public class Builder
        {
            internal string name;
            
            /// <summary>
            /// Internal constructor: outside code uses NewGetApplicationConfigParameters to get a
            /// builder.
            /// </summary>
            internal Builder()
            {
            }
            
            /// <summary>
            /// Set name and return the builder instance.
            /// </summary>
            public Builder WithName(string name)
            {
                // A repeated call replaces the earlier name.
                this.name = name;
                return this;
            }
            
            /// <summary>
            /// Build and return the GetApplicationConfigParameters instance.
            /// </summary>
            /// <returns>GetApplicationConfigParameters</returns>
            public GetApplicationConfigParameters Build()
            {
                return new GetApplicationConfigParameters(this);
            }
        }
    }
}
