/*
 * Carries the user name for a profile lookup, built fluently: NewGetProfileParameters returns a
 * Builder, WithUsername stores the value, and Build copies it into a new instance through the
 * private constructor. ToString renders the type name and the user name for logging. The Username
 * property is marked JsonIgnore, so serializing an instance with Newtonsoft.Json leaves it out.
 */
using Newtonsoft.Json;
using PrileNia.VRHub.Client.Utilities;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model.Profile
{
    /// <summary>
    /// POJO for parameters for geting profile
    /// </summary>
    public class GetProfileParameters
    {
        private string username;

        /// <summary>
        /// The constructor is private, so outside this class an instance comes only from
        /// Builder.Build.
        /// </summary>
        private GetProfileParameters(Builder builder)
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

        public static Builder NewGetProfileParameters()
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

            public GetProfileParameters Build()
            {
                return new GetProfileParameters(this);
            }
        }
    }
}
