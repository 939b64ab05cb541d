using PrileNia.VRHub.Client.Utilities;
using Newtonsoft.Json;
using System;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model.Config
{
    /// <summary>
    /// Generated annotated bindable interface. 
    /// </summary>
    public class CreateConfigParameters
    {
        private string name;
        private string data;
        
        /// <summary>
        /// Private constructor taking the builder instance.
        /// </summary>
        /// <param name="builder">Builder instance.</param>
        private CreateConfigParameters(Builder builder)
        {
            // Both values are taken from the builder once, at Build time.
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
            // JsonIgnore keeps Data out of JSON serialization of this object, the same as Name.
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
            // No comma separates the Name and Data entries in the text form.
            StringUtil.Append(sb, "Name", Name);
            StringUtil.Append(sb, "Data", Data);
            sb.Append("]");
            return sb.ToString();
        }

        /// <summary>
        /// Create a new instance of builder.
        /// </summary>
        /// <returns>Builder instance.</returns>
        public static Builder NewCreateConfigParameters()
        {
            return new Builder();
        }
        
        /// <summary>
        /// Builder class for CreateConfigParameters.
        /// </summary>
        public class Builder
        {
            internal string name;
            internal string data;
            
            /// <summary>
            /// Internal constructor: outside code uses NewCreateConfigParameters to get a builder.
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
                // Null or empty data is stored unchanged.
                this.data = data;
                return this;
            }
            
            /// <summary>
            /// Build and return the CreateConfigParameters instance.
            /// </summary>
            /// <returns>CreateConfigParameters</returns>
            public CreateConfigParameters Build()
            {
                return new CreateConfigParameters(this);
            }
        }
    }
}
