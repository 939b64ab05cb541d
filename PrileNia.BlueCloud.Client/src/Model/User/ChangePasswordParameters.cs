using Newtonsoft.Json;
using PrileNia.VRHub.Client.Utilities;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model.User
{
    /// <summary>
    /// POJO for parameters for changing the password of a user. Unlike the authorization service's
    /// ChangePasswordParameters it names the user by CurrentUsername in the path and needs no
    /// one-time code, since the call carries the access token.
    /// </summary>
    public class ChangePasswordParameters
    {
        private string currentUsername;
        private string newPassword;

        private ChangePasswordParameters(Builder builder)
        {
            currentUsername = builder.currentUsername;
            newPassword = builder.newPassword;
        }

        /// <summary>
        /// Kept out of the JSON body; it names the user in the path.
        /// </summary>
        [JsonIgnore]
        public string CurrentUsername
        {
            get => currentUsername;
            set => currentUsername = value;
        }

        [JsonProperty("newPassword")]
        public string NewPassword
        {
            get => newPassword;
            set => newPassword = value;
        }

        /// <summary>
        /// The new password is always written as "***".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(GetType().FullName);
            sb.Append("[");
            StringUtil.Append(sb, "CurrentUsername", CurrentUsername).Append(",");
            StringUtil.Append(sb, "NewPassword", "***");
            sb.Append("]");
            return sb.ToString();
        }

        public static Builder NewChangePasswordParameters()
        {
            return new Builder();
        }

        public class Builder
        {
            internal string currentUsername;
            internal string newPassword;

            internal Builder()
            {
            }

            public Builder WithCurrentUsername(string currentUsername)
            {
                this.currentUsername = currentUsername;
                return this;
            }

            public Builder WithNewPassword(string newPassword)
            {
                this.newPassword = newPassword;
                return this;
            }

            public ChangePasswordParameters Build()
            {
                return new ChangePasswordParameters(this);
            }
        }
    }
}
