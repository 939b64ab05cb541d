/*
 * Holds a name, type and scheme that together say which scheme one client instance uses. The
 * values are set through the nested Builder and are read-only afterwards. NetworkClient matches
 * instances on Name and Type and returns Scheme. Fields never set on the builder stay null, or
 * default(NetworkClientScheme) for the scheme.
 */
using System.Text;
using PrileNia.VRHub.Client.Utilities;

namespace PrileNia.VRHub.Client.NetworkConfiguration
{
    public class NetworkClientInstance
    {
        private string name;
        private string type;
        private NetworkClientScheme scheme;

        private NetworkClientInstance(Builder builder)
        {
            name = builder.name;
            type = builder.type;
            scheme = builder.scheme;
        }

        public string Name
        {
            get
            {
                return name;
            }
        }

        public string Type
        {
            get
            {
                return type;
            }
        }

        public NetworkClientScheme Scheme
        {
            get
            {
                return scheme;
            }
        }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.Append(GetType().FullName);
            stringBuilder.Append("[");
            StringUtil.Append(stringBuilder, "Name", Name).Append(",");
            StringUtil.Append(stringBuilder, "Type", Type).Append(",");
            // The output has the form FullName[Name…,Type…,Scheme…], with each part written by
            // StringUtil.Append.
            StringUtil.Append(stringBuilder, "Scheme", Scheme);
            stringBuilder.Append("]");
            return stringBuilder.ToString();
        }

        public static Builder NewNetworkClientInstance()
        {
            return new Builder();
        }

        public class Builder
        {
            internal string name;
            internal string type;
            internal NetworkClientScheme scheme;

            internal Builder()
            {
            }

            public Builder WithName(string name)
            {
                this.name = name;
                return this;
            }

            public Builder WithType(string type)
            {
                this.type = type;
                return this;
            }

            public Builder WithScheme(NetworkClientScheme scheme)
            {
                this.scheme = scheme;
                return this;
            }

            public Builder WithScheme(string scheme)
            {
                // The string form is parsed case-insensitively after '+' becomes '_'; an unknown
                // name throws.
                this.scheme = scheme.ToNetworkClientScheme();
                return this;
            }

            public NetworkClientInstance Build()
            {
                // Each Build copies the builder's current values, so one builder can produce
                // several instances.
                return new NetworkClientInstance(this);
            }
        }
    }
}
