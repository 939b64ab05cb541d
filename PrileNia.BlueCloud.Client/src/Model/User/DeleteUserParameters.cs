/*
 * Carries the name of the user to delete, set through a Builder whose Build copies it into a new
 * object. The only property is JsonIgnore, so serializing the object writes no fields.
 */
using Newtonsoft.Json;
using PrileNia.VRHub.Client.Utilities;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model.User
{
    /// <summary>
    /// POJO for parameters for deleting a user
    /// </summary>
    public class DeleteUserParameters
    {
        /// <summary>
        /// Names the user to delete in the path; DELETE sends no body.
        /// </summary>
        private string username;

        /// <summary>
        /// Private, so NewDeleteUserParameters().WithUsername(name).Build() is the only way to
        /// create one; a builder without WithUsername gives a null username.
        /// </summary>
        private DeleteUserParameters(Builder builder)
        {
            username = builder.username;
        }

        [JsonIgnore]
        public string Username
        {
            get => username;
            set => username = value;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(GetType().FullName);
            sb.Append("[");
            StringUtil.Append(sb, "Username", Username);
            sb.Append("]");
            return sb.ToString();
        }

        public static Builder NewDeleteUserParameters()
        {
            return new Builder();
        }

        public class Builder
        {
            internal string username;

            internal Builder()
            {
            }

            /// <summary>
            /// A second call overwrites the first name; nothing checks for null or empty.
            /// </summary>
            public Builder WithUsername(string username)
            {
                this.username = username;
                return this;
            }

            /// <summary>
            /// Each call builds a new object from the builder's current username.
            /// </summary>
            public DeleteUserParameters Build()
            {
                return new DeleteUserParameters(this);
            }
        }
    }
}
