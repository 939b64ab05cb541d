/*
 * Keeps the process-wide network settings in one NetworkConfiguration. It pushes the parts that
 * map to .NET globals (security protocol, default connection limit and default web proxy) into
 * ServicePointManager and WebRequest. Every property reads or writes under the single sync lock.
 * Setters that validate do so before storing, so a rejected value throws and leaves the previous
 * settings in place. Proxy settings are resolved into a WebProxy and recorded as EffectiveProxy,
 * which OnProxy uses to choose between proxy and direct code paths.
 */
using PrileNia.VRHub.Client.Utilities.Logging;
using System;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;

namespace PrileNia.VRHub.Client.NetworkConfiguration {
    public static class NetworkConfigurationManager {

        private static readonly ILogger logger = LoggerFactory.GetLogger();

        /// <summary>
        /// Starts from the builder's defaults, which the static constructor applies to the globals.
        /// </summary>
        private static NetworkConfiguration networkConfiguration = NetworkConfiguration.NewNetworkConfiguration().Build();
        /// <summary>
        /// Snapshot of the proxy actually installed, rebuilt by UpdateProxy; it is null while no
        /// proxy is active.
        /// </summary>
        private static NetworkProxy effectiveProxy;

        private static object sync = new object();

        static NetworkConfigurationManager() {
            Lock(() =>
            {
                // Installed once for the whole process. It reads SkipCertificateValidation on each
                // call, so later changes apply without reinstalling it.
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);
                UpdateNetworkConfiguration();
            });
        }

        public static NetworkConfiguration NetworkConfiguration {
            get {
                return Lock(() =>
                {
                    return networkConfiguration;
                });
            }

            set {
                Lock(() =>
                {
                    logger.Debug("Update network configuration: {0}", value);
                    // Both checks use the incoming configuration's own client, because that client
                    // is installed together with them.
                    ValidateBypassOnGateway(value.BypassOnGateway, value.Client);
                    ValidateProxy(value.Proxy, value.Client);
                    networkConfiguration = value;
                    // Replacing the whole configuration reapplies all three globals.
                    UpdateNetworkConfiguration();
                });
            }
        }

        public static bool SkipCertificateValidation {
            get {
                return Lock(() =>
                {
                    return networkConfiguration.SkipCertificateValidation;
                });
            }

            set {
                Lock(() =>
                {
                    logger.Debug("Update skip certificate validation: {0}", value);
                    // Nothing else needs updating, because the validation callback reads this flag
                    // on each handshake.
                    networkConfiguration.SetSkipCertificateValidation(value);
                });
            }
        }

        public static SecurityProtocolType SecurityProtocol {
            get {
                return Lock(() =>
                {
                    return networkConfiguration.SecurityProtocol;
                });
            }

            set {
                Lock(() =>
                {
                    networkConfiguration.SetSecurityProtocol(value);
                    UpdateSecurityProtocol();
                });
            }
        }

        public static int ServiceConnectionLimit {
            get {
                return Lock(() =>
                {
                    return networkConfiguration.ServiceConnectionLimit;
                });
            }

            set {
                Lock(() =>
                {
                    networkConfiguration.SetServiceConnectionLimit(value);
                    UpdateServiceConnectionLimit();
                });
            }
        }

        public static bool BypassOnGateway {
            get {
                return Lock(() =>
                {
                    return networkConfiguration.BypassOnGateway;
                });
            }
            set {
                Lock(() =>
                {
                    logger.Debug("Update bypass on gateway: {0}", value);
                    // Checked against the current client; false is accepted only for a WSS-only
                    // client. The value is only stored, and no global is updated for it here.
                    ValidateBypassOnGateway(value, networkConfiguration.Client);
                    networkConfiguration.SetBypassOnGateway(value);
                });
            }
        }

        public static NetworkProxy Proxy {
            get {
                return Lock(() =>
                {
                    return networkConfiguration.Proxy;
                });
            }

            set {
                Lock(() =>
                {
                    // Validated against the current client, then installed right away as the
                    // default web proxy.
                    ValidateProxy(value, networkConfiguration.Client);
                    networkConfiguration.SetProxy(value);
                    UpdateProxy();
                });
            }
        }

