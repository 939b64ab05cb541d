// Stand-in for the VR Hub server: the UDP side of rudp+ws+aes. One UDP socket on 127.0.0.1
// takes the datagrams of every peer; a peer's first SYN makes an accepting ReliableUdpSocket
// (part 005's), its later datagrams go to that socket, and the hub serves the socket's stream as
// it serves a ws+aes TCP connection. A plain stand-in, nothing more.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Jalmemex.VRHub.Client.Network.Rudp;

namespace StandIn.Hub
{
    internal sealed class RudpListener : ReliableUdpSocketStateListener, IDisposable
    {
        private readonly Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        private readonly Action<ReliableUdpSocket> serve;
        private readonly Dictionary<EndPoint, ReliableUdpSocket> peers = new Dictionary<EndPoint, ReliableUdpSocket>();

        /// <summary>Listens on 127.0.0.1:port (0 = any free port); serve runs on a thread of its own per connection.</summary>
        internal RudpListener(int port, Action<ReliableUdpSocket> serve)
        {
            this.serve = serve;
            socket.Bind(new IPEndPoint(IPAddress.Loopback, port));
            Port = ((IPEndPoint)socket.LocalEndPoint).Port;
            new Thread(Receive) { IsBackground = true }.Start();
        }

        internal int Port { get; }

        public void Dispose()
        {
            socket.Close();
        }

        private void Receive()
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
                    // A port-unreachable report for an earlier datagram (Windows).
                    continue;
                }
                catch (Exception)
                {
                    return;
                }
                ReliableUdpSocket peer;
                lock (peers)
                {
                    peers.TryGetValue(from, out peer);
                }
                if (peer != null)
                {
                    peer.Receive(buffer, length);
                    continue;
                }
                try
                {
                    peer = new ReliableUdpSocket(socket, from, buffer, length);
                }
                catch (ArgumentException)
                {
                    // Not a SYN, from a peer without connection.
                    continue;
                }
                peer.AddStateListener(this);
                lock (peers)
                {
                    peers[from] = peer;
                }
                new Thread(() => serve(peer)) { IsBackground = true }.Start();
            }
        }

        private void Forget(ReliableUdpSocket sock)
        {
            lock (peers)
            {
                foreach (KeyValuePair<EndPoint, ReliableUdpSocket> peer in peers)
                {
                    if (peer.Value == sock)
                    {
                        peers.Remove(peer.Key);
                        return;
                    }
                }
            }
        }

        public void ConnectionOpened(ReliableUdpSocket sock)
        {
        }

        public void ConnectionRefused(ReliableUdpSocket sock)
        {
            Forget(sock);
        }

        public void ConnectionClosed(ReliableUdpSocket sock)
        {
            Forget(sock);
        }

        public void ConnectionFailure(ReliableUdpSocket sock)
        {
            Forget(sock);
        }

        public void ConnectionReset(ReliableUdpSocket sock)
        {
            Forget(sock);
        }
    }
}
