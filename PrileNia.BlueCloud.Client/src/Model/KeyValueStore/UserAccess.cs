/*
 * Pairs one user id with an access right and serialises them through Newtonsoft as "userId" and
 * "userAccessRight". Instances come from the nested Builder or from the WithUserAccess shortcuts
 * on the restriction builders. An unset right stays at the enum's default value and an unset id
 * stays null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using PrileNia.VRHub.Client.Utilities;

using System.Text;

namespace PrileNia.BlueCloud.Client.Model.KeyValueStore
{
    public class UserAccess
    {
        private string userId;
        private UserAccessRight userAccessRight;

        private UserAccess(Builder builder)
        {
            this.userId = builder.userId;
            this.userAccessRight = builder.userAccessRight;
        }

        [JsonProperty("userId")]
        public string UserId
        {
            get => this.userId;
            set => this.userId = value;
        }

        /// <summary>
        /// StringEnumConverter writes the member's name, so the JSON carries text rather than the
        /// numeric value.
        /// </summary>
        [JsonProperty("userAccessRight")]
        [JsonConverter(typeof(StringEnumConverter))]
        public UserAccessRight UserAccessRight
        {
            get => userAccessRight;
            set => userAccessRight = value;
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(this.GetType().FullName);
            builder.Append("[");
            StringUtil.Append(builder, "UserId", this.UserId).Append(",");
            StringUtil.Append(builder, "UserAccessRight", this.UserAccessRight);
            builder.Append("]");
            return builder.ToString();
        }

        public static Builder NewUserAccess()
        {
            return new Builder();
        }
        public class Builder
        {
            internal string userId;
            internal UserAccessRight userAccessRight;

            internal Builder()
            {
            }

            public Builder WithUserId(string userId)
            {
                this.userId = userId;
                return this;
            }

            public Builder WithUserAccessRight(UserAccessRight userAccessRight)
            {
                this.userAccessRight = userAccessRight;
                return this;
            }

            /// <summary>
            /// Each call creates a new instance holding the builder's current id and right, so one
            /// builder can produce several entries if its fields are changed between calls.
            /// </summary>
            public UserAccess Build()
            {
                return new UserAccess(this);
            }
        }
    }
}
