/*
 * Describes which scheme each named client instance uses, built through the nested Builder.
 * GetInstanceScheme returns the scheme of the first instance matching both name and type, or else
 * the default scheme. HasUdpProtocol and IsWssOnly summarize the default scheme together with
 * every instance. The built object keeps the builder's list reference, so later changes through
 * that builder are visible in it.
 */
using System.Collections.Generic;
using System.Text;
using PrileNia.VRHub.Client.Utilities;

namespace PrileNia.VRHub.Client.NetworkConfiguration
{
    public class NetworkClient
    {
        private NetworkClientScheme defaultScheme;
        private List<NetworkClientInstance> instances;

        /// <summary>
        /// The instance list is shared with the builder, not copied.
        /// </summary>
        private NetworkClient(Builder builder)
        {
            defaultScheme = builder.defaultScheme;
            instances = builder.instances;
        }

        public NetworkClientScheme DefaultScheme
        {
            get
            {
                return defaultScheme;
            }
        }

        public List<NetworkClientInstance> Instances
        {
            get
            {
                return instances;
            }
        }

        /// <summary>
        /// True when the default scheme or any instance uses RUDP_WS_AES, the only scheme
        /// IsUdpProtocol accepts.
        /// </summary>
        internal bool HasUdpProtocol
        {
            get
            {
                if (defaultScheme.IsUdpProtocol())
                {
                    return true;
                }

                foreach (var instance in instances)
                {
                    if (instance.Scheme.IsUdpProtocol())
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Example: default WSS with instances [WSS, WS_AES] gives false; default WSS with no
        /// instances gives true.
        /// </summary>
        internal bool IsWssOnly
        {
            get
            {
                if (!defaultScheme.Equals(NetworkClientScheme.WSS))
                {
                    return false;
                }

                foreach (var instance in instances)
                {
                    if (!instance.Scheme.Equals(NetworkClientScheme.WSS))
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// The first match wins, so later duplicates with the same name and type are never
        /// returned.
        /// </summary>
        public NetworkClientScheme GetInstanceScheme(string name, string type)
        {
            foreach (var instance in instances)
            {
                if (instance.Name.Equals(name) && instance.Type.Equals(type))
                {
                    return instance.Scheme;
                }
            }

            return defaultScheme;
        }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.Append(GetType().FullName);
            stringBuilder.Append("[");
            StringUtil.Append(stringBuilder, "DefaultScheme", DefaultScheme).Append(",");
            stringBuilder.Append("Instances=[");
            // Instances are joined with commas and no trailing comma; an empty list gives
            // "Instances=[]".
            for (int i = 0; i < Instances.Count; i++)
            {
                stringBuilder.Append(Instances[i].ToString());
                if (i != Instances.Count - 1)
                {
                    stringBuilder.Append(",");
                }
            }
            stringBuilder.Append("]");
            stringBuilder.Append("]");
            return stringBuilder.ToString();
        }

        public static Builder NewNetworkClient()
        {
            return new Builder();
        }

        public class Builder
        {
            /// <summary>
            /// Holds default(NetworkClientScheme) until WithDefaultScheme is called.
            /// </summary>
            internal NetworkClientScheme defaultScheme;
            internal List<NetworkClientInstance> instances = new List<NetworkClientInstance>();

            internal Builder()
            {
            }

            public Builder WithDefaultScheme(NetworkClientScheme defaultScheme)
            {
                this.defaultScheme = defaultScheme;
                return this;
            }

            public Builder WithDefaultScheme(string defaultScheme)
            {
                // Parsed with ToNetworkClientScheme, e.g. "rudp+ws+aes" becomes RUDP_WS_AES; an
                // unknown name throws from Enum.Parse.
                this.defaultScheme = defaultScheme.ToNetworkClientScheme();
                return this;
            }

            public Builder WithInstance(NetworkClientInstance instance)
            {
                instances.Add(instance);
                return this;
            }

            public Builder WithInstance(List<NetworkClientInstance> instances)
            {
                // Replaces the whole list, discarding earlier single additions; later
                // WithInstance(instance) calls add to the caller's list.
                this.instances = instances;
                return this;
            }

            public NetworkClient Build()
            {
                return new NetworkClient(this);
            }
        }
    }
}
