using System;
using System.Text;
using System.Text.RegularExpressions;
using PrileNia.VRHub.Client.Utilities;

namespace PrileNia.VRHub.Client.NetworkConfiguration {
    public class NetworkCredential {
        private const string CREDENTIAL_REGEX = "((?<domain>[^:\\\\]+)\\\\)?(?<user>[^:]+)(:(?<pass>.+))?";

        private string domain;
        private string userName;
        private string password;

        private NetworkCredential(Builder builder) {
            domain = builder.domain;
            userName = builder.userName;
            password = builder.password;
        }

        public string Domain {
            get {
                return domain;
            }
        }

        public string UserName {
            get {
                return userName;
            }
        }

        public string Password {
            get {
                return password;
            }
        }

        public string GetBasicAuthorization() {
            string credential = (domain == null || domain.Length == 0 ? "" : domain + "\\") + userName + ":" + (password == null || password.Length == 0 ? "" : password);
            return "Basic " + Convert.ToBase64String(StringUtil.GetBytes(credential));
        }

        public string GetStringValue() {
            return (domain == null || domain.Length == 0 ? "" : domain + "\\") + userName + (password == null || password.Length == 0 ? "" : ":" + password);
        }

        public override string ToString() {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(GetType().FullName);
            stringBuilder.Append("[");
            StringUtil.Append(stringBuilder, "Domain", Domain).Append(",");
            StringUtil.Append(stringBuilder, "UserName", UserName).Append(",");
            // Shows only whether a password exists, as ******.
            StringUtil.Append(stringBuilder, "Password", Password == null ? null : "******");
            stringBuilder.Append("]");
            return stringBuilder.ToString();
        }

        public static NetworkCredential Parse(string credential) {
            // An empty input cannot match, because the user group needs at least one character, so
            // it throws below.
            Match match = Regex.Match(credential, CREDENTIAL_REGEX);
            if (match.Success) {
                Builder builder = new Builder();
                // Groups that did not take part yield empty strings. These are skipped, so the
                // fields stay null rather than empty.
                StringUtil.IfNotNullOrEmpty(match.Groups["domain"].Value, value =>
                {
                    builder.WithDomain(value);
                });
                StringUtil.IfNotNullOrEmpty(match.Groups["user"].Value, value =>
                {
                    builder.WithUserName(value);
                });
                StringUtil.IfNotNullOrEmpty(match.Groups["pass"].Value, value =>
                {
                    builder.WithPassword(value);
                });
                return builder.Build();
            }
            throw new ArgumentException("Invalid credential: " + credential);
        }

        public static Builder NewNetworkCredential() {
            return new Builder();
        }

        public class Builder {

            /// <summary>
            /// The private NetworkCredential constructor reads these fields directly. The setters
            /// can be called in any order or repeated, and the last value wins.
            /// </summary>
            internal string domain;
            internal string userName;
            internal string password;

            internal Builder() {
            }

            public Builder WithDomain(string domain) {
                this.domain = domain;
                return this;
            }

            public Builder WithUserName(string userName) {
                this.userName = userName;
                return this;
            }

            public Builder WithPassword(string password) {
                this.password = password;
                return this;
            }

            public NetworkCredential Build() {
                return new NetworkCredential(this);
            }
        }
    }
}
