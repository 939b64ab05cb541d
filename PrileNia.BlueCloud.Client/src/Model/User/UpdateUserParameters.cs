/*
 * Carries a user update: a current user name kept out of the JSON, plus the user name, email, full
 * name, enabled flag and role list that Newtonsoft.Json writes under lowercase names. The Builder
 * starts with an empty role list that WithRole appends to and either WithRoles overload replaces.
 * Build hands that very list to the new instance rather than a copy. Enabled stays false unless
 * WithEnabled is called.
 */
using Newtonsoft.Json;
using PrileNia.VRHub.Client.Utilities;
using System.Collections.Generic;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model.User
{
    /// <summary>
    /// POJO for paramters for updating user
    /// </summary>
    public class UpdateUserParameters
    {
        private string currentUsername;
        private string username;
        private string email;
        private string fullname;
        private bool enabled;
        private List<string> roles;

        private UpdateUserParameters(Builder builder)
        {
            currentUsername = builder.currentUsername;
            username = builder.username;
            email = builder.email;
            fullname = builder.fullname;
            enabled = builder.enabled;
            // The list reference is shared with the builder, so WithRole calls made on the same
            // builder after Build also add to this instance's Roles.
            roles = builder.roles;
        }

        /// <summary>
        /// Marked JsonIgnore, so it is not part of the serialized body.
        /// </summary>
        [JsonIgnore]
        public string CurrentUsername
        {
            get => currentUsername;
            set => currentUsername = value;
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

        [JsonProperty("fullname")]
        public string Fullname
        {
            get => fullname;
            set => fullname = value;
        }

        [JsonProperty("enabled")]
        public bool Enabled
        {
            get => enabled;
            set => enabled = value;
        }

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
            StringUtil.Append(sb, "CurrentUsername", CurrentUsername).Append(",");
            StringUtil.Append(sb, "Username", Username).Append(",");
            StringUtil.Append(sb, "Email", Email).Append(",");
            StringUtil.Append(sb, "Fullname", Fullname).Append(",");
            StringUtil.Append(sb, "Enabled", Enabled).Append(",");
            sb.Append("Roles=[");
            // Roles is read without a null check. It is non-null after a Build unless WithRoles
            // was given a null list or the setter assigned null.
            for (int i = 0; i < Roles.Count; i++)
            {
                sb.Append(Roles[i]);
                if (i != Roles.Count - 1) sb.Append(",");
            }
            sb.Append("]");
            sb.Append("]");
            return sb.ToString();
        }

        public static Builder NewUpdateUserParameters()
        {
            return new Builder();
        }

        public class Builder
        {
            internal string currentUsername;
            internal string username;
            internal string email;
            internal string fullname;
            internal bool enabled;
            /// <summary>
            /// Starts empty rather than null, so Build without any role call yields an empty list.
            /// </summary>
            internal List<string> roles = new List<string>();

            internal Builder()
            {
            }

            public Builder WithCurrentUsername(string currentUsername)
            {
                this.currentUsername = currentUsername;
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

            public Builder WithFullname (string fullname)
            {
                this.fullname = fullname;
                return this;
            }

            public Builder WithEnabled(bool enabled)
            {
                this.enabled = enabled;
                return this;
            }

            public Builder WithRole(string role)
            {
                // Appends to whatever list is current, so after WithRoles with a caller's list,
                // this adds to the caller's own list.
                roles.Add(role);
                return this;
            }

            public Builder WithRoles(params string[] roles)
            {
                // Copies the array into a new list, so changing the array afterwards does not
                // affect the roles; a call with no arguments gives an empty list.
                return WithRoles(new List<string>(roles));
            }

            public Builder WithRoles(List<string> roles)
            {
                // Replaces the current list, dropping roles added earlier by WithRole. For
                // example, WithRole of a followed by WithRoles of b and c leaves only b and c.
                this.roles = roles;
                return this;
            }

            public UpdateUserParameters Build()
            {
                return new UpdateUserParameters(this);
            }
        }
    }
}