        public static NetworkProxy EffectiveProxy {
            get {
                return Lock(() =>
                {
                    return effectiveProxy;
                });
            }
        }

        public static NetworkClient Client {
            get {
                return Lock(() =>
                {
                    return networkConfiguration.Client;
                });
            }

            set {
                Lock(() =>
                {
                    logger.Debug("Update client: {0}", value);
                    // The new client is checked against the stored proxy and bypass flag. E.g.
                    // switching to a client with UDP while a proxy is active throws, so the proxy
                    // has to be cleared first.
                    ValidateBypassOnGateway(networkConfiguration.BypassOnGateway, value);
                    ValidateProxy(networkConfiguration.Proxy, value);
                    networkConfiguration.SetClient(value);
                });
            }
        }

        public static NetworkBandwidthControl BandwidthControl {
            get {
                return Lock(() =>
                {
                    return networkConfiguration.BandwidthControl;
                });
            }

            set {
                Lock(() =>
                {
                    logger.Debug("Update bandwidth control: {0}", value);
                    networkConfiguration.SetBandwidthControl(value);
                });
            }
        }

        public static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) {
            // Accepts a certificate that has no policy errors, or any certificate while skipping
            // is on. Otherwise it logs the errors and rejects the certificate.
            if (sslPolicyErrors == SslPolicyErrors.None || SkipCertificateValidation) {
                return true;
            }
            logger.Error("Certificate error: {0}", sslPolicyErrors);
            return false;
        }

        public static void OnProxy(Action<NetworkProxy> proxyAction) {
            // Runs the action only when a proxy is active; with none, the null fallback means
            // nothing runs.
            OnProxy<object>(null, proxy =>
            {
                proxyAction.Invoke(proxy);
                return null;
            });
        }

        public static T OnProxy<T>(Func<T> func, Func<NetworkProxy, T> proxyFunc) {
            // Read once under the lock; the chosen callback then runs outside the lock.
            NetworkProxy proxy = EffectiveProxy;
            // A non-null proxy in NONE mode counts as no proxy, the same rule UpdateProxy uses.
            if (proxy != null && !proxy.Mode.Equals(NetworkProxyMode.NONE)) {
                return proxyFunc.Invoke(proxy);
            }
            if (func != null) {
                return func.Invoke();
            }
            // With no proxy and no fallback the result is default(T), e.g. null or 0.
            return default(T);
        }

        private static void UpdateNetworkConfiguration() {
            UpdateSecurityProtocol();
            UpdateServiceConnectionLimit();
            UpdateProxy();
        }

        private static void UpdateSecurityProtocol() {
            SecurityProtocolType securityProtocol = networkConfiguration.SecurityProtocol;
            // Writes only when the value changes, which also limits the debug log to real updates.
            if (ServicePointManager.SecurityProtocol != securityProtocol) {
                logger.Debug("Update security protocol: {0}", securityProtocol);
                ServicePointManager.SecurityProtocol = securityProtocol;
            }
        }

        public static SslProtocols ToSslProtocols(this SecurityProtocolType securityProtocol) {
            switch (securityProtocol) {
                case SecurityProtocolType.SystemDefault:
                    // SystemDefault maps to SslProtocols.None, which leaves the choice to the
                    // operating system.
                    return SslProtocols.None;
                case SecurityProtocolType.Ssl3:
                    return SslProtocols.Ssl3;
                case SecurityProtocolType.Tls:
                    return SslProtocols.Tls;
                case SecurityProtocolType.Tls11:
                    return SslProtocols.Tls11;
                case SecurityProtocolType.Tls12:
                    return SslProtocols.Tls12;
                case SecurityProtocolType.Tls13:
                    return SslProtocols.Tls13;
                // Combined flag values, such as Tls12 | Tls13, match no single case and throw.
                default:
                    throw new ArgumentException("Security protocol not supported: " + securityProtocol);
            }
        }

        private static void UpdateServiceConnectionLimit() {
            int serviceConnectionLimit = networkConfiguration.ServiceConnectionLimit;
            if (ServicePointManager.DefaultConnectionLimit != serviceConnectionLimit) {
                logger.Debug("Update service connection limit: {0}", serviceConnectionLimit);
                ServicePointManager.DefaultConnectionLimit = serviceConnectionLimit;
            }
        }

        private static void ValidateBypassOnGateway(bool bypassOnGateway, NetworkClient client) {
            // True is always accepted; false passes only for a WSS-only client.
            if (!bypassOnGateway && !client.IsWssOnly) {
                throw new ArgumentException("Bypass on gateway can only be used with WSS scheme");
            }
        }

        private static void ValidateProxy(NetworkProxy proxy, NetworkClient client) {
            // A null proxy or NONE mode skips every check.
            if (proxy != null) {
                if (!proxy.Mode.Equals(NetworkProxyMode.NONE)) {
                    if (proxy.Mode.Equals(NetworkProxyMode.MANUAL)) {
                        // Manual proxies must use a plain address, because Secure is true only for
                        // https.
                        if (proxy.Secure) {
                            throw new ArgumentException("Secure proxy connection not supported");
                        }
                    } else if (proxy.Mode.Equals(NetworkProxyMode.SYSTEM)) {
                        // System mode checks the proxy the OS reports at this moment, and throws
                        // if it has no address or an https one.
                        WebProxy systemWebProxy = GetSystemWebProxy();
                        if (systemWebProxy.Address == null) {
                            throw new ArgumentNullException("System web proxy address not set");
                        }
                        if (NetworkProxy.IsSecure(systemWebProxy.Address)) {
                            throw new ArgumentException("Secure proxy connection not supported");
                        }
                    }
                    // Any active proxy, manual or system, rules out clients that use UDP.
                    if (client.HasUdpProtocol) {
                        throw new ArgumentException("Proxy can only be used without UDP protocol");
                    }
                }
            }
        }

        private static void UpdateProxy() {
            NetworkProxy proxy = networkConfiguration.Proxy;
            logger.Debug("Update proxy: {0}", proxy);
            // Clearing sets the global default proxy to null, so web requests go direct.
            if (proxy == null || proxy.Mode.Equals(NetworkProxyMode.NONE)) {
                effectiveProxy = null;
                WebRequest.DefaultWebProxy = null;
                return;
            }
            WebProxy webProxy;
            if (proxy.Mode.Equals(NetworkProxyMode.MANUAL)) {
                // Manual mode starts from the configured address alone.
                webProxy = new WebProxy(proxy.Address);
            } else if (proxy.Mode.Equals(NetworkProxyMode.SYSTEM)) {
                WebProxy systemWebProxy = GetSystemWebProxy();
                // System mode copies the OS proxy's address, bypass settings and
                // default-credential flag into a new WebProxy instead of installing the OS object
                // itself.
                webProxy = new WebProxy(systemWebProxy.Address);
                webProxy.BypassProxyOnLocal = systemWebProxy.BypassProxyOnLocal;
                webProxy.BypassList = systemWebProxy.BypassList;
                if (systemWebProxy.Credentials != null) {
                    // Only plain NetworkCredential objects are copied; other credential types are
                    // left off the new proxy.
                    if (systemWebProxy.Credentials is System.Net.NetworkCredential credential) {
                        webProxy.Credentials = new System.Net.NetworkCredential(credential.UserName, credential.Password, credential.Domain);
                    }
                }
                webProxy.UseDefaultCredentials = systemWebProxy.UseDefaultCredentials;
            } else {
                throw new ArgumentException("Proxy mode not supported: " + proxy.Mode);
            }
            // Explicit settings then override the base from either mode. Each helper skips null or
            // empty values and keeps the base value, e.g. a system proxy with an OS bypass list
            // and an empty configured list keeps the OS list.
            UpdateBypassOnLocal(webProxy, proxy);
            UpdateBypassList(webProxy, proxy);
            UpdateProxyCredentials(webProxy, proxy.Credential);
            UpdateUseDefaultCredentials(webProxy, proxy);
            // EffectiveProxy reflects the merged values, not the raw configuration, so OnProxy
            // callers see what was installed.
            effectiveProxy = GetEffectiveProxy(webProxy, proxy);
            WebRequest.DefaultWebProxy = webProxy;
        }

        private static void UpdateBypassOnLocal(WebProxy webProxy, NetworkProxy proxy) {
            if (proxy.BypassOnLocal != null) {
                webProxy.BypassProxyOnLocal = proxy.BypassOnLocal.Value;
            }
        }

        private static void UpdateBypassList(WebProxy webProxy, NetworkProxy proxy) {
            if (proxy.BypassList != null && proxy.BypassList.Length != 0) {
                webProxy.BypassList = proxy.BypassList;
            }
        }

        private static void UpdateProxyCredentials(WebProxy webProxy, NetworkCredential credential) {
            // A credential without a user name is ignored, which keeps any credential copied from
            // the system proxy.
            if (credential != null && !string.IsNullOrEmpty(credential.UserName)) {
                webProxy.Credentials = new System.Net.NetworkCredential(credential.UserName, credential.Password, credential.Domain);
            }
        }

        private static void UpdateUseDefaultCredentials(WebProxy webProxy, NetworkProxy proxy) {
            if (proxy.UseDefaultCredentials != null) {
                webProxy.UseDefaultCredentials = proxy.UseDefaultCredentials.Value;
            }
        }

        /// <summary>
        /// The snapshot always has BypassOnLocal and UseDefaultCredentials set, because they come
        /// from the WebProxy and not from the nullable configuration.
        /// </summary>
        private static NetworkProxy GetEffectiveProxy(WebProxy webProxy, NetworkProxy proxy) {
            NetworkProxy.Builder builder = NetworkProxy.NewNetworkProxy();
            builder.WithMode(proxy.Mode);
            builder.WithAddress(webProxy.Address.ToString());
            builder.WithBypassOnLocal(webProxy.BypassProxyOnLocal);
            builder.WithBypassList(webProxy.BypassList);
            builder.WithUseDefaultCredentials(webProxy.UseDefaultCredentials);
            if (webProxy.Credentials != null) {
                if (webProxy.Credentials is System.Net.NetworkCredential credential) {
                    builder.WithCredential(NetworkCredential.NewNetworkCredential()
                            .WithDomain(credential .Domain)
                            .WithUserName(credential.UserName)
                            .WithPassword(credential.Password)
                            .Build());
                }
            }
            return builder.Build();
        }

        private static WebProxy GetSystemWebProxy() {
            IWebProxy systemWebProxy = WebRequest.GetSystemWebProxy();
            // A runtime that returns a WebProxy directly has it used as is.
            if (systemWebProxy as WebProxy != null) {
                logger.Debug("Get system web proxy via Mono runtime");
                return systemWebProxy as WebProxy;
            }
            try {
                logger.Debug("Get system web proxy via .NET runtime");
                // https://referencesource.microsoft.com/#System/net/System/Net/WebProxy.cs,d9e9174047c1f4b5
                FieldInfo field = systemWebProxy.GetType().GetField("webProxy", BindingFlags.Instance | BindingFlags.NonPublic);
                return (WebProxy)field.GetValue(systemWebProxy);
            } catch (Exception e) {
                logger.Warn("Unable to get wrapped web proxy of system web proxy", e);
            }
            throw new ArgumentException("System web proxy not supported on your platform");
        }

        private static void Lock(Action action) {
            // One lock covers every property and update, so readers of these properties never see
            // a half-applied change.
            lock (sync) {
                action.Invoke();
            }
        }

        private static R Lock<R>(Func<R> func) {
            lock (sync) {
                return func.Invoke();
            }
        }
    }
}
