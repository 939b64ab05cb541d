/*
 * Runs a client instance against a raw TCP listener that plays the hub's side of the link.
 * AcceptUpgrade reads the client's framed HTTP upgrade request, answers it with a computed accept
 * header, and hands back the peer for further frames. Each test builds a configuration with
 * Configuration, calls Connect, and only then accepts, since the listener holds the connection
 * until AcceptUpgrade runs. The tests check the upgrade headers, event frames in both directions,
 * the watchdog and disconnect, and how connection parameters merge.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using PrileNia.VRHub.Client.EventModel;
using PrileNia.VRHub.Client.Utilities.Concurrent;
using Xunit;
using EventHandler = PrileNia.VRHub.Client.EventInterface.EventHandler;

namespace PrileNia.VRHub.Client.Tests
{
    public class ClientInstanceTests : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port, which Port reads back after Start. xUnit builds
        /// a new instance for each test, so every test gets its own listener, stopped in Dispose.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

        public ClientInstanceTests()
        {
            listener.Start();
        }

        public void Dispose()
        {
            listener.Stop();
        }

        private int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        private VRHubClientInstanceConfiguration.Builder Configuration(string scheme)
        {
            // The scheme is the only part that varies; Port is read here, so the listener must
            // already be started. The second WithConnectionParameters call adds its entry beside
            // the AesPeer keys rather than replacing them, as ConnectionParametersMerge checks.
            return VRHubClientInstanceConfiguration.NewVRHubInstanceConfiguration()
                .WithName("n")
                .WithConnectionUrl(scheme + "://127.0.0.1:" + Port + "/v1/xr/service/connect?servicename=s")
                .WithConnectionParameters(AesPeer.Keys)
                .WithConnectionParameters(new Dictionary<string, string> { { "authorization", "Bearer x" } });
        }

        /// <summary>Accepts the client, reads its upgrade request and answers 101.</summary>
        private (AesPeer peer, NetworkStream stream, string[] request) AcceptUpgrade()
        {
            NetworkStream stream = listener.AcceptTcpClient().GetStream();
            AesPeer peer = new AesPeer(stream);
            string request = "";
            // The request can arrive split over several frames, so frames are joined until the
            // blank line that ends the HTTP header.
            while (!request.EndsWith("\r\n\r\n"))
            {
                request += Encoding.UTF8.GetString(peer.ReadFrame().data);
            }
            string[] lines = request.Split("\r\n");
            // 19 is the length of the prefix "Sec-WebSocket-Key: ", so only the key value is kept.
            string key = lines.First(line => line.StartsWith("Sec-WebSocket-Key: ")).Substring(19);
            // The WebSocket handshake requires SHA-1 of the key joined with this fixed GUID,
            // encoded as base64. A wrong value would make the client reject the upgrade.
            string accept = Convert.ToBase64String(SHA1.HashData(Encoding.UTF8.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
            peer.WriteFrame(Encoding.UTF8.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n"));
            return (peer, stream, lines);
        }

        [Fact]
        public void UpgradeRequestGoesThroughAesWithTheAuthorization()
        {
            VRHubClientInstance instance = VRHubClientInstance.NewInstance(Configuration("ws+aes").Build());
            instance.Connect();
            string[] request = AcceptUpgrade().request;
            instance.Disconnect();

            Assert.Equal("GET /v1/xr/service/connect?servicename=s HTTP/1.1", request[0]);
            Assert.Contains("Host: 127.0.0.1:" + Port, request);
            Assert.Contains("Upgrade: websocket", request);
            Assert.Contains("Sec-WebSocket-Version: 13", request);
            Assert.Contains("Authorization: Bearer x", request);
        }

        [Fact]
        public void EventSentBeforeTheUpgradeFollowsIt()
        {
            VRHubClientInstance instance = VRHubClientInstance.NewInstance(Configuration("ws+aes").Build());
            instance.Connect();
            // The event is sent before the listener has accepted, so the client must hold it until
            // the 101 answer arrives.
            instance.VRHubClient.SendEvent(Event.NewEvent().withActivity("authorize").Build());
            AesPeer peer = AcceptUpgrade().peer;
            byte[] frame = peer.ReadFrame().data;
            instance.Disconnect();

            // Client frames are masked: byte 1 holds the mask bit and a 7-bit length, and bytes 2
            // to 5 hold the mask. The payload starts at byte 6 and is XORed with the mask byte at
            // i % 4.
            byte[] mask = frame.Skip(2).Take(4).ToArray();
            byte[] payload = frame.Skip(6).Select((b, i) => (byte)(b ^ mask[i % 4])).ToArray();
            // This only holds while the encoded event is under 126 bytes, the largest length that
            // fits the single length byte.
            Assert.Equal(frame[1] & 0x7F, payload.Length);
            Assert.Equal("authorize", EventEncoding.Read(new MemoryStream(payload)).Activity);
        }

        [Fact]
        public void HubEventsReachTheEventBusAndDisconnectClosesTheSocket()
        {
            VRHubClientInstance instance = VRHubClientInstance.NewInstance(Configuration("ws+aes").Build());
            instance.Connect();
            BlockingQueue<Event> received = new BlockingQueue<Event>();
            // The (string)null cast selects the activity-group overload; the test expects this
            // null group to receive the pong.
            instance.EventBus.Subscribe((string)null, (EventHandler)((sender, evt) => received.Enqueue(evt)));
            (AesPeer peer, NetworkStream stream, _) = AcceptUpgrade();
            MemoryStream encoded = new MemoryStream();
            EventEncoding.Write(encoded, Event.NewEvent().withActivity("pong").withAttribute("clientClock", "1").withAttribute("serverClock", "2").Build());
            // 0x82 is a final binary frame, sent unmasked with a one-byte length. For example, an
            // encoded event of 40 bytes gives the header 0x82 0x28.
            peer.WriteFrame(new byte[] { 0x82, (byte)encoded.Length }.Concat(encoded.ToArray()).ToArray());

            Assert.Equal("pong", received.Dequeue(5).Activity);
            instance.Disconnect();
            Assert.False(instance.Connected);
            // A read that returns 0 means the client has closed the TCP connection.
            Assert.Equal(0, stream.Read(new byte[1], 0, 1));
        }

        [Fact]
        public void WatchdogWaitsForTheInactiveTimeoutAfterConnect()
        {
            VRHubClientInstance instance = VRHubClientInstance.NewInstance(Configuration("ws+aes")
                .WithWatchdogIntervalInSec(0.1).WithInactiveTimeoutInSec(3).Build());
            instance.Connect();
            // Nothing answers the upgrade, so no event ever arrives. After 0.5 s, well under the 3
            // s inactive timeout counted from Connect, the instance must still be connected.
            Thread.Sleep(500);

            Assert.True(instance.Connected);
            Assert.True(Calls.WaitFor(() => !instance.Connected));
        }

        [Fact]
        public void RudpSchemeFailsAtConnectWhenNobodyListens()
        {
            VRHubClientInstance instance = VRHubClientInstance.NewInstance(Configuration("rudp+ws+aes").Build());

            // With this scheme, Connect itself throws the refusal instead of failing later in the
            // background.
            Assert.Equal(SocketError.ConnectionRefused, Assert.Throws<SocketException>(() => instance.Connect()).SocketErrorCode);
            Assert.False(instance.Connected);
        }

        [Fact]
        public void ConnectionParametersMerge()
        {
            // Adding parameters again merges them: the "authorization" key is overwritten with the
            // newer value, a new key is added, and the earlier AES keys stay.
            VRHubClientInstanceConfiguration configuration = Configuration("ws+aes")
                .WithConnectionParameters(new Dictionary<string, string> { { "authorization", "Bearer y" }, { "serviceName", "s" } })
                .Build();

            Assert.Equal("Bearer y", configuration.ConnectionParameters["authorization"]);
            Assert.Equal("s", configuration.ConnectionParameters["serviceName"]);
            Assert.Equal(AesPeer.Keys["aesWriteKey"], configuration.ConnectionParameters["aesWriteKey"]);
        }
    }
}
