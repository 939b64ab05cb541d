using PrileNia.VRHub.Client.Utilities;
using Newtonsoft.Json;
using System;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model.DeviceAuthorization
{
    /// <summary>
    /// Generated annotated bindable interface. 
    /// </summary>
    public class RevokeAccessToDeviceParameters
    {
        /// <summary>
        /// Guid is a value type, so an unset tenant id holds Guid.Empty rather than null;
        /// HasTenantId relies on that.
        /// </summary>
        private System.Guid tenantId;
        private string tenantName;
        private string deviceId;
        private string userId;
        
        /// <summary>
        /// Private constructor taking the builder instance.
        /// </summary>
        /// <param name="builder">Builder instance.</param>
        private RevokeAccessToDeviceParameters(Builder builder)
        {
            // Copies the builder's fields once, so later builder calls do not change an instance
            // already built.
            this.tenantId = builder.tenantId;
            this.tenantName = builder.tenantName;
            this.deviceId = builder.deviceId;
            this.userId = builder.userId;
        }
        
        /// <summary>
        /// Returns whether tenantId has been set with a value or not.
        /// </summary>
        [JsonIgnore]
        public bool HasTenantId
        {
            // Guid.Empty counts as "not set", so a tenant whose id really is all zeros cannot be
            // told apart from no tenant.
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
            // Only null counts as unset; an empty tenant name still reports true.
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
        /// deviceId (optional)
        /// </summary>
        [JsonIgnore]
        public string DeviceId
        {
            get { return this.deviceId; }
            set { this.deviceId = value; }
        }
        
        /// <summary>
        /// userId (optional)
        /// </summary>
        [JsonIgnore]
        public string UserId
        {
            get { return this.userId; }
            set { this.userId = value; }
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
            // Every field, including the last, is followed by a comma, so the text ends with ",]".
            StringUtil.Append(sb, "TenantId", TenantId).Append(",");
            StringUtil.Append(sb, "TenantName", TenantName).Append(",");
            StringUtil.Append(sb, "DeviceId", DeviceId).Append(",");
            StringUtil.Append(sb, "UserId", UserId).Append(",");
            sb.Append("]");
            return sb.ToString();
        }

        /// <summary>
        /// Create a new instance of builder.
        /// </summary>
        /// <returns>Builder instance.</returns>
        public static Builder NewRevokeAccessToDeviceParameters()
        {
            return new Builder();
        }
        
        /// <summary>
        /// Builder class for RevokeAccessToDeviceParameters.
        /// </summary>
        public class Builder
        {
            internal System.Guid tenantId;
            internal string tenantName;
            internal string deviceId;
            internal string userId;
            
            /// <summary>
            /// Internal constructor: callers outside the assembly must start from
            /// NewRevokeAccessToDeviceParameters.
            /// </summary>
            internal Builder()
            {
            }
            
            /// <summary>
            /// Set tenantId and return the builder instance.
            /// </summary>
            public Builder WithTenantId(System.Guid tenantId)
            {
                // Each With call overwrites the earlier value; the last call wins.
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
            /// Set userId and return the builder instance.
            /// </summary>
            public Builder WithUserId(string userId)
            {
                this.userId = userId;
                return this;
            }
            
            /// <summary>
            /// Build and return the RevokeAccessToDeviceParameters instance.
            /// </summary>
            /// <returns>RevokeAccessToDeviceParameters</returns>
            public RevokeAccessToDeviceParameters Build()
            {
                // Build can be called more than once; each call returns a separate instance
                // sharing the same field values.
                return new RevokeAccessToDeviceParameters(this);
            }
        }
    }
}
