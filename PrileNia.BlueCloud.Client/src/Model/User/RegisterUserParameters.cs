/*
 * Gathers what a registration request needs through a Builder: the tenant id and name, plus the
 * user's username, e-mail, password and full name. Build passes the builder to a private
 * constructor that copies all six fields. HasTenantId and HasTenantName tell the sender which
 * tenant values were given, while the four user fields carry lower-case JSON names. Unlike
 * CreateUserParameters, there is no enabled flag or roles list.
 */
using Newtonsoft.Json;
using PrileNia.VRHub.Client.Utilities;
using System;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model.User
{
    /// <summary>
    /// POJO for parameters for registering a user. Username, email, password and fullname form the
    /// JSON body; the tenant id and name are JsonIgnore and travel only as headers.
    /// </summary>
    public class RegisterUserParameters
    {
        /// <summary>
        /// Stays Guid.Empty unless WithTenantId was called with another value; HasTenantId reads
        /// that as unset.
        /// </summary>
        private Guid tenantId;
        private string tenantName;
        private string username;
        private string email;
        private string password;
        private string fullname;

        /// <summary>
        /// All six fields are strings or a Guid value, so the new object shares nothing mutable
        /// with the builder, and later With calls do not change it.
        /// </summary>
        private RegisterUserParameters(Builder builder)
        {
            tenantId = builder.tenantId;
            tenantName = builder.tenantName;
            username = builder.username;
            email = builder.email;
            password = builder.password;
            fullname = builder.fullname;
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

        [JsonProperty("username")]
        public string Username
        {
            get => username;
            set => username = value;
        }

        [JsonProperty("email")]
        public string Email
        {
            get => email;
            set => email = value;
        }

        [JsonProperty("password")]
        public string Password
        {
            get => password;
            set => password = value;
        }

        [JsonProperty("fullname")]
        public string Fullname
        {
            get => fullname;
            set => fullname = value;
        }

        /// <summary>
        /// The password is always written as "***".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(GetType().FullName);
            sb.Append("[");
            // Writes every field, the tenant ones too, whatever HasTenantId and HasTenantName say.
            StringUtil.Append(sb, "TenantId", TenantId).Append(",");
            StringUtil.Append(sb, "TenantName", TenantName).Append(",");
            StringUtil.Append(sb, "Username", Username).Append(",");
            StringUtil.Append(sb, "Email", Email).Append(",");
            StringUtil.Append(sb, "Password", "***").Append(",");
            StringUtil.Append(sb, "Fullname", Fullname);
            sb.Append("]");
            return sb.ToString();
        }

        /// <summary>
        /// Start of the fluent chain; the internal Builder constructor keeps code outside the
        /// assembly from making a builder directly.
        /// </summary>
        public static Builder NewRegisterUserParameters()
        {
            return new Builder();
        }

        public class Builder
        {
            internal Guid tenantId;
            internal string tenantName;
            internal string username;
            internal string email;
            internal string password;
            internal string fullname;

            internal Builder()
            {
            }

            /// <summary>
            /// Passing Guid.Empty leaves HasTenantId false, as if no id had been given.
            /// </summary>
            public Builder WithTenantId(Guid tenantId)
            {
                this.tenantId = tenantId;
                return this;
            }

            /// <summary>
            /// An empty string makes HasTenantName true; only null leaves it false.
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

            public Builder WithEmail(string email)
            {
                this.email = email;
                return this;
            }

            /// <summary>
            /// Kept as given: only ToString masks it, and the "password" property carries it in
            /// full.
            /// </summary>
            public Builder WithPassword(string password)
            {
                this.password = password;
                return this;
            }

            public Builder WithFullname(string fullname)
            {
                this.fullname = fullname;
                return this;
            }

            /// <summary>
            /// Each call makes a new object from the builder's current fields, so one builder can
            /// produce several parameter sets.
            /// </summary>
            public RegisterUserParameters Build()
            {
                return new RegisterUserParameters(this);
            }
        }
    }
}
