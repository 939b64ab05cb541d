using PrileNia.VRHub.Client.Utilities;
using Newtonsoft.Json;
using System;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model.Config
{
    /// <summary>
    /// Generated annotated bindable interface. 
    /// </summary>
    public class UpdateConfigParameters
    {
        private string name;
        private string data;
        
        /// <summary>
        /// Private constructor taking the builder instance.
        /// </summary>
        /// <param name="builder">Builder instance.</param>
        private UpdateConfigParameters(Builder builder)
        {
            // Both values are copied once from the builder at Build time.
            this.name = builder.name;
            this.data = builder.data;
        }
        
        /// <summary>
        /// name (optional)
        /// </summary>
        [JsonIgnore]
        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }
        
        /// <summary>
        /// data (optional)
        /// </summary>
        [JsonIgnore]
        public string Data
        {
            // JsonIgnore, like Name, so neither value is written by JSON serialization of this
            // object.
            get { return this.data; }
            set { this.data = value; }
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
            StringUtil.Append(sb, "Name", Name).Append(",");
            StringUtil.Append(sb, "Data", Data);
            sb.Append("]");
            return sb.ToString();
        }

        /// <summary>
        /// Create a new instance of builder.
        /// </summary>
        /// <returns>Builder instance.</returns>
        public static Builder NewUpdateConfigParameters()
        {
            return new Builder();
        }
        
        /// <summary>
        /// Builder class for UpdateConfigParameters.
        /// </summary>
        public class Builder
        {
            internal string name;
            internal string data;
            
            /// <summary>
            /// Internal constructor: outside code uses NewUpdateConfigParameters to get a builder.
            /// </summary>
            internal Builder()
            {
            }
            
            /// <summary>
            /// Set name and return the builder instance.
            /// </summary>
            public Builder WithName(string name)
            {
                this.name = name;
                return this;
            }
            
            /// <summary>
            /// Set data and return the builder instance.
            /// </summary>
            public Builder WithData(string data)
            {
                // The data string is stored as given, with no size or format check.
                this.data = data;
                return this;
            }
            
            /// <summary>
            /// Build and return the UpdateConfigParameters instance.
            /// </summary>
            /// <returns>UpdateConfigParameters</returns>
            public UpdateConfigParameters Build()
            {
                return new UpdateConfigParameters(this);
            }
        }
    }
}
