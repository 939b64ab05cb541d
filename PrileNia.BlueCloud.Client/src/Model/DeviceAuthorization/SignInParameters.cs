using PrileNia.VRHub.Client.Utilities;
using Newtonsoft.Json;
using System;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model.DeviceAuthorization
{
    /// <summary>
    /// Generated annotated bindable interface. 
    /// </summary>
    public class SignInParameters
    {
        /// <summary>
        /// An unset tenant id is Guid.Empty, which HasTenantId reads as absent.
        /// </summary>
        private System.Guid tenantId;
        private string tenantName;
        private string deviceId;
        private string passcode;
        
        /// <summary>
        /// Private constructor taking the builder instance.
        /// </summary>
        /// <param name="builder">Builder instance.</param>
        private SignInParameters(Builder builder)
        {
            // Field values are taken from the builder at this point; later builder changes do not
            // reach this instance.
            this.tenantId = builder.tenantId;
            this.tenantName = builder.tenantName;
            this.deviceId = builder.deviceId;
            this.passcode = builder.passcode;
        }
        
        /// <summary>
        /// Returns whether tenantId has been set with a value or not.
        /// </summary>
        [JsonIgnore]
        public bool HasTenantId
        {
            // A Guid.Empty tenant id is treated the same as no tenant id.
            get { return !this.tenantId.Equals(System.Guid.Empty); }
        }
        /// <summary>
        /// tenantId (optional)
        /// </summary>
        [JsonIgnore]
        public System.Guid TenantId
        {
            get { return this.tenantId; }
            set { this.tenantId = value; }
        }
        
        /// <summary>
        /// Returns whether tenantName has been set with a value or not.
        /// </summary>
        [JsonIgnore]
        public bool HasTenantName
        {
            // An empty string counts as set; only null does not.
            get { return null != this.tenantName; }
        }
        /// <summary>
        /// tenantName (optional)
        /// </summary>
        [JsonIgnore]
        public string TenantName
        {
            get { return this.tenantName; }
            set { this.tenantName = value; }
        }
        
        /// <summary>
        /// deviceId
        /// </summary>
        [JsonProperty("deviceId")]
        public string DeviceId
        {
            // Of the four fields, only DeviceId and Passcode carry JsonProperty; the tenant fields
            // are excluded from the JSON body.
            get { return this.deviceId; }
            set { this.deviceId = value; }
        }
        
        /// <summary>
        /// passcode
        /// </summary>
        [JsonProperty("passcode")]
        public string Passcode
        {
            get { return this.passcode; }
            set { this.passcode = value; }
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
            StringUtil.Append(sb, "TenantId", TenantId).Append(",");
            StringUtil.Append(sb, "TenantName", TenantName).Append(",");
            StringUtil.Append(sb, "DeviceId", DeviceId).Append(",");
            // The passcode is always written as "***" so the real value never appears in logs or
            // debug output.
            StringUtil.Append(sb, "Passcode", "***");
            sb.Append("]");
            return sb.ToString();
        }

        /// <summary>
        /// Create a new instance of builder.
        /// </summary>
        /// <returns>Builder instance.</returns>
        public static Builder NewSignInParameters()
        {
            return new Builder();
        }
        
        /// <summary>
        /// Builder class for SignInParameters.
        /// </summary>
        public class Builder
        {
            internal System.Guid tenantId;
            internal string tenantName;
            internal string deviceId;
            internal string passcode;
            
            /// <summary>
            /// Internal constructor: outside code obtains a builder only through
            /// NewSignInParameters.
            /// </summary>
            internal Builder()
            {
            }
            
            /// <summary>
            /// Set tenantId and return the builder instance.
            /// </summary>
            public Builder WithTenantId(System.Guid tenantId)
            {
                this.tenantId = tenantId;
                return this;
            }
            
            /// <summary>
            /// Set tenantName and return the builder instance.
            /// </summary>
            public Builder WithTenantName(string tenantName)
            {
                this.tenantName = tenantName;
                return this;
            }
            
            /// <summary>
            /// Set deviceId and return the builder instance.
            /// </summary>
            public Builder WithDeviceId(string deviceId)
            {
                this.deviceId = deviceId;
                return this;
            }
            
            /// <summary>
            /// Set passcode and return the builder instance.
            /// </summary>
            public Builder WithPasscode(string passcode)
            {
                // A null passcode is stored as given; nothing here checks it.
                this.passcode = passcode;
                return this;
            }
            
            /// <summary>
            /// Build and return the SignInParameters instance.
            /// </summary>
            /// <returns>SignInParameters</returns>
            public SignInParameters Build()
            {
                // Each call yields a new instance, so a single builder can produce several
                // requests.
                return new SignInParameters(this);
            }
        }
    }
}
