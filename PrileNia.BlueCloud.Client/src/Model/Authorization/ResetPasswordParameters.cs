using PrileNia.VRHub.Client.Utilities;
using Newtonsoft.Json;
using System;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model.Authorization
{
    /// <summary>
    /// Generated annotated bindable interface. 
    /// </summary>
    public class ResetPasswordParameters
    {
        /// <summary>
        /// An unset tenant id stays Guid.Empty.
        /// </summary>
        private System.Guid tenantId;
        private string tenantName;
        private string usernameOrEmail;
        
        /// <summary>
        /// Private constructor taking the builder instance.
        /// </summary>
        /// <param name="builder">Builder instance.</param>
        private ResetPasswordParameters(Builder builder)
        {
            // Builder values are copied once, at Build time.
            this.tenantId = builder.tenantId;
            this.tenantName = builder.tenantName;
            this.usernameOrEmail = builder.usernameOrEmail;
        }
        
        /// <summary>
        /// Returns whether tenantId has been set with a value or not.
        /// </summary>
        [JsonIgnore]
        public bool HasTenantId
        {
            // Guid.Empty is read as "no tenant id".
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
            // Only null counts as unset; an empty name counts as set.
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
        /// usernameOrEmail
        /// </summary>
        [JsonIgnore]
        public string UsernameOrEmail
        {
            // JsonIgnore: no field of this class is written by JSON serialization.
            get { return this.usernameOrEmail; }
            set { this.usernameOrEmail = value; }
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
            // No secret is held here, so every field is written unmasked.
            StringUtil.Append(sb, "UsernameOrEmail", UsernameOrEmail);
            sb.Append("]");
            return sb.ToString();
        }

        /// <summary>
        /// Create a new instance of builder.
        /// </summary>
        /// <returns>Builder instance.</returns>
        public static Builder NewResetPasswordParameters()
        {
            return new Builder();
        }
        
        /// <summary>
        /// Builder class for ResetPasswordParameters.
        /// </summary>
        public class Builder
        {
            internal System.Guid tenantId;
            internal string tenantName;
            internal string usernameOrEmail;
            
            /// <summary>
            /// Internal constructor: outside code uses NewResetPasswordParameters to get a builder.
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
            /// Set usernameOrEmail and return the builder instance.
            /// </summary>
            public Builder WithUsernameOrEmail(string usernameOrEmail)
            {
                this.usernameOrEmail = usernameOrEmail;
                return this;
            }
            
            /// <summary>
            /// Build and return the ResetPasswordParameters instance.
            /// </summary>
            /// <returns>ResetPasswordParameters</returns>
            public ResetPasswordParameters Build()
            {
                return new ResetPasswordParameters(this);
            }
        }
    }
}
