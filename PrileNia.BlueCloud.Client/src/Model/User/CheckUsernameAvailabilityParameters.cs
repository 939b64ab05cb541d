/*
 * Callers fill a Builder through its With methods and call Build, whose private constructor copies
 * the three builder fields into a new object. HasTenantId and HasTenantName let the sender decide
 * which of the two tenant values to pass on. Every public property is JsonIgnore, so serializing
 * the object writes none of them.
 */
using Newtonsoft.Json;
using PrileNia.VRHub.Client.Utilities;
using System;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model.User
{
    /// <summary>
    /// POJO for parameters for checking whether a username is available. The username goes into
    /// the query and the tenant into the headers, so nothing goes into a body.
    /// </summary>
    public class CheckUsernameAvailabilityParameters
    {
        /// <summary>
        /// Stays Guid.Empty unless WithTenantId was called with another value; HasTenantId reads
        /// that as unset.
        /// </summary>
        private Guid tenantId;
        private string tenantName;
        private string username;

        /// <summary>
        /// Private, so NewCheckUsernameAvailabilityParameters().With...().Build() is the only way
        /// to make one. The fields are a Guid value and strings, so changing the builder afterwards
        /// does not change an object already built.
        /// </summary>
        private CheckUsernameAvailabilityParameters(Builder builder)
        {
            tenantId = builder.tenantId;
            tenantName = builder.tenantName;
            username = builder.username;
        }

        /// <summary>
        /// Guid.Empty means no tenant id was set.
        /// </summary>
        [JsonIgnore]
        public bool HasTenantId => !tenantId.Equals(Guid.Empty);

        [JsonIgnore]
        public Guid TenantId
        {
            get => tenantId;
            set => tenantId = value;
        }

        /// <summary>
        /// Only null counts as absent.
        /// </summary>
        [JsonIgnore]
        public bool HasTenantName => tenantName != null;

        [JsonIgnore]
        public string TenantName
        {
            get => tenantName;
            set => tenantName = value;
        }

        [JsonIgnore]
        public string Username
        {
            get => username;
            set => username = value;
        }

        /// <summary>
        /// Writes all three fields whatever HasTenantId and HasTenantName say, so an unset tenant
        /// still shows up here.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(GetType().FullName);
            sb.Append("[");
            StringUtil.Append(sb, "TenantId", TenantId).Append(",");
            StringUtil.Append(sb, "TenantName", TenantName).Append(",");
            StringUtil.Append(sb, "Username", Username);
            sb.Append("]");
            return sb.ToString();
        }

        /// <summary>
        /// Start of the fluent chain; the Builder constructor is internal, so code outside the
        /// assembly cannot create a builder directly.
        /// </summary>
        public static Builder NewCheckUsernameAvailabilityParameters()
        {
            return new Builder();
        }

        public class Builder
        {
            internal Guid tenantId;
            internal string tenantName;
            internal string username;

            internal Builder()
            {
            }

            /// <summary>
            /// Passing Guid.Empty leaves HasTenantId false, the same as never calling this.
            /// </summary>
            public Builder WithTenantId(Guid tenantId)
            {
                this.tenantId = tenantId;
                return this;
            }

            /// <summary>
            /// An empty string still makes HasTenantName true.
            /// </summary>
            public Builder WithTenantName(string tenantName)
            {
                this.tenantName = tenantName;
                return this;
            }

            public Builder WithUsername(string username)
            {
                this.username = username;
                return this;
            }

            /// <summary>
            /// Can be called more than once; each call gives a new object from the builder's
            /// current fields.
            /// </summary>
            public CheckUsernameAvailabilityParameters Build()
            {
                return new CheckUsernameAvailabilityParameters(this);
            }
        }
    }
}
