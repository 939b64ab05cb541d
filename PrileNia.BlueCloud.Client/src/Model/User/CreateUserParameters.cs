/*
 * Collects a new user's username, e-mail, password, full name, enabled flag and roles through a
 * Builder and exposes them under lower-case JSON names. Build hands the builder to a private
 * constructor that copies each field. The roles list is taken by reference, so the built object
 * and its builder share one list until WithRoles gives the builder a new one.
 */
using Newtonsoft.Json;
using PrileNia.VRHub.Client.Utilities;
using System.Collections.Generic;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model.User
{
    /// <summary>
    /// POJO for parameters for creating a user. The whole object is the JSON body.
    /// </summary>
    public class CreateUserParameters
    {
        private string username;
        private string email;
        private string password;
        private string fullname;
        /// <summary>
        /// Defaults to false when WithEnabled is never called; being a bool, it is always written,
        /// so such a user goes out with "enabled": false.
        /// </summary>
        private bool enabled;
        private List<string> roles;

        private CreateUserParameters(Builder builder)
        {
            username = builder.username;
            email = builder.email;
            password = builder.password;
            fullname = builder.fullname;
            enabled = builder.enabled;
            // Shares the builder's list instance; two Build calls without WithRoles in between
            // give two objects over the same list, and a change through one Roles shows in the
            // other.
            roles = builder.roles;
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

        /// <summary>
        /// The password is always written as "***".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(GetType().FullName);
            sb.Append("[");
            StringUtil.Append(sb, "Username", Username).Append(",");
            StringUtil.Append(sb, "Email", Email).Append(",");
            StringUtil.Append(sb, "Password", "***").Append(",");
            StringUtil.Append(sb, "Fullname", Fullname).Append(",");
            StringUtil.Append(sb, "Enabled", Enabled).Append(",");
            // Roles are joined with commas inside brackets, e.g. roles "admin" and "user" give
            // [admin,user]; an empty list gives [] and a null list is passed on as null.
            StringUtil.Append(sb, "Roles", Roles == null ? null : "[" + string.Join(",", Roles) + "]");
            sb.Append("]");
            return sb.ToString();
        }

        /// <summary>
        /// Start of the fluent chain; the Builder constructor is internal, so code outside the
        /// assembly starts here.
        /// </summary>
        public static Builder NewCreateUserParameters()
        {
            return new Builder();
        }

        public class Builder
        {
            internal string username;
            internal string email;
            internal string password;
            internal string fullname;
            internal bool enabled;
            /// <summary>
            /// Starts empty, so roles serialize as an empty list when none were given.
            /// </summary>
            internal List<string> roles = new List<string>();

            internal Builder()
            {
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

            public Builder WithEnabled(bool enabled)
            {
                this.enabled = enabled;
                return this;
            }

            /// <summary>
            /// Replaces the list rather than adding to it, so of several calls only the last
            /// counts; no arguments give an empty list. The new list is a copy of the array, so
            /// later changes to a caller's array do not reach it. Passing a null array makes the
            /// List constructor throw ArgumentNullException.
            /// </summary>
            public Builder WithRoles(params string[] roles)
            {
                this.roles = new List<string>(roles);
                return this;
            }

            /// <summary>
            /// Can be called more than once; each call gives a new object from the builder's
            /// current fields.
            /// </summary>
            public CreateUserParameters Build()
            {
                return new CreateUserParameters(this);
            }
        }
    }
}
