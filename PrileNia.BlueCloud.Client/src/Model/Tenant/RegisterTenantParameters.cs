/*
 * Packs a tenant registration: the tenant name plus an admin User and an admin Profile from the
 * tenant model. It is built with NewRegisterTenantParameters, the With methods and Build. It
 * serializes with Newtonsoft.Json as an object whose adminUser and adminProfile entries are the
 * nested objects, each written with its own lowercase property names.
 */
using Newtonsoft.Json;
using PrileNia.VRHub.Client.Utilities;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model.Tenant
{
    /// <summary>
    /// POJO for parameters for registering tenant
    /// </summary>
    public class RegisterTenantParameters
    {
        private string name;
        private User adminUser;
        private Profile adminProfile;

        /// <summary>
        /// Only references are copied for the user and profile, so the built instance and the
        /// builder point at the same User and Profile objects. A change made to one of them through
        /// its setters shows through both.
        /// </summary>
        private RegisterTenantParameters(Builder builder)
        {
            name = builder.name;
            adminUser = builder.adminUser;
            adminProfile = builder.adminProfile;
        }

        [JsonProperty("name")]
        public string Name
        {
            get => name;
            set => name = value;
        }

        [JsonProperty("adminUser")]
        public User AdminUser 
        {
            get => adminUser;
            set => adminUser = value;
        }

        [JsonProperty("adminProfile")]
        public Profile AdminProfile
        {
            get => adminProfile;
            set => adminProfile = value;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(GetType().FullName);
            sb.Append("[");
            StringUtil.Append(sb, "Name", Name).Append(",");
            StringUtil.Append(sb, "AdminUser", AdminUser).Append(",");
            StringUtil.Append(sb, "AdminProfile", AdminProfile);
            sb.Append("]");
            return sb.ToString();
        }

        public static Builder NewRegisterTenantParameters()
        {
            return new Builder();
        }

        public class Builder
        {
            internal string name;
            internal User adminUser;
            internal Profile adminProfile;

            internal Builder()
            {
            }

            public Builder WithName(string name)
            {
                this.name = name;
                return this;
            }

            /// <summary>
            /// Null is accepted, and nothing here checks that the admin user or profile were
            /// supplied before Build.
            /// </summary>
            public Builder WithAdminUser(User adminUser)
            {
                this.adminUser = adminUser;
                return this;
            }

            public Builder WithAdminProfile(Profile adminProfile)
            {
                this.adminProfile = adminProfile;
                return this;
            }

            public RegisterTenantParameters Build()
            {
                return new RegisterTenantParameters(this);
            }
        }
    }
}
