using PrileNia.VRHub.Client.Utilities;
using Newtonsoft.Json;
using System;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model.Authorization
{
    /// <summary>
    /// Generated annotated bindable interface. 
    /// </summary>
    public class SignInParameters
    {
        /// <summary>
        /// An unset tenant id stays Guid.Empty.
        /// </summary>
        private System.Guid tenantId;
        private string tenantName;
        private string usernameOrEmail;
        private string password;
        
        /// <summary>
        /// Private constructor taking the builder instance.
        /// </summary>
        /// <param name="builder">Builder instance.</param>
        private SignInParameters(Builder builder)
        {
            // Builder values are copied once, at Build time.
            this.tenantId = builder.tenantId;
            this.tenantName = builder.tenantName;
            this.usernameOrEmail = builder.usernameOrEmail;
            this.password = builder.password;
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
        [JsonProperty("usernameOrEmail")]
        public string UsernameOrEmail
        {
            // UsernameOrEmail and Password go into the JSON body; the tenant fields do not.
            get { return this.usernameOrEmail; }
            set { this.usernameOrEmail = value; }
        }
        
        /// <summary>
        /// password
        /// </summary>
        [JsonProperty("password")]
        public string Password
        {
            get { return this.password; }
            set { this.password = value; }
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
            StringUtil.Append(sb, "UsernameOrEmail", UsernameOrEmail).Append(",");
            // The password is always masked as "***" in the text form.
            StringUtil.Append(sb, "Password", "***");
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
            internal string usernameOrEmail;
            internal string password;
            
            /// <summary>
            /// Internal constructor: outside code uses NewSignInParameters to get a builder.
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
            /// Set password and return the builder instance.
            /// </summary>
            public Builder WithPassword(string password)
            {
                // The password is held as a plain string until this object is no longer reachable.
                this.password = password;
                return this;
            }
            
            /// <summary>
            /// Build and return the SignInParameters instance.
            /// </summary>
            /// <returns>SignInParameters</returns>
            public SignInParameters Build()
            {
                return new SignInParameters(this);
            }
        }
    }
}
