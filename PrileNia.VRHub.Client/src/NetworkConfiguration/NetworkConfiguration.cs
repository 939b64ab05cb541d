/*
 * Collects networking settings: certificate-validation skipping, TLS protocol, service connection
 * limit, gateway bypass, an optional proxy, the client scheme map and bandwidth control. The
 * Builder starts from the DEFAULT_ constants and a freshly built NetworkClient and
 * NetworkBandwidthControl. As a result, only the proxy is null unless set. Public access is
 * read-only, but internal setters let code in the same assembly change a built configuration.
 */
using System.Net;
using System.Text;
using PrileNia.VRHub.Client.Utilities;

namespace PrileNia.VRHub.Client.NetworkConfiguration
{
    public class NetworkConfiguration
    {
        public const bool DEFAULT_SKIP_CERTIFICATE_VALIDATION = false;
        /// <summary>
        /// A System.Net.SecurityProtocolType member, used as the initial TLS protocol value in the
        /// Builder.
        /// </summary>
        public const SecurityProtocolType DEFAULT_SECURITY_PROTOCOL = SecurityProtocolType.Tls12;
        public const int DEFAULT_SERVICE_CONNECTION_LIMIT = 8;
        public const bool DEFAULT_BYPASS_ON_GATEWAY = true;

        private bool skipCertificateValidation;
        private SecurityProtocolType securityProtocol;
        private int serviceConnectionLimit;
        private bool bypassOnGateway;

        /// <summary>
        /// Stays null unless WithProxy or SetProxy provides one.
        /// </summary>
        private NetworkProxy proxy;

        private NetworkClient client;
        private NetworkBandwidthControl bandwidthControl;

        /// <summary>
        /// Copies references, so the client and bandwidth-control objects are shared with the
        /// builder and any other configuration built from it.
        /// </summary>
        private NetworkConfiguration(Builder builder)
        {
            skipCertificateValidation = builder.skipCertificateValidation;
            securityProtocol = builder.securityProtocol;
            serviceConnectionLimit = builder.serviceConnectionLimit;
            bypassOnGateway = builder.bypassOnGateway;

            proxy = builder.proxy;

            client = builder.client;
            bandwidthControl = builder.bandwidthControl;
        }

        public bool SkipCertificateValidation
        {
            get
            {
                return skipCertificateValidation;
            }
        }

        public SecurityProtocolType SecurityProtocol
        {
            get
            {
                return securityProtocol;
            }
        }

        public int ServiceConnectionLimit
        {
            get
            {
                return serviceConnectionLimit;
            }
        }

        public bool BypassOnGateway
        {
            get
            {
                return bypassOnGateway;
            }
        }

        public NetworkProxy Proxy
        {
            get
            {
                return proxy;
            }
        }

        public NetworkClient Client
        {
            get
            {
                return client;
            }
        }

        public NetworkBandwidthControl BandwidthControl
        {
            get
            {
                return bandwidthControl;
            }
        }

        /// <summary>
        /// These setters change the object in place, so every holder of this configuration sees the
        /// new value.
        /// </summary>
        internal void SetSkipCertificateValidation(bool skipCertificateValidation)
        {
            this.skipCertificateValidation = skipCertificateValidation;
        }

        internal void SetSecurityProtocol(SecurityProtocolType securityProtocol)
        {
            this.securityProtocol = securityProtocol;
        }

        internal void SetServiceConnectionLimit(int serviceConnectionLimit)
        {
            this.serviceConnectionLimit = serviceConnectionLimit;
        }

        internal void SetBypassOnGateway(bool bypassOnGateway)
        {
            this.bypassOnGateway = bypassOnGateway;
        }

        internal void SetProxy(NetworkProxy proxy)
        {
            this.proxy = proxy;
        }

        internal void SetClient(NetworkClient client)
        {
            this.client = client;
        }

        internal void SetBandwidthControl(NetworkBandwidthControl bandwidthControl)
        {
            this.bandwidthControl = bandwidthControl;
        }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.Append(GetType().FullName);
            stringBuilder.Append("[");
            // The output has the form FullName[SkipCertificateValidation…,…,BandwidthControl…],
            // and a null proxy is passed to StringUtil.Append as is.
            StringUtil.Append(stringBuilder, "SkipCertificateValidation", SkipCertificateValidation).Append(",");
            StringUtil.Append(stringBuilder, "SecurityProtocol", SecurityProtocol).Append(",");
            StringUtil.Append(stringBuilder, "ServiceConnectionLimit", ServiceConnectionLimit).Append(",");
            StringUtil.Append(stringBuilder, "BypassOnGateway", BypassOnGateway).Append(",");
            StringUtil.Append(stringBuilder, "Proxy", Proxy).Append(",");
            StringUtil.Append(stringBuilder, "Client", Client).Append(",");
            StringUtil.Append(stringBuilder, "BandwidthControl", BandwidthControl);
            stringBuilder.Append("]");
            return stringBuilder.ToString();
        }

        public static Builder NewNetworkConfiguration()
        {
            return new Builder();
        }

        public class Builder
        {
            /// <summary>
            /// Field initializers apply the DEFAULT_ constants, so a bare Build gives false, Tls12,
            /// 8 and true.
            /// </summary>
            internal bool skipCertificateValidation = DEFAULT_SKIP_CERTIFICATE_VALIDATION;
            internal SecurityProtocolType securityProtocol = DEFAULT_SECURITY_PROTOCOL;
            internal int serviceConnectionLimit = DEFAULT_SERVICE_CONNECTION_LIMIT;
            internal bool bypassOnGateway = DEFAULT_BYPASS_ON_GATEWAY;

            internal NetworkProxy proxy;

            /// <summary>
            /// The default client has default(NetworkClientScheme) and no instances, so its
            /// GetInstanceScheme always returns that default.
            /// </summary>
            internal NetworkClient client = NetworkClient.NewNetworkClient().Build();
            internal NetworkBandwidthControl bandwidthControl = NetworkBandwidthControl.NewNetworkBandwidthControl().Build();

            internal Builder()
            {
            }

            public Builder WithSkipCertificateValidation(bool skipCertificateValidation)
            {
                this.skipCertificateValidation = skipCertificateValidation;
                return this;
            }

            public Builder WithSecurityProtocol(SecurityProtocolType securityProtocol)
            {
                this.securityProtocol = securityProtocol;
                return this;
            }

            public Builder WithServiceConnectionLimit(int serviceConnectionLimit)
            {
                this.serviceConnectionLimit = serviceConnectionLimit;
                return this;
            }

            public Builder WithBypassOnGateway(bool bypassOnGateway)
            {
                this.bypassOnGateway = bypassOnGateway;
                return this;
            }

            public Builder WithProxy(NetworkProxy proxy)
            {
                // Accepts null, which leaves the configuration without a proxy.
                this.proxy = proxy;
                return this;
            }

            public Builder WithClient(NetworkClient client)
            {
                this.client = client;
                return this;
            }

            public Builder WithBandwidthControl(NetworkBandwidthControl bandwidthControl)
            {
                this.bandwidthControl = bandwidthControl;
                return this;
            }

            public NetworkConfiguration Build()
            {
                // Each call creates a new configuration from the builder's current values, but the
                // client and bandwidth-control objects are shared rather than copied.
                return new NetworkConfiguration(this);
            }
        }
    }
}
