/*
 * Gathers the optional filters of a user search: user name, email, full name and an access level.
 * Callers fill it through NewSearchUsersParameters, the With methods and Build. GetQuery then
 * turns the filters that were set into a query string through QueryParametersBuilder. The
 * properties also serialize with Newtonsoft.Json under lowercase names, and ToString prints all
 * four, unset ones included.
 */
using Newtonsoft.Json;
using PrileNia.BlueCloud.Client.Web;
using PrileNia.VRHub.Client.Utilities;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model.User
{
    /// <summary>
    /// POJO for parameters for seatching uers
    /// </summary>
    public class SearchUsersParameters
    {
        private string username;
        private string email;
        private string fullname;
        /// <summary>
        /// Nullable so that no access level can be told apart from any enum value.
        /// </summary>
        private AccessLevel? accessLevel;

        private SearchUsersParameters(Builder builder)
        {
            username = builder.username;
            email = builder.email;
            fullname = builder.fullname;
            accessLevel = builder.accessLevel;
        }

        [JsonProperty("username")]
        public string Username {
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

        [JsonProperty("accessLevel")]
        public AccessLevel? AccessLevel
        {
            get => accessLevel;
            set => accessLevel = value;
        }

        /// <summary>
        /// Appends a pair only for filters that are present, in the fixed order username, email,
        /// fullname, accessLevel. For example, with only email and access level set, the builder
        /// receives just those two pairs.
        /// </summary>
        public string GetQuery()
        {
            var builder = new QueryParametersBuilder();
            // The predicate tests only for null, so an empty string is still appended as a filter.
            builder.Append("username", username, (string username) => username != null);
            builder.Append("email", email, (string email) => email != null);
            builder.Append("fullname", fullname, (string fullname) => fullname != null);
            // The enum value is appended as its ToString text, which for a defined member is its
            // name.
            if(accessLevel.HasValue) builder.Append("accessLevel", accessLevel.Value.ToString());
            return builder.Build();
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(GetType().FullName);
            sb.Append("[");
            StringUtil.Append(sb, "Username", Username).Append(",");
            StringUtil.Append(sb, "Email", Email).Append(",");
            StringUtil.Append(sb, "Fullname", Fullname).Append(",");
            StringUtil.Append(sb, "AccessLevel", AccessLevel);
            sb.Append("]");
            return sb.ToString();
        }

        public static Builder NewSearchUsersParameters()
        {
            return new Builder();
        }

        public class Builder
        {
            internal string username;
            internal string email;
            internal string fullname;
            internal AccessLevel? accessLevel;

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

            public Builder WithFullname(string fullname)
            {
                this.fullname = fullname;
                return this;
            }

            /// <summary>
            /// Takes a non-nullable level, so through the builder a level can be set but not
            /// cleared; leaving this uncalled keeps it null.
            /// </summary>
            public Builder WithAccessLevel(AccessLevel accessLevel)
            {
                this.accessLevel = accessLevel;
                return this;
            }

            public SearchUsersParameters Build()
            {
                return new SearchUsersParameters(this);
            }
        }
    }
}
