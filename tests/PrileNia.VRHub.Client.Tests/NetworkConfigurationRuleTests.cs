/*
 * Checks the rules NetworkConfigurationManager enforces between proxy, client schemes and gateway
 * bypass, how a discovered service picks its endpoint from an instance scheme, and how credential
 * and bandwidth texts parse and print. Each setting is checked against the settings already in
 * place, so the same value is accepted or refused depending on what was set before it. The tests
 * therefore set values in a fixed order and then assert that a refused set left the earlier state
 * as it was. The Proxy and Client helpers build the values through their builders.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using PrileNia.BlueCloud.Client.Model.ExtendedReality;
using PrileNia.VRHub.Client.NetworkConfiguration;
using PrileNia.VRHub.Client.Utilities;
using Xunit;
using NetworkConfig = PrileNia.VRHub.Client.NetworkConfiguration.NetworkConfiguration;
using NetworkCredential = PrileNia.VRHub.Client.NetworkConfiguration.NetworkCredential;

namespace PrileNia.VRHub.Client.Tests
{
    /// <summary>
    /// What the network settings accept and how their text forms read; each test puts the
    /// process-wide settings back.
    /// </summary>
    public class NetworkConfigurationRuleTests
    {
        /// <summary>
        /// Builds a proxy from mode and address alone; the address may be null, as it is for mode
        /// NONE.
        /// </summary>
        private static NetworkProxy Proxy(NetworkProxyMode mode, string address)
        {
            return NetworkProxy.NewNetworkProxy().WithMode(mode).WithAddress(address).Build();
        }

        /// <summary>
        /// Gives the client a default scheme and, when lobby is given, one instance named "lobby"
        /// of type "default" with that scheme, so one instance can differ from the default.
        /// </summary>
        private static NetworkClient Client(NetworkClientScheme defaultScheme, NetworkClientScheme? lobby = null)
        {
            NetworkClient.Builder builder = NetworkClient.NewNetworkClient().WithDefaultScheme(defaultScheme);
            // With no lobby scheme the client has no instances, and lookups fall back to the
            // default scheme, as the assertion on GetInstanceScheme further down shows.
            if (lobby != null)
            {
                builder.WithInstance(NetworkClientInstance.NewNetworkClientInstance().WithName("lobby").WithType("default").WithScheme(lobby.Value).Build());
            }
            return builder.Build();
        }

        [Fact]
        public void ProxyIsRefusedWithUdpAndForAnHttpsAddress()
        {
            using (new NetworkSettings())
            {
                // The default scheme is WS_AES but the lobby instance uses RUDP_WS_AES; that UDP
                // instance is what rules out a manual proxy.
                NetworkClient udpLobby = Client(NetworkClientScheme.WS_AES, NetworkClientScheme.RUDP_WS_AES);
                NetworkConfigurationManager.Client = udpLobby;
                // A manual proxy is refused while a UDP instance is configured, and the refusal
                // leaves no effective proxy behind.
                Assert.Throws<ArgumentException>(() => NetworkConfigurationManager.Proxy = Proxy(NetworkProxyMode.MANUAL, "http://127.0.0.1:3128"));
                Assert.Null(NetworkConfigurationManager.EffectiveProxy);

                // Without the UDP instance the same proxy is accepted.
                NetworkConfigurationManager.Client = Client(NetworkClientScheme.WS_AES);
                NetworkConfigurationManager.Proxy = Proxy(NetworkProxyMode.MANUAL, "http://127.0.0.1:3128");
                // The rule also applies the other way: once the proxy is set, a UDP scheme is
                // refused whether it is on an instance or is the default.
                Assert.Throws<ArgumentException>(() => NetworkConfigurationManager.Client = udpLobby);
                Assert.Throws<ArgumentException>(() => NetworkConfigurationManager.Client = Client(NetworkClientScheme.RUDP_WS_AES));
                // An https proxy address is refused even though the client has no UDP instance.
                Assert.Throws<ArgumentException>(() => NetworkConfigurationManager.Proxy = Proxy(NetworkProxyMode.MANUAL, "https://127.0.0.1:3129"));
                // A whole configuration is checked as well; its proxy and client clash, so none of
                // it is applied.
                Assert.Throws<ArgumentException>(() => NetworkConfigurationManager.NetworkConfiguration = NetworkConfig.NewNetworkConfiguration()
                    .WithProxy(Proxy(NetworkProxyMode.MANUAL, "http://127.0.0.1:3128")).WithClient(udpLobby).Build());
                // After the four refusals the http proxy and the WS_AES client are still in place.
                Assert.Equal("127.0.0.1:3128", NetworkConfigurationManager.EffectiveProxy.Host + ":" + NetworkConfigurationManager.EffectiveProxy.Port);
                Assert.Equal(NetworkClientScheme.WS_AES, NetworkConfigurationManager.Client.GetInstanceScheme("lobby", "default"));

                // Mode NONE is no proxy, whatever else is set.
                NetworkConfigurationManager.Proxy = Proxy(NetworkProxyMode.NONE, null);
                // Clearing the proxy with mode NONE lifts the restriction, so the UDP client is
                // accepted on the next line.
                Assert.Null(NetworkConfigurationManager.EffectiveProxy);
                NetworkConfigurationManager.Client = udpLobby;
            }
        }

        [Fact]
        public void GatewayNeedsWssForEveryInstance()
        {
            using (new NetworkSettings())
            {
                // With the starting settings, turning off BypassOnGateway is refused.
                Assert.Throws<ArgumentException>(() => NetworkConfigurationManager.BypassOnGateway = false);
                // The default scheme is WSS but the lobby instance is WS_AES; the rule needs WSS
                // for every instance, not just the default.
                NetworkConfigurationManager.Client = Client(NetworkClientScheme.WSS, NetworkClientScheme.WS_AES);
                Assert.Throws<ArgumentException>(() => NetworkConfigurationManager.BypassOnGateway = false);
                Assert.Throws<ArgumentException>(() => NetworkConfigurationManager.NetworkConfiguration = NetworkConfig.NewNetworkConfiguration()
                    .WithBypassOnGateway(false).Build());
                Assert.True(NetworkConfigurationManager.BypassOnGateway);

                // With WSS everywhere, the bypass can be turned off; after that, a client with any
                // non-WSS scheme is refused and the WSS client stays.
                NetworkConfigurationManager.Client = Client(NetworkClientScheme.WSS, NetworkClientScheme.WSS);
                NetworkConfigurationManager.BypassOnGateway = false;
                Assert.Throws<ArgumentException>(() => NetworkConfigurationManager.Client = Client(NetworkClientScheme.WS_AES));
                Assert.Equal(NetworkClientScheme.WSS, NetworkConfigurationManager.Client.DefaultScheme);
            }
        }

        [Fact]
        public void InstanceSchemeChoosesTheEndpoint()
        {
            using (new NetworkSettings())
            {
                NetworkConfigurationManager.Client = Client(NetworkClientScheme.WS_AES, NetworkClientScheme.WSS);
                // The discovered service offers one endpoint for each of the two schemes.
                DiscoverServiceResult discovered = new DiscoverServiceResult
                {
                    Name = "world",
                    InstanceType = "default",
                    Endpoints = new List<Endpoint>
                    {
                        new Endpoint { Scheme = "ws+aes", Location = "ws+aes://127.0.0.1:1" },
                        new Endpoint { Scheme = "wss", Location = "wss://127.0.0.1:2" },
                    }
                };

                discovered.InstanceName = "lobby";
                // "lobby" has an instance with scheme WSS, so the wss endpoint is chosen.
                Assert.Equal("wss://127.0.0.1:2", discovered.GetClientInstanceParameters().Build().ConnectionUrl);
                discovered.InstanceName = "workshop";
                // "workshop" has no instance in the client, so the default WS_AES picks the ws+aes
                // endpoint.
                Assert.Equal("ws+aes://127.0.0.1:1", discovered.GetClientInstanceParameters().Build().ConnectionUrl);
                // Asking for a scheme that none of the endpoints has is refused.
                Assert.Throws<ArgumentException>(() => discovered.GetClientInstanceParameters("rudp+ws+aes"));
            }
        }

        /// <summary>
        /// The domain ends at the first backslash and the password begins after the first colon, so
        /// later colons stay in the password. A backslash after that colon is part of the password.
        /// Text without a colon gives a null password.
        /// </summary>
        [Theory]
        [InlineData("CORP\\anna:s3cret", "CORP", "anna", "s3cret")]
        [InlineData("anna:s3:cret", null, "anna", "s3:cret")]
        [InlineData("anna:s3\\cret", null, "anna", "s3\\cret")]
        [InlineData("anna", null, "anna", null)]
        public void CredentialTextForms(string text, string domain, string userName, string password)
        {
            NetworkCredential credential = NetworkCredential.Parse(text);

            Assert.Equal((domain, userName, password), (credential.Domain, credential.UserName, credential.Password));
            // Printing gives back the exact input text.
            Assert.Equal(text, credential.GetStringValue());
            Assert.Equal("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes((domain == null ? "" : domain + "\\") + userName + ":" + password)),
                credential.GetBasicAuthorization());
        }

        /// <summary>
        /// A bare "10" gives 10,000,000 and "2;unit=MBPS" gives 2,000,000, so the default unit is
        /// megabits per second. Without a warm-up the period is null, its unit is Seconds and the
        /// cold factor is 3.0; "warmupPeriod=5" with no unit reads as seconds.
        /// </summary>
        [Theory]
        [InlineData("10", 10000000L, null, TimeUnit.Seconds, 3.0)]
        [InlineData("800;unit=BPS", 800L, null, TimeUnit.Seconds, 3.0)]
        [InlineData("2;unit=MBPS;warmupPeriod=250;warmupPeriodUnit=Milliseconds;coldFactor=1.5", 2000000L, 250L, TimeUnit.Milliseconds, 1.5)]
        [InlineData("64000;unit=BPS;warmupPeriod=5", 64000L, 5L, TimeUnit.Seconds, 3.0)]
        public void BandwidthTextForms(string text, long bitsPerSecond, long? warmupPeriod, TimeUnit unit, double coldFactor)
        {
            // The text forms don't depend on the culture: this one writes decimals with a comma.
            CultureInfo culture = CultureInfo.CurrentCulture;
            // In de-DE, "1.5" does not read as one and a half, so a culture-dependent parse or
            // print would fail the coldFactor case.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // The parsed value and the value parsed again from its printed text must agree, so
                // printing loses nothing.
                foreach (NetworkBandwidthControl control in new[] { NetworkBandwidthControl.Parse(text), NetworkBandwidthControl.Parse(NetworkBandwidthControl.Parse(text).GetStringValue()) })
                {
                    Assert.Equal(bitsPerSecond, control.BitsPerSecond);
                    Assert.Equal(warmupPeriod, control.WarmupPeriod);
                    Assert.Equal(unit, control.WarmupPeriodUnit);
                    Assert.Equal(coldFactor, control.ColdFactor);
                }
            }
            finally
            {
                // Restored in finally so a failed assertion does not leave the culture changed for
                // other tests.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Theory]
        [InlineData("fast")]
        [InlineData("0;unit=BPS")]
        public void BandwidthWithoutAPositiveRateIsRefused(string text)
        {
            // "fast" is not a number, and a rate of 0 is not positive.
            Assert.Throws<ArgumentException>(() => NetworkBandwidthControl.Parse(text));
        }
    }
}
