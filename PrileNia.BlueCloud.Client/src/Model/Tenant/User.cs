/*
 * Holds a user's name, email, password and full name for the tenant model, built through NewUser,
 * the With methods and Build. All four properties, the password included, serialize with
 * Newtonsoft.Json under lowercase names, so the JSON form carries the password as given. ToString
 * never reads the password field and prints a fixed mask in its place.
 */
using Newtonsoft.Json;
using PrileNia.VRHub.Client.Utilities;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model.Tenant
{
    /// <summary>
    /// POJO for user
    /// </summary>
    public class User
    {
        private string name;
        private string email;
        private string password;
        private string fullname;

        /// <summary>
        /// Copies the builder's four values; unset ones, the password included, stay null.
        /// </summary>
        private User(Builder builder)
        {
            name = builder.name;
            email = builder.email;
            password = builder.password;
            fullname = builder.fullname;
        }

        [JsonProperty("name")]
        public string Name
        {
            get => name;
            set => name = value;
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

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(GetType().FullName);
            sb.Append("[");
            StringUtil.Append(sb, "Name", Name).Append(",");
            StringUtil.Append(sb, "Email", Email).Append(",");
            // A constant mask replaces the password, so the text form reveals neither the password
            // nor whether one was set.
            StringUtil.Append(sb, "Password", "***").Append(",");
            StringUtil.Append(sb, "Fullname", Fullname);
            sb.Append("]");
            return sb.ToString();
        }

        public static Builder NewUser()
        {
            return new Builder();
        }

        /// <summary>
        /// Staging object for a User: each With call overwrites one field and returns the same
        /// builder, so the last call for a field wins.
        /// </summary>
        public class Builder
        {
            internal string name;
            internal string email;
            internal string password;
            internal string fullname;

            internal Builder()
            {
            }

            public Builder WithName(string name)
            {
                this.name = name;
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

            public User Build()
            {
                return new User(this);
            }
        }
    }
}
