using PrileNia.VRHub.Client.Utilities;
using Newtonsoft.Json;
using System;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model.Authorization
{
    /// <summary>
    /// Generated annotated bindable interface. 
    /// </summary>
    public class VerifySignedUpParameters
    {
        /// <summary>
        /// An unset tenant id is Guid.Empty, which HasTenantId treats as absent.
        /// </summary>
        private System.Guid tenantId;
        private string tenantName;
        private string usernameOrEmail;
        private string otp;
        
        /// <summary>
        /// Private constructor taking the builder instance.
        /// </summary>
        /// <param name="builder">Builder instance.</param>
        private VerifySignedUpParameters(Builder builder)
        {
            // Builder values are copied once; the built instance does not track later builder
            // changes.
            this.tenantId = builder.tenantId;
            this.tenantName = builder.tenantName;
            this.usernameOrEmail = builder.usernameOrEmail;
            this.otp = builder.otp;
        }
        
        /// <summary>
        /// Returns whether tenantId has been set with a value or not.
        /// </summary>
        [JsonIgnore]
        public bool HasTenantId
        {
            // A tenant whose id is Guid.Empty reads as having no tenant id.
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
        /// usernameOrEmail (optional)
        /// </summary>
        [JsonIgnore]
        public string UsernameOrEmail
        {
            get { return this.usernameOrEmail; }
            set { this.usernameOrEmail = value; }
        }
        
        /// <summary>
        /// otp (optional)
        /// </summary>
        [JsonIgnore]
        public string Otp
        {
            // JsonIgnore: the one-time code is not written by JSON serialization of this object.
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
            // The one-time code is always shown as "***", whatever its value, including null.
            StringUtil.Append(sb, "Otp", "***");
            sb.Append("]");
            return sb.ToString();
        }

        /// <summary>
        /// Create a new instance of builder.
        /// </summary>
        /// <returns>Builder instance.</returns>
        public static Builder NewVerifySignedUpParameters()
        {
            return new Builder();
        }
        
        /// <summary>
        /// Builder class for VerifySignedUpParameters.
        /// </summary>
        public class Builder
        {
            internal System.Guid tenantId;
            internal string tenantName;
            internal string usernameOrEmail;
            internal string otp;
            
            /// <summary>
            /// Internal constructor: outside code uses NewVerifySignedUpParameters to get a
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
            /// Set otp and return the builder instance.
            /// </summary>
            public Builder WithOtp(string otp)
            {
                // The code is stored as given; no length or format check is made.
                this.otp = otp;
                return this;
            }
            
            /// <summary>
            /// Build and return the VerifySignedUpParameters instance.
            /// </summary>
            /// <returns>VerifySignedUpParameters</returns>
            public VerifySignedUpParameters Build()
            {
                return new VerifySignedUpParameters(this);
            }
        }
    }
}
