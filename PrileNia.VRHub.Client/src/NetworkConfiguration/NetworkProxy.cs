/*
 * Immutable proxy description (mode, address, bypass rules, credential and default-credential
 * flag) built through the nested Builder. Host, Port and Secure are derived from the address on
 * each read. The nullable flags tell "not set" apart from false, and the configuration manager
 * uses that to decide whether to override what the base WebProxy already has.
 */
using System;
using System.Text;

using PrileNia.VRHub.Client.Utilities;

namespace PrileNia.VRHub.Client.NetworkConfiguration {
    public class NetworkProxy {
        private NetworkProxyMode mode;
        private string address;
        /// <summary>
        /// Null means not set. The Builder can only store a bool, so the field stays null only if
        /// WithBypassOnLocal is never called.
        /// </summary>
        private bool? bypassOnLocal;
        private string[] bypassList;
        private NetworkCredential credential;
        private bool? useDefaultCredentials;

        private NetworkProxy(Builder builder) {
            mode = builder.mode;
            address = builder.address;
            bypassOnLocal = builder.bypassOnLocal;
            bypassList = builder.bypassList;
            credential = builder.credential;
            useDefaultCredentials = builder.useDefaultCredentials;
        }

        public NetworkProxyMode Mode {
            get {
                return mode;
            }
        }

        public string Address {
            get {
                return address;
            }
        }

        public string Host {
            get {
                // Each of these three parses Address again, so a null or relative address makes
                // them throw.
                return new Uri(address).Host;
            }
        }

        public int Port {
            get {
                return new Uri(address).Port;
            }
        }

        public bool Secure {
            get {
                return IsSecure(new Uri(address));
            }
        }

        public bool? BypassOnLocal {
            get {
                return bypassOnLocal;
            }
        }

        public string[] BypassList {
            get {
                return bypassList;
            }
        }

        public NetworkCredential Credential {
            get {
                return credential;
            }
        }

        public bool? UseDefaultCredentials {
            get {
                return useDefaultCredentials;
            }
        }

        internal static bool IsSecure(Uri address) {
            // Case-insensitive; only https counts as secure, and the manager rejects proxies where
            // this is true.
            return address.Scheme.ToLower().Equals("https");
        }

        public void OnCredential(Action<NetworkCredential> credentialAction) {
            OnCredential<object>(null, credential =>
            {
                credentialAction.Invoke(credential);
                return null;
            });
        }

        public T OnCredential<T>(Func<T> func, Func<NetworkCredential, T> credentialFunc) {
            // A credential with an empty user name is treated as none, the same way the manager
            // ignores it when building the WebProxy.
            if (credential != null && !string.IsNullOrEmpty(credential.UserName)) {
                return credentialFunc.Invoke(credential);
            }
            if (func != null) {
                return func.Invoke();
            }
            // With neither a usable credential nor a fallback, default(T) is returned.
            return default(T);
        }

        public override string ToString() {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(GetType().FullName);
            stringBuilder.Append("[");
            StringUtil.Append(stringBuilder, "Mode", Mode).Append(",");
            StringUtil.Append(stringBuilder, "Address", Address).Append(",");
            // Nullable values print as the word null instead of being left out.
            StringUtil.Append(stringBuilder, "BypassOnLocal", BypassOnLocal == null ? "null" : BypassOnLocal.Value.ToString()).Append(",");
            if (BypassList == null) {
                stringBuilder.Append("BypassList=null").Append(",");
            } else {
                stringBuilder.Append("BypassList=[");
                for (int i = 0; i < BypassList.Length; i++) {
                    // Items are joined with commas inside brackets, e.g. BypassList=[a,b].
                    stringBuilder.Append(BypassList[i].ToString());
                    if (i != BypassList.Length - 1) {
                        stringBuilder.Append(",");
                    }
                }
                stringBuilder.Append("]").Append(",");
            }
            // The credential's own ToString masks its password.
            StringUtil.Append(stringBuilder, "Credential", credential == null ? "null" : credential.ToString()).Append(",");
            StringUtil.Append(stringBuilder, "UseDefaultCredentials", UseDefaultCredentials == null ? "null" : UseDefaultCredentials.Value.ToString());
            stringBuilder.Append("]");
            return stringBuilder.ToString();
        }

        public static Builder NewNetworkProxy() {
            return new Builder();
        }

        public class Builder {

            /// <summary>
            /// The private NetworkProxy constructor reads these fields when Build is called, so a
            /// builder can be reused and each Build takes the values set so far.
            /// </summary>
            internal NetworkProxyMode mode;
            internal string address;
            internal bool? bypassOnLocal;
            internal string[] bypassList;
            internal NetworkCredential credential;
            internal bool? useDefaultCredentials;

            internal Builder() {
            }

            public Builder WithMode(NetworkProxyMode mode) {
                this.mode = mode;
                return this;
            }

            public Builder WithAddress(string address) {
                this.address = address;
                return this;
            }

            public Builder WithBypassOnLocal(bool bypassOnLocal) {
                this.bypassOnLocal = bypassOnLocal;
                return this;
            }

            public Builder WithBypassList(string[] bypassList) {
                this.bypassList = bypassList;
                return this;
            }

            public Builder WithCredential(NetworkCredential credential) {
                this.credential = credential;
                return this;
            }

            /// <summary>
            /// Because this takes bool rather than bool?, a call always sets a value.
            /// GetEffectiveProxy calls it and WithBypassOnLocal, so its snapshots always carry both
            /// flags.
            /// </summary>
            public Builder WithUseDefaultCredentials(bool useDefaultCredentials) {
                this.useDefaultCredentials = useDefaultCredentials;
                return this;
            }

            public NetworkProxy Build() {
                return new NetworkProxy(this);
            }
        }
    }
}
