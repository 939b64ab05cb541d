/*
 * Runs the client against a real proxy process and a BackEnd started on a free port to show that
 * process-wide network settings take effect. The settings cover manual proxies for REST and hub
 * traffic, proxy authentication, the TLS protocol choice and bandwidth throttling. Tinyproxy picks
 * a free port, writes its own configuration, starts the proxy and waits until it accepts
 * connections. Tests then read its log to see which requests went through it. Each test nests
 * NetworkSettings, the proxy and the back end in using blocks, so they are disposed in reverse
 * order.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using PrileNia.BlueCloud.Client.Model;
using PrileNia.BlueCloud.Client.Model.Config;
using PrileNia.BlueCloud.Client.Service;
using PrileNia.BlueCloud.Client.Service.Config.V1;
using PrileNia.VRHub.Client.NetworkConfiguration;
using StandIn.BackEnd;
using Xunit;
using NetworkCredential = PrileNia.VRHub.Client.NetworkConfiguration.NetworkCredential;
using TcpClientException = PrileNia.VRHub.Client.Network.TcpClient.TcpClientException;

namespace PrileNia.VRHub.Client.Tests
{
    /// <summary>
    /// tinyproxy on loopback, in the foreground with a configuration of its own; its log names
    /// each request (CONNECT host:port for tunnels). Killed on Dispose.
    /// </summary>
    internal sealed class Tinyproxy : IDisposable
    {
        /// <summary>
        /// The temporary folder holds the configuration and the log, and Dispose deletes it.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory("tinyproxy").FullName;

        private readonly Process process;

        /// <summary>
        /// Each entry in settings is one extra configuration line appended after the fixed ones,
        /// such as a BasicAuth line.
        /// </summary>
        public Tinyproxy(params string[] settings)
        {
            // Binding to port 0 lets the OS choose a free port; the listener is stopped again so
            // the proxy can bind that port.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            string configuration = Path.Combine(folder, "tinyproxy.conf");
            // Only loopback clients are allowed, and the log is written inside the folder so that
            // Log can read it.
            File.WriteAllLines(configuration, new[] { "Port " + Port, "Listen 127.0.0.1", "Allow 127.0.0.1", "Timeout 60", "MaxClients 20",
                "LogLevel Connect", "LogFile \"" + Path.Combine(folder, "tinyproxy.log") + "\"" }.Concat(settings));
            ProcessStartInfo start = new ProcessStartInfo("tinyproxy") { RedirectStandardOutput = true, RedirectStandardError = true };
            // "-d" keeps the proxy in the foreground so this Process object is the one to kill;
            // "-c" names the configuration file.
            start.ArgumentList.Add("-d");
            start.ArgumentList.Add("-c");
            start.ArgumentList.Add(configuration);
            process = Process.Start(start);
            // The empty handlers and asynchronous reads keep draining both pipes, so the proxy
            // cannot block writing to a full pipe.
            process.OutputDataReceived += (sender, line) => { };
            process.ErrorDataReceived += (sender, line) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // If the port never accepts a connection, the process is killed and the folder removed
            // before the test fails.
            if (!Calls.WaitFor(Listening))
            {
                Dispose();
                Assert.Fail("tinyproxy does not listen on port " + Port);
            }
        }

        public int Port { get; }

        public string Address
        {
            get { return "http://127.0.0.1:" + Port; }
        }

        public string Log
        {
            // Empty until the proxy has created the log.
            get
            {
                string log = Path.Combine(folder, "tinyproxy.log");
                if (!File.Exists(log))
                {
                    return "";
                }
                // FileShare.ReadWrite is needed because the proxy still holds the log open for
                // writing.
                using (StreamReader reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// True as soon as a TCP connect to the port succeeds; a refused connect raises
        /// SocketException, which gives false.
        /// </summary>
        private bool Listening()
        {
            try
            {
                using (System.Net.Sockets.TcpClient client = new System.Net.Sockets.TcpClient())
                {
                    client.Connect(IPAddress.Loopback, Port);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            // Waiting for the exit after Kill ensures the process no longer holds the log when the
            // folder is deleted recursively.
            if (!process.HasExited)
            {
                process.Kill();
            }
            process.WaitForExit();
            process.Dispose();
            Directory.Delete(folder, true);
        }
    }

    /// <summary>The process-wide network settings at work: proxy, TLS protocol, bandwidth.</summary>
    public class NetworkJobTests
    {
        /// <summary>
        /// A null credential builds a proxy without authentication.
        /// </summary>
        private static NetworkProxy Manual(string address, NetworkCredential credential = null)
        {
            return NetworkProxy.NewNetworkProxy().WithMode(NetworkProxyMode.MANUAL).WithAddress(address).WithCredential(credential).Build();
        }

        [Theory]
        [InlineData("ws+aes")]
        [InlineData("wss")]
        public void ManualProxyCarriesRestAndHubConnections(string scheme)
        {
            using (new NetworkSettings())
            using (Tinyproxy proxy = new Tinyproxy())
            using (BackEnd backEnd = BackEnd.Start(0))
            {
                // Needed so the wss case connects without a certificate check.
                NetworkConfigurationManager.SkipCertificateValidation = true;
                NetworkConfigurationManager.Proxy = Manual(proxy.Address);

                using (Member anna = Calls.Connect(Calls.SignedIn(backEnd, "anna"), "lobby", scheme))
                {
                    anna.Join(1);
                }
                // The hub listens on separate ports for TLS and AES connections, so the expected
                // tunnel depends on the scheme.
                int hubPort = scheme == "wss" ? backEnd.Hub.TlsPort : backEnd.Hub.AesPort;
                // The hub connection must appear as a CONNECT tunnel. The trailing space keeps a
                // port such as 1234 from matching 12345. The test polls because the proxy may
                // write the log line after the connection is made.
                Assert.True(Calls.WaitFor(() => proxy.Log.Contains("CONNECT 127.0.0.1:" + hubPort + " ")), proxy.Log);
                // The discovery REST call goes through the proxy as a plain GET with an absolute
                // http URL, not as a tunnel.
                Assert.Contains("GET http://127.0.0.1:" + backEnd.Port + "/v1/xr/service/discover", proxy.Log);
            }
        }

        [Fact]
        public void ProxyAuthorizationTakesTheCredential()
        {
            using (new NetworkSettings())
            using (Tinyproxy proxy = new Tinyproxy("BasicAuth anna s3cret"))
            using (BackEnd backEnd = BackEnd.Start(0))
            {
                ServiceContext context = Calls.SignedIn(backEnd, "anna");
                // Both instances are created before any proxy is set; a separate one is used for
                // the second, authenticated attempt.
                VRHubClientInstance refused = Calls.Create(context, "lobby");
                VRHubClientInstance admitted = Calls.Create(context, "lobby");

                NetworkConfigurationManager.Proxy = Manual(proxy.Address);
                // Without a credential the proxy answers 407 (Proxy Authentication Required),
                // which surfaces in the TcpClientException message, and the instance stays
                // unconnected.
                TcpClientException exception = Assert.Throws<TcpClientException>(() => Calls.Xr.ConnectToInstance(context, refused));
                Assert.Contains("407", exception.Message);
                Assert.False(refused.Connected);

                // Same user and password as the proxy's BasicAuth line, so the tunnel is admitted.
                NetworkConfigurationManager.Proxy = Manual(proxy.Address, NetworkCredential.Parse("anna:s3cret"));
                Calls.Xr.ConnectToInstance(context, admitted);
                using (Member anna = new Member(context, admitted))
                {
                    anna.Join(1);
                }
                Assert.True(Calls.WaitFor(() => proxy.Log.Contains("CONNECT 127.0.0.1:" + backEnd.Hub.AesPort + " ")), proxy.Log);
            }
        }

        [Theory]
        [InlineData(SecurityProtocolType.Tls12)]
        [InlineData(SecurityProtocolType.SystemDefault)]
        public void ChosenTlsProtocolConnects(SecurityProtocolType protocol)
        {
            // Both an explicit TLS 1.2 and the system default must complete a wss connection and a
            // join.
            using (new NetworkSettings())
            using (BackEnd backEnd = BackEnd.Start(0))
            {
                NetworkConfigurationManager.SkipCertificateValidation = true;
                NetworkConfigurationManager.SecurityProtocol = protocol;

                using (Member anna = Calls.Connect(Calls.SignedIn(backEnd, "anna"), "lobby", "wss"))
                {
                    anna.Join(1);
                }
            }
        }

        [Fact]
        public void BandwidthLimitThrottlesARestBodyWithWarmUp()
        {
            using (new NetworkSettings())
            using (BackEnd backEnd = BackEnd.Start(0))
            {
                ServiceContext context = Calls.SignedIn(backEnd, "anna");
                ConfigService configs = ServiceFactory.CreateService<ConfigService>();
                // 150,000 one-byte characters, large enough for the warm-up and the stable phase
                // both to show in the timing.
                string text = new string('x', 150000);

                // 800 kbit/s = 100,000 bytes/s, starting cold: at first a byte costs 10 times the
                // stable interval, falling to it over the 1 s warm-up.
                NetworkConfigurationManager.BandwidthControl = NetworkBandwidthControl.Parse("800000;unit=BPS;warmupPeriod=1;warmupPeriodUnit=Seconds;coldFactor=10");
                Stopwatch upload = Stopwatch.StartNew();
                Calls.Result<DefaultResult>((ok, fail) => configs.CreateConfig(context, CreateConfigParameters.NewCreateConfigParameters()
                    .WithName("bulk").WithData(text).Build(), ok, fail));
                double elapsed = upload.Elapsed.TotalSeconds;

                // Warm-up: a cold limiter stores rate * (W/2 + 2W/(1 + coldFactor)) bytes,
                // spent in 1.5 W; the rest go at the stable rate. The last 8 KiB block is not
                // waited for. Ideal: 2.24 s (1.42 s at the stable rate throughout).
                const double rate = 100000;
                double stored = rate * (0.5 + 2.0 / 11);
                // 800,000 bit/s is 100,000 bytes/s. The stored amount is 100,000 × (0.5 + 2/11) ≈
                // 68,182 bytes, spent in 1.5 s. The remaining 150,000 − 8,192 − 68,182 = 73,626
                // bytes take 0.736 s, for an ideal of about 2.24 s.
                double ideal = 1.5 + (text.Length - 8192 - stored) / rate;
                // The bounds are about 1.57 s and 4.35 s. At the stable rate throughout, the
                // upload would take 1.42 s, below the lower bound, so a limiter without warm-up
                // fails. The extra second allows for time outside the transfer.
                Assert.InRange(elapsed, 0.7 * ideal, 1.5 * ideal + 1);

                // A control built with no values replaces the limited one before the read-back,
                // which checks that the body arrived whole.
                NetworkConfigurationManager.BandwidthControl = NetworkBandwidthControl.NewNetworkBandwidthControl().Build();
                Assert.Equal(text, Calls.Result<GetConfigResult>((ok, fail) => configs.GetConfig(context,
                    GetConfigParameters.NewGetConfigParameters().WithName("bulk").Build(), ok, fail)).Data);
            }
        }
    }
}
