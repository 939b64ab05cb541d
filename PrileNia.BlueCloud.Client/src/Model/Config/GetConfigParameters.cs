using PrileNia.VRHub.Client.Utilities;
using Newtonsoft.Json;
using System;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model.Config
{
    /// <summary>
    /// Generated annotated bindable interface. 
    /// </summary>
    public class GetConfigParameters
    {
        private string name;
        
        /// <summary>
        /// Private constructor taking the builder instance.
        /// </summary>
        /// <param name="builder">Builder instance.</param>
        private GetConfigParameters(Builder builder)
        {
            // The builder's name is copied once, when Build is called.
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
        public static Builder NewGetConfigParameters()
        {
            return new Builder();
        }
        
        /// <summary>
        /// Builder class for GetConfigParameters.
        /// </summary>
        public class Builder
        {
            internal string name;
            
            /// <summary>
            /// Internal constructor: outside code uses NewGetConfigParameters to get a builder.
            /// </summary>
            internal Builder()
            {
            }
            
            /// <summary>
            /// Set name and return the builder instance.
            /// </summary>
            public Builder WithName(string name)
            {
                // A null name is accepted and stored; no validation happens here.
                this.name = name;
                return this;
            }
            
            /// <summary>
            /// Build and return the GetConfigParameters instance.
            /// </summary>
            /// <returns>GetConfigParameters</returns>
            public GetConfigParameters Build()
            {
                return new GetConfigParameters(this);
            }
        }
    }
}
