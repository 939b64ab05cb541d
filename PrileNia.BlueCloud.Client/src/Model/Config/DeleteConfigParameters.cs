using PrileNia.VRHub.Client.Utilities;
using Newtonsoft.Json;
using System;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model.Config
{
    /// <summary>
    /// Generated annotated bindable interface. 
    /// </summary>
    public class DeleteConfigParameters
    {
        private string name;
        
        /// <summary>
        /// Private constructor taking the builder instance.
        /// </summary>
        /// <param name="builder">Builder instance.</param>
        private DeleteConfigParameters(Builder builder)
        {
            // The name is copied from the builder here; later builder changes do not affect this
            // instance.
            this.name = builder.name;
        }
        
        /// <summary>
        /// name (optional)
        /// </summary>
        [JsonIgnore]
        public string Name
        {
            // JsonIgnore means the name never appears in a serialized body of this object.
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
        public static Builder NewDeleteConfigParameters()
        {
            return new Builder();
        }
        
        /// <summary>
        /// Builder class for DeleteConfigParameters.
        /// </summary>
        public class Builder
        {
            internal string name;
            
            /// <summary>
            /// Internal constructor: outside code uses NewDeleteConfigParameters to get a builder.
            /// </summary>
            internal Builder()
            {
            }
            
            /// <summary>
            /// Set name and return the builder instance.
            /// </summary>
            public Builder WithName(string name)
            {
                // Calling WithName again replaces the earlier name.
                this.name = name;
                return this;
            }
            
            /// <summary>
            /// Build and return the DeleteConfigParameters instance.
            /// </summary>
            /// <returns>DeleteConfigParameters</returns>
            public DeleteConfigParameters Build()
            {
                return new DeleteConfigParameters(this);
            }
        }
    }
}
