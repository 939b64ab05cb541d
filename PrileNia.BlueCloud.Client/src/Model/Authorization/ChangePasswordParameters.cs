using PrileNia.VRHub.Client.Utilities;
using Newtonsoft.Json;
using System;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model.Authorization
{
    /// <summary>
    /// Generated annotated bindable interface. 
    /// </summary>
    public class ChangePasswordParameters
    {
        /// <summary>
        /// An unset tenant id stays Guid.Empty.
        /// </summary>
        private System.Guid tenantId;
        private string tenantName;
        private string usernameOrEmail;
        private string newPassword;
        private string otp;
        
        /// <summary>
        /// Private constructor taking the builder instance.
        /// </summary>
        /// <param name="builder">Builder instance.</param>
        private ChangePasswordParameters(Builder builder)
        {
            // All five values are copied once, when Build is called.
            this.tenantId = builder.tenantId;
            this.tenantName = builder.tenantName;
            this.usernameOrEmail = builder.usernameOrEmail;
            this.newPassword = builder.newPassword;
            this.otp = builder.otp;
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
            // Only null counts as unset.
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
            get { return this.usernameOrEmail; }
            set { this.usernameOrEmail = value; }
        }
        
        /// <summary>
        /// newPassword
        /// </summary>
        [JsonProperty("newPassword")]
        public string NewPassword
        {
            // NewPassword is the only field serialized to JSON; the otp and the identity fields
            // are ignored.
            get { return this.newPassword; }
            set { this.newPassword = value; }
        }
        
        /// <summary>
        /// otp
        /// </summary>
        [JsonIgnore]
        public string Otp
        {
            // JsonIgnore keeps the one-time code out of the JSON body.
            get { return this.otp; }
            set { this.otp = value; }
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
            // Both the new password and the one-time code are always masked as "***".
            StringUtil.Append(sb, "NewPassword", "***").Append(",");
            StringUtil.Append(sb, "Otp", "***");
            sb.Append("]");
            return sb.ToString();
        }

        /// <summary>
        /// Create a new instance of builder.
        /// </summary>
        /// <returns>Builder instance.</returns>
        public static Builder NewChangePasswordParameters()
        {
            return new Builder();
        }
        
        /// <summary>
        /// Builder class for ChangePasswordParameters.
        /// </summary>
        public class Builder
        {
            internal System.Guid tenantId;
            internal string tenantName;
            internal string usernameOrEmail;
            internal string newPassword;
            internal string otp;
            
            /// <summary>
            /// Internal constructor: outside code uses NewChangePasswordParameters to get a
            /// builder.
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
            /// Set newPassword and return the builder instance.
            /// </summary>
            public Builder WithNewPassword(string newPassword)
            {
                // The password is stored as given, with no strength or null check.
                this.newPassword = newPassword;
                return this;
            }
            
            /// <summary>
            /// Set otp and return the builder instance.
            /// </summary>
            public Builder WithOtp(string otp)
            {
                this.otp = otp;
                return this;
            }
            
            /// <summary>
            /// Build and return the ChangePasswordParameters instance.
            /// </summary>
            /// <returns>ChangePasswordParameters</returns>
            public ChangePasswordParameters Build()
            {
                return new ChangePasswordParameters(this);
            }
        }
    }
}
