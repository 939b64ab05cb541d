/*
 * Checks the reliable-UDP transport at two levels. The first two tests sign users in against an
 * in-process back end and connect hub clients over rudp+ws+aes. They then follow events and
 * disconnects through the hub. The last two tests pair a client ReliableUdpSocket with one that
 * Acceptor builds from the first datagram it receives. A Relay sits between them, and its Rule
 * sees each datagram with its direction. Rules pick out data segments by their first byte. They
 * count those segments with Interlocked, because they run on the relay thread while the test
 * thread waits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Jalmemex.VRHub.Client.Network.Rudp;
using PrileNia.BlueCloud.Client.Service;
using PrileNia.VRHub.Client.EventModel;
using StandIn.BackEnd;
using Xunit;

namespace PrileNia.VRHub.Client.Tests
{
    /// <summary>
    /// rudp+ws+aes end to end against the back end and hub stand-ins, then the rules of
    /// ReliableUdpSocket between two sockets through a relay that loses or reorders datagrams.
    /// </summary>
    public class RudpTests
    {
        /// <summary>
        /// The scheme text appears in discovered endpoint locations and connection URLs, which the
        /// tests compare by prefix.
        /// </summary>
        private const string Scheme = "rudp+ws+aes";

        /// <summary>
        /// First byte of a data segment. The rules compare datagram[0] with it, so every other
        /// segment type is passed unchanged by the rules used here.
        /// </summary>
        private const byte DataSegment = 2;

        /// <summary>
        /// The relay's decision for each datagram. Hold keeps it back until the next datagram
        /// passed in the same direction, which is how a reordering is produced.
        /// </summary>
        private enum Verdict
        {
            Pass, Drop, Hold
        }

        [Fact]
        public void TwoClientsExchangeEventsOverRudp()
        {
            // Each byte is the low byte of i*7, for example i=40 gives 280, stored as 24. A
            // shifted, repeated or lost chunk therefore changes the compared content.
            byte[] pose = Enumerable.Range(0, 20000).Select(i => (byte)(i * 7)).ToArray();
            using (BackEnd backEnd = BackEnd.Start(0))
            {
                ServiceContext annaContext = Calls.SignedIn(backEnd, "anna");
                ServiceContext benContext = Calls.SignedIn(backEnd, "ben");
                // Discovery must list the hub's rudp port under this scheme before any connection
                // is made.
                Assert.Contains(Scheme + "://127.0.0.1:" + backEnd.Hub.RudpPort, Calls.Discover(annaContext, "lobby").Endpoints.Select(e => e.Location));

                using (Member anna = Calls.Connect(annaContext, "lobby", Scheme))
                using (Member ben = Calls.Connect(benContext, "lobby", Scheme))
                {
                    // The connection URL points at the same port followed by a path. The relay
                    // test rewrites exactly this port segment.
                    Assert.StartsWith(Scheme + "://127.0.0.1:" + backEnd.Hub.RudpPort + "/", anna.Instance.Configuration.ConnectionUrl);
                    anna.Join(1);
                    ben.Join(1);
                    // OrderBy makes the comparison independent of the order in which the hub lists
                    // its connections.
                    Assert.Equal(new[] { "anna", "ben" }, backEnd.Hub.Connections.Select(c => c.User?.Name).OrderBy(n => n));

                    // 20000 bytes of data take three segments.
                    anna.Bus.Publish(Event.NewEvent().withActivity("avatar::pose").withWorldId(1).withData(pose).Build());
                    Event received = ben.Next(evt => evt.Activity == "avatar::pose");
                    // Data can be longer than the payload, so only the first DataLength bytes are
                    // compared.
                    Assert.Equal(pose, received.Data.Value.Take(received.DataLength));
                    ben.Bus.Publish(Event.NewEvent().withActivity("avatar::wave").withWorldId(1).withTextData("hi anna").Build());
                    Assert.NotNull(anna.Next(evt => evt.Activity == "avatar::wave"));

                    // The client is checked to be disconnected immediately, while the hub side is
                    // polled with WaitFor, dropping from two connections to one.
                    Calls.Xr.DisconnectFromInstance(annaContext, anna.Instance);
                    Assert.False(anna.Instance.Connected);
                    Assert.True(Calls.WaitFor(() => backEnd.Hub.Connections.Count == 1));
                }
                // Disposing the members at the end of the using blocks must leave the hub with no
                // connections.
                Assert.True(Calls.WaitFor(() => backEnd.Hub.Connections.Count == 0));
            }
        }

        [Fact]
        public void APeerThatGoesAwayEndsTheConnectionOnTheOtherSide()
        {
            using (BackEnd backEnd = BackEnd.Start(0))
            using (Relay relay = new Relay(backEnd.Hub.RudpPort))
            {
                ServiceContext context = Calls.SignedIn(backEnd, "anna");
                VRHubClientInstance instance = Calls.Create(context, "lobby", Scheme);
                VRHubClientInstanceConfiguration made = instance.Configuration;
                // Rebuilds the configuration with the same name and parameters but the relay's
                // port in the URL, so every datagram crosses the relay. The second
                // WithConnectionParameters call supplies short timeouts and a low retransmission
                // limit, so a silent peer is given up on within the wait.
                instance.Configuration = VRHubClientInstanceConfiguration.NewVRHubInstanceConfiguration()
                    .WithName(made.Name)
                    .WithConnectionUrl(made.ConnectionUrl.Replace(":" + backEnd.Hub.RudpPort + "/", ":" + relay.Port + "/"))
                    .WithConnectionParameters(made.ConnectionParameters)
                    .WithConnectionParameters(new Dictionary<string, string>
                    {
                        { "nullSegmentTimeout", "200" }, { "maxRetrans", "4" }, { "maxRetransmissionTimeout", "200" }
                    })
                    .Build();
                // Connecting after the configuration swap sends the handshake itself through the
                // relay.
                Calls.Xr.ConnectToInstance(context, instance);
                Assert.True(Calls.WaitFor(() => backEnd.Hub.Connections.Count == 1));

                // Both ends hear nothing more: their keep-alives go unanswered.
                relay.Rule = (toTarget, datagram) => Verdict.Drop;

                // Each side must detect the silence on its own, since the relay lets no datagram
                // through in either direction.
                Assert.True(Calls.WaitFor(() => !instance.Connected), "the client's connection ended (Disconnected)");
                Assert.True(Calls.WaitFor(() => backEnd.Hub.Connections.Count == 0), "the hub's connection ended");
            }
        }

        [Fact]
        public void ALostSegmentIsSentAgain()
        {
            // Counts data segments headed for the acceptor. It is written on the relay thread and
            // read here with Volatile.Read.
            int dataSegments = 0;
            using (Acceptor acceptor = new Acceptor())
            using (Relay relay = new Relay(acceptor.Port))
            {
                // Interlocked.Increment returns 1 only once, so only the first data segment toward
                // the acceptor is dropped. Its resend and all later segments pass.
                relay.Rule = (toTarget, datagram) => toTarget && datagram[0] == DataSegment && Interlocked.Increment(ref dataSegments) == 1 ? Verdict.Drop : Verdict.Pass;
                // The client talks only to the relay's port, never to the acceptor directly.
                ReliableUdpSocket client = new ReliableUdpSocket("127.0.0.1", relay.Port, Profile());
                Counts counts = new Counts();
                // The listener is on the sending side, which is where the retransmission count is
                // checked.
                client.AddListener(counts);
                byte[] data = Enumerable.Range(0, 100).Select(i => (byte)i).ToArray();

                // With one data segment dropped, the 100 bytes can only arrive if a data segment
                // is sent again; the count of at least two below confirms it.
                client.Stream.Write(data, 0, data.Length);
                client.Stream.Flush();

                // Accepted() waits up to 5 s for the accepted socket, then the exact bytes must
                // read back in order.
                Assert.Equal(data, ReadExactly(acceptor.Accepted(), data.Length));
                Assert.True(Volatile.Read(ref dataSegments) >= 2);
                // The listener count is polled rather than read once.
                Assert.True(Calls.WaitFor(() => counts.Retransmitted >= 1));
                client.Close();
                // The accepted socket is closed here because Acceptor.Dispose closes only the
                // shared UDP socket.
                acceptor.Accepted().Close();
            }
        }

        [Fact]
        public void OrderIsRestoredAfterReordering()
        {
            int dataSegments = 0;
            using (Acceptor acceptor = new Acceptor())
            using (Relay relay = new Relay(acceptor.Port))
            {
                // The first data segment arrives after the second.
                relay.Rule = (toTarget, datagram) => toTarget && datagram[0] == DataSegment && Interlocked.Increment(ref dataSegments) == 1 ? Verdict.Hold : Verdict.Pass;
                ReliableUdpSocket client = new ReliableUdpSocket("127.0.0.1", relay.Port, Profile());
                Counts counts = new Counts();
                // The listener is on the receiving side, which is where out-of-order arrival is
                // checked.
                acceptor.Accepted().AddListener(counts);
                // 20000 bytes span more than one data segment, so there is a later segment to
                // overtake the held first one. Each byte is the low byte of i*13.
                byte[] data = Enumerable.Range(0, 20000).Select(i => (byte)(i * 13)).ToArray();

                client.Stream.Write(data, 0, data.Length);
                client.Stream.Flush();

                Assert.Equal(data, ReadExactly(acceptor.Accepted(), data.Length));
                // At least one segment must have been reported as received out of order, which
                // shows that the in-order bytes above were restored.
                Assert.True(Calls.WaitFor(() => counts.OutOfOrder >= 1));
                client.Close();
                acceptor.Accepted().Close();
            }
        }

        /// <summary>RudpClient's defaults.</summary>
        private static ReliableUdpSocketProfile Profile()
        {
            return new ReliableUdpSocketProfile(32, 32, 8192, 6, 12, 6, 6, 6, 2000, 600, 2, 600, 12, 300);
        }

        /// <summary>
        /// Stream.Read can return fewer bytes than asked, so the loop reads until count bytes are
        /// in. A read of 0 or less means the stream ended and fails the test.
        /// </summary>
        private static byte[] ReadExactly(ReliableUdpSocket socket, int count)
        {
            socket.SoTimeout = 5000;
            byte[] buffer = new byte[count];
            for (int offset = 0; offset < count;)
            {
                int read = socket.Stream.Read(buffer, offset, count - offset);
                Assert.True(read > 0, "the stream ended early");
                offset += read;
            }
            return buffer;
        }

        /// <summary>
        /// Counts only retransmissions and out-of-order receptions. Increments use Interlocked and
        /// reads use Volatile.Read, because the test thread polls the values while other code
        /// increments them.
        /// </summary>
        private sealed class Counts : ReliableUdpSocketListener
        {
            private int retransmitted;
            private int outOfOrder;

            public int Retransmitted
            {
                get { return Volatile.Read(ref retransmitted); }
            }

            public int OutOfOrder
            {
                get { return Volatile.Read(ref outOfOrder); }
            }

            /// <summary>
            /// Sent and in-order packets are not counted by these tests.
            /// </summary>
            public void PacketSent()
            {
            }

            public void PacketRetransmitted()
            {
                Interlocked.Increment(ref retransmitted);
            }

            public void PacketReceivedInOrder()
            {
            }

            public void PacketReceivedOutOfOrder()
            {
                Interlocked.Increment(ref outOfOrder);
            }
        }

        /// <summary>
        /// The accepting end for the rules: the first SYN to its UDP socket makes the socket,
        /// the later datagrams go to it.
        /// </summary>
        private sealed class Acceptor : IDisposable
        {
            private readonly Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            private readonly ManualResetEventSlim accepted = new ManualResetEventSlim();
            /// <summary>
            /// Assigned once, by the receive thread, on the first datagram. Accepted() returns it
            /// only after the event is set.
            /// </summary>
            private ReliableUdpSocket peer;

            public Acceptor()
            {
                socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                // A background thread, so a thread still blocked in ReceiveFrom does not keep the
                // test process alive.
                new Thread(Run) { IsBackground = true }.Start();
            }

            public int Port
            {
                get { return ((IPEndPoint)socket.LocalEndPoint).Port; }
            }

            public ReliableUdpSocket Accepted()
            {
                Assert.True(accepted.Wait(5000), "no connection accepted");
                return peer;
            }

            public void Dispose()
            {
                // Closing the socket makes the blocked ReceiveFrom throw, which ends Run.
                socket.Close();
            }

            private void Run()
            {
                byte[] buffer = new byte[65536];
                while (true)
                {
                    // ReceiveFrom needs an endpoint of the right address family to fill in with
                    // the sender.
                    EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    int length;
                    try
                    {
                        length = socket.ReceiveFrom(buffer, ref from);
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    // Every datagram after the first goes to the one accepted socket, whoever sent
                    // it.
                    if (peer != null)
                    {
                        peer.Receive(buffer, length);
                    }
                    else
                    {
                        // The first datagram and its sender build the accepted socket on the
                        // shared UDP socket. The event is set only after peer is assigned, so
                        // Accepted() never returns null after a successful wait.
                        peer = new ReliableUdpSocket(socket, from, buffer, length);
                        accepted.Set();
                    }
                }
            }
        }

        /// <summary>
        /// Relays datagrams between a client and the target port on 127.0.0.1; Rule passes, drops
        /// or holds back each one (toTarget, datagram), and a held one follows the next one passed
        /// the same way.
        /// </summary>
        private sealed class Relay : IDisposable
        {
            private readonly Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            private readonly IPEndPoint target;
            /// <summary>
            /// At most one held datagram per direction, keyed true for toward the target. A second
            /// Hold in the same direction overwrites the first.
            /// </summary>
            private readonly Dictionary<bool, byte[]> held = new Dictionary<bool, byte[]>();
            /// <summary>
            /// The client's address, learned from the first datagram not sent by the target. Until
            /// it is known, passed datagrams are not forwarded.
            /// </summary>
            private EndPoint client;

            /// <summary>
            /// Volatile because tests replace Rule from their own thread while Run reads it for
            /// every datagram. The default passes everything.
            /// </summary>
            public volatile Func<bool, byte[], Verdict> Rule = (toTarget, datagram) => Verdict.Pass;

            public Relay(int targetPort)
            {
                target = new IPEndPoint(IPAddress.Loopback, targetPort);
                socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                new Thread(Run) { IsBackground = true }.Start();
            }

            public int Port
            {
                get { return ((IPEndPoint)socket.LocalEndPoint).Port; }
            }

            public void Dispose()
            {
                socket.Close();
            }

            private void Run()
            {
                byte[] buffer = new byte[65536];
                while (true)
                {
                    EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    int length;
                    try
                    {
                        length = socket.ReceiveFrom(buffer, ref from);
                    }
                    catch (SocketException exception) when (exception.SocketErrorCode == SocketError.ConnectionReset)
                    {
                        continue;
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    // Anything not from the target's address and port counts as client traffic,
                    // and its sender becomes the address that replies go to.
                    bool toTarget = !from.Equals(target);
                    if (toTarget)
                    {
                        client = from;
                    }
                    // Copied out because the next ReceiveFrom reuses buffer, while a held datagram
                    // must keep its bytes.
                    byte[] datagram = buffer.AsSpan(0, length).ToArray();
                    Verdict verdict = Rule(toTarget, datagram);
                    if (verdict == Verdict.Hold)
                    {
                        held[toTarget] = datagram;
                    }
                    else if (verdict == Verdict.Pass && client != null)
                    {
                        // Reached only once a client is known. A datagram from the target that
                        // arrives before then is discarded.
                        try
                        {
                            // Example: the first data segment is held and the second passes. The
                            // relay sends the second, then the first, so the target sees them
                            // swapped.
                            socket.SendTo(datagram, toTarget ? target : client);
                            // A held datagram is released only after a passed datagram in the same
                            // direction; a dropped one does not release it.
                            if (held.Remove(toTarget, out byte[] late))
                            {
                                socket.SendTo(late, toTarget ? target : client);
                            }
                        }
                        catch (Exception)
                        {
                            // A send failure, such as after Dispose, ends the relay thread.
                            return;
                        }
                    }
                }
            }
        }
    }
}
