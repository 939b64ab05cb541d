using Newtonsoft.Json;
using PrileNia.VRHub.Client.Utilities;
using System;
using System.Collections.Generic;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model.User
{
    /// <summary>
    /// POJO for the logged in user, read from the claims in the payload of the stored access token
    /// (a JWT); the username is the "sub" claim and the user id the "userId" claim.
    /// </summary>
    public class GetLoggedInUserResult
    {
        private string id;
        private string username;
        private string email;
        private string fullname;
        /// <summary>
        /// Guid.Empty when the token names no tenant.
        /// </summary>
        private Guid tenantId;
        private string tenantName;
        private List<string> roles;

        [JsonProperty("userId")]
        public string Id
        {
            get => id;
            set => id = value;
        }

        [JsonProperty("sub")]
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

        [JsonProperty("fullname")]
        public string Fullname
        {
            get => fullname;
            set => fullname = value;
        }

        [JsonProperty("tenantId")]
        public Guid TenantId
        {
            get => tenantId;
            set => tenantId = value;
        }

        [JsonProperty("tenantName")]
        public string TenantName
        {
            get => tenantName;
            set => tenantName = value;
        }

        /// <summary>
        /// Null when the token carries no "roles" claim.
        /// </summary>
        [JsonProperty("roles")]
        public List<string> Roles
        {
            get => roles;
            set => roles = value;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(GetType().FullName);
            sb.Append("[");
            StringUtil.Append(sb, "Id", Id).Append(",");
            StringUtil.Append(sb, "Username", Username).Append(",");
            StringUtil.Append(sb, "Email", Email).Append(",");
            StringUtil.Append(sb, "Fullname", Fullname).Append(",");
            StringUtil.Append(sb, "TenantId", TenantId).Append(",");
            StringUtil.Append(sb, "TenantName", TenantName).Append(",");
            StringUtil.Append(sb, "Roles", Roles == null ? null : "[" + string.Join(",", Roles) + "]");
            sb.Append("]");
            return sb.ToString();
        }
    }
}
