/*
 * Names the user to look up and is built through NewGetUserParameters, WithUsername and Build.
 * Unlike the profile lookup parameters, Username here is serialized by Newtonsoft.Json under the
 * name username. ToString wraps the user name in brackets after the full type name.
 */
using Newtonsoft.Json;
using PrileNia.VRHub.Client.Utilities;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model.User
{
    /// <summary>
    /// POJO for parameters for getting a user
    /// </summary>
    public class GetUserParameters
    {
        private string username;

        /// <summary>
        /// Takes the builder's user name as it is at Build time; it stays null if WithUsername was
        /// never called.
        /// </summary>
        private GetUserParameters(Builder builder)
        {
            username = builder.username;
        }

        [JsonProperty("username")]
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
            StringUtil.Append(sb, "Username", Username).Append(",");
            sb.Append("]");
            return sb.ToString();
        }

        public static Builder NewGetUserParameters()
        {
            return new Builder();
        }

        public class Builder
        {
            internal string username;

            internal Builder()
            {
            }

            public Builder WithUsername(string username)
            {
                this.username = username;
                return this;
            }

            public GetUserParameters Build()
            {
                return new GetUserParameters(this);
            }
        }
    }
}
