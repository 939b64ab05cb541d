using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Jalmemex.VRHub.Client.Network.Rudp.Impl;

namespace Jalmemex.VRHub.Client.Network.Rudp
{
	/// <summary>
	/// A reliable, ordered byte stream over UDP (segment format: Impl.ReliableUdpSegment).
	/// Handshake: the connecting socket sends SYN with its profile, the accepting socket answers
	/// SYN with acknowledgement and takes that profile over, the connecting socket acknowledges;
	/// its constructor returns once its SYN is acknowledged. Every segment carries the cumulative
	/// acknowledgement and the receive window. The receiver acknowledges after maxCumulativeAcks
	/// segments or cumulativeAckTimeout, at once for duplicates, null segments and FIN, and with
	/// EAK (the segments it holds out of sequence) while a gap is open. The sender keeps at most
	/// maxOutstandingSegs segments in flight and no more data segments than the peer's window,
	/// sends a segment again after the retransmission timeout (RFC 6298 estimate, doubled per
	/// timeout) and fails the connection after maxRetrans retransmissions; a sender idle for
	/// nullSegmentTimeout sends a null segment, so a peer that went away is noticed.
	/// ShutdownOutput sends FIN after the data; Close shuts both directions and lets the socket go
	/// once its FIN is acknowledged and the peer's FIN has arrived; data arriving after Close is
	/// answered with RST. Listeners are called on the socket's threads, outside its lock.
	/// </summary>
	public class ReliableUdpSocket
	{
		private enum Failure
		{
			None, Refused, Failed, Reset
		}

		private static readonly Stopwatch clock = Stopwatch.StartNew();

		private static readonly Random random = new Random();

		private readonly object sync = new object();

		private readonly List<ReliableUdpSocketListener> listeners = new List<ReliableUdpSocketListener>();

		private readonly List<ReliableUdpSocketStateListener> stateListeners = new List<ReliableUdpSocketStateListener>();

		private readonly List<Action> notifications = new List<Action>();

		private Socket udpSocket;

		/// <summary>
		/// The peer on a shared UDP socket (accepting end); null when udpSocket is connected to the
		/// peer and owned by this socket.
		/// </summary>
		private EndPoint peer;

		private ReliableUdpSocketProfile profile;

		private Stream stream;

		private int soTimeout;

		private bool synReceived;

		private bool opened;

		private bool outputShutdown;

		private bool inputShutdown;

		private bool closed;

		private bool finAcked;

		private bool peerFin;

		private bool released;

		private Failure failure = Failure.None;

		private int nextSeq;

		/// <summary>
		/// Data segments and FIN waiting for the window, without sequence number yet.
		/// </summary>
		private readonly Queue<ReliableUdpSegment> pending = new Queue<ReliableUdpSegment>();

		private readonly List<ReliableUdpSegment> unacked = new List<ReliableUdpSegment>();

		private byte[] writeBuffer;

		private int writeLength;

		private int peerWindow;

		private double smoothedRtt = -1;

		private double rttVariation;

		private double retransmissionTimeout;

		private double lastSent;

		/// <summary>
		/// The next sequence number expected from the peer.
		/// </summary>
		private int expected;

		private readonly Queue<byte[]> received = new Queue<byte[]>();

		private int readOffset;

		private readonly Dictionary<int, ReliableUdpSegment> outOfSequence = new Dictionary<int, ReliableUdpSegment>();

		/// <summary>
		/// Segments received in order since the last acknowledgement sent.
		/// </summary>
		private int unacknowledged;

		private ReliableUdpTimer retransmissionTimer;

		private ReliableUdpTimer cumulativeAckTimer;

		private ReliableUdpTimer nullSegmentTimer;

		/// <summary>
		/// Connects to host:port; throws SocketException (ConnectionRefused, or TimedOut after
		/// maxRetrans retransmissions of the SYN) when no connection comes about.
		/// </summary>
		public ReliableUdpSocket(string host, int port, ReliableUdpSocketProfile profile)
		{
			IPAddress address = Dns.GetHostAddresses(host).OrderBy(a => a.AddressFamily == AddressFamily.InterNetwork ? 0 : 1).First();
			udpSocket = new Socket(address.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
			udpSocket.Connect(new IPEndPoint(address, port));
			Init(profile);
			new Thread(ReceiveLoop) { IsBackground = true, Name = "ReliableUdpSocket " + host + ":" + port }.Start();

			lock (sync)
			{
				ReliableUdpSegment syn = new ReliableUdpSegment(ReliableUdpSegment.SYN);
				syn.Profile = profile.Values;
				SendReliable(syn);
				while (!opened && failure == Failure.None)
				{
					Monitor.Wait(sync);
				}
			}
			RunNotifications();
			if (!opened)
			{
				throw new SocketException((int)(failure == Failure.Refused ? SocketError.ConnectionRefused : SocketError.TimedOut));
			}
		}

		/// <summary>
		/// The accepting end of a connection whose SYN (the first length bytes of syn) came from
		/// peer to a UDP socket that may serve several peers: answers it with the profile the SYN
		/// carries. The owner of the UDP socket passes the peer's later datagrams to Receive.
		/// </summary>
		public ReliableUdpSocket(Socket udpSocket, EndPoint peer, byte[] syn, int length)
		{
			ReliableUdpSegment segment = ReliableUdpSegment.Parse(syn, length);
			if (segment == null || segment.Type != ReliableUdpSegment.SYN || segment.HasAck)
			{
				throw new ArgumentException("Not a SYN segment", "syn");
			}
			this.udpSocket = udpSocket;
			this.peer = peer;
			Init(new ReliableUdpSocketProfile(segment.Profile));
			lock (sync)
			{
				Handle(segment);
			}
		}

		public Stream Stream
		{
			get { return stream; }
		}

		/// <summary>
		/// Milliseconds a read waits for data before it throws IOException; 0 waits for ever.
		/// </summary>
		public int SoTimeout
		{
			get
			{
				lock (sync)
				{
					return soTimeout;
				}
			}
			set
			{
				lock (sync)
				{
					soTimeout = value;
				}
			}
		}

		public void AddListener(ReliableUdpSocketListener listener)
		{
			lock (sync)
			{
				listeners.Add(listener);
			}
		}

		public void RemoveListener(ReliableUdpSocketListener listener)
		{
			lock (sync)
			{
				listeners.Remove(listener);
			}
		}

		public void AddStateListener(ReliableUdpSocketStateListener listener)
		{
			lock (sync)
			{
				stateListeners.Add(listener);
			}
		}

		public void RemoveStateListener(ReliableUdpSocketStateListener listener)
		{
			lock (sync)
			{
				stateListeners.Remove(listener);
			}
		}

		/// <summary>
		/// Reads return 0 from now on; data still arriving is acknowledged and dropped.
		/// </summary>
		public void ShutdownInput()
		{
			lock (sync)
			{
				inputShutdown = true;
				received.Clear();
				readOffset = 0;
				Monitor.PulseAll(sync);
			}
		}

		/// <summary>
		/// Sends what was written, then FIN; writes throw from now on.
		/// </summary>
		public void ShutdownOutput()
		{
			lock (sync)
			{
				QueueFin();
			}
			RunNotifications();
		}

		public void Close()
		{
			lock (sync)
			{
				if (!closed)
				{
					closed = true;
					inputShutdown = true;
					received.Clear();
					readOffset = 0;
					QueueFin();
					CheckRelease();
					Monitor.PulseAll(sync);
				}
			}
			RunNotifications();
		}

		/// <summary>
		/// A datagram from the peer, for a socket made on an accepted SYN.
		/// </summary>
		public void Receive(byte[] datagram, int length)
		{
			ReliableUdpSegment segment = ReliableUdpSegment.Parse(datagram, length);
			if (segment == null)
			{
				return;
			}
			lock (sync)
			{
				if (!released)
				{
					Handle(segment);
				}
			}
			RunNotifications();
		}

		internal int Read(byte[] buffer, int offset, int count)
		{
			lock (sync)
			{
				double deadline = soTimeout > 0 ? Now + soTimeout : double.MaxValue;
				while (received.Count == 0)
				{
					if (inputShutdown || peerFin)
					{
						return 0;
					}
					CheckFailure();
					double wait = deadline - Now;
					if (wait <= 0)
					{
						throw new IOException("Read timed out", new SocketException((int)SocketError.TimedOut));
					}
					Monitor.Wait(sync, (int)Math.Ceiling(Math.Min(wait, int.MaxValue - 1)));
				}
				byte[] head = received.Peek();
				int length = Math.Min(count, head.Length - readOffset);
				Array.Copy(head, readOffset, buffer, offset, length);
				readOffset += length;
				if (readOffset == head.Length)
				{
					bool full = received.Count >= profile.MaxReceiveQueueSize;
					received.Dequeue();
					readOffset = 0;
					if (full && !released)
					{
						// The window opens again.
						SendAck();
					}
				}
				return length;
			}
		}

		internal void Write(byte[] buffer, int offset, int count)
		{
			lock (sync)
			{
				while (count > 0)
				{
					CheckWritable();
					int length = Math.Min(count, writeBuffer.Length - writeLength);
					Array.Copy(buffer, offset, writeBuffer, writeLength, length);
					writeLength += length;
					offset += length;
					count -= length;
					if (writeLength == writeBuffer.Length)
					{
						QueueData();
					}
				}
			}
			RunNotifications();
		}

		internal void Flush()
		{
			lock (sync)
			{
				if (writeLength > 0)
				{
					CheckWritable();
					QueueData();
				}
			}
			RunNotifications();
		}

		private static double Now
		{
			get { return clock.Elapsed.TotalMilliseconds; }
		}

		private void Init(ReliableUdpSocketProfile profile)
		{
			this.profile = profile;
			stream = new ReliableUdpSocketStream(this);
			writeBuffer = new byte[profile.MaxSegmentSize - ReliableUdpSegment.HeaderLength];
			retransmissionTimeout = profile.RetransmissionTimeout;
			lock (random)
			{
				nextSeq = random.Next();
			}
			lastSent = Now;
			retransmissionTimer = new ReliableUdpTimer(() => OnTimer(RetransmitDue));
			cumulativeAckTimer = new ReliableUdpTimer(() => OnTimer(AcknowledgeReceived));
			nullSegmentTimer = new ReliableUdpTimer(() => OnTimer(SendNullSegment));
			nullSegmentTimer.Schedule(profile.NullSegmentTimeout, profile.NullSegmentTimeout);
		}

		private void ReceiveLoop()
		{
			byte[] buffer = new byte[65536];
			while (true)
			{
				int length;
				try
				{
					length = udpSocket.Receive(buffer);
				}
				catch (SocketException exception) when (exception.SocketErrorCode == SocketError.ConnectionRefused || exception.SocketErrorCode == SocketError.ConnectionReset)
				{
					// ICMP port unreachable: nobody listens there; it only matters for the handshake.
					lock (sync)
					{
						if (!opened && !released)
						{
							Fail(Failure.Refused);
						}
					}
					RunNotifications();
					continue;
				}
				catch (Exception)
				{
					// The UDP socket was closed.
					return;
				}
				Receive(buffer, length);
			}
		}

		private void Handle(ReliableUdpSegment segment)
		{
			if (segment.Type == ReliableUdpSegment.RST)
			{
				Fail(opened ? Failure.Reset : Failure.Refused);
				return;
			}
			peerWindow = segment.Window;
			if (segment.Type == ReliableUdpSegment.SYN)
			{
				bool first = !synReceived;
				if (first)
				{
					synReceived = true;
					expected = unchecked(segment.Seq + 1);
				}
				if (segment.HasAck)
				{
					Acknowledged(segment);
				}
				if (first && peer != null)
				{
					ReliableUdpSegment syn = new ReliableUdpSegment(ReliableUdpSegment.SYN);
					syn.Profile = profile.Values;
					SendReliable(syn);
				}
				else
				{
					SendAck();
				}
				return;
			}
			if (!synReceived)
			{
				return;
			}
			if (segment.HasAck)
			{
				Acknowledged(segment);
			}
			if (segment.IsReliable)
			{
				ReceiveReliable(segment);
			}
			CheckRelease();
		}

		/// <summary>
		/// Drops the segments the peer acknowledged: up to the cumulative acknowledgement and those
		/// an EAK names; measures the round trip of those sent only once.
		/// </summary>
		private void Acknowledged(ReliableUdpSegment segment)
		{
			double now = Now;
			bool progress = false;
			for (int i = unacked.Count - 1; i >= 0; i--)
			{
				ReliableUdpSegment sent = unacked[i];
				if (ReliableUdpSegment.Before(segment.Ack, sent.Seq) && Array.IndexOf(segment.OutOfSequence, sent.Seq) < 0)
				{
					continue;
				}
				unacked.RemoveAt(i);
				progress = true;
				if (sent.Retransmissions == 0)
				{
					Measure(now - sent.SentAt);
				}
				if (sent.Type == ReliableUdpSegment.SYN)
				{
					opened = true;
					Notify(stateListeners, l => l.ConnectionOpened(this));
				}
				else if (sent.Type == ReliableUdpSegment.FIN)
				{
					finAcked = true;
				}
			}
			if (progress)
			{
				ScheduleRetransmission();
			}
			SendPending();
			Monitor.PulseAll(sync);
		}

		private void ReceiveReliable(ReliableUdpSegment segment)
		{
			if (ReliableUdpSegment.Before(segment.Seq, expected) || outOfSequence.ContainsKey(segment.Seq))
			{
				// A duplicate: the acknowledgement was lost or is late.
				SendAck();
				return;
			}
			if (closed && segment.Type == ReliableUdpSegment.DAT)
			{
				// Nobody reads any more.
				Transmit(new ReliableUdpSegment(ReliableUdpSegment.RST));
				Release();
				Notify(stateListeners, l => l.ConnectionClosed(this));
				return;
			}
			if (segment.Seq != expected)
			{
				if (outOfSequence.Count < profile.MaxOutOfSequence)
				{
					outOfSequence[segment.Seq] = segment;
					Notify(listeners, l => l.PacketReceivedOutOfOrder());
				}
				SendAck();
				return;
			}
			if (!Deliver(segment))
			{
				// The receive queue is full: not acknowledged, so it comes again.
				return;
			}
			Notify(listeners, l => l.PacketReceivedInOrder());
			ReliableUdpSegment next;
			while (outOfSequence.TryGetValue(expected, out next) && Deliver(next))
			{
				outOfSequence.Remove(next.Seq);
			}
			unacknowledged++;
			if (outOfSequence.Count > 0 || segment.Type != ReliableUdpSegment.DAT || unacknowledged >= profile.MaxCumulativeAcks)
			{
				SendAck();
			}
			else if (!cumulativeAckTimer.IsScheduled)
			{
				cumulativeAckTimer.Schedule(profile.CumulativeAckTimeout);
			}
		}

		/// <summary>
		/// Takes the next segment in sequence; false when its data does not fit the receive queue.
		/// </summary>
		private bool Deliver(ReliableUdpSegment segment)
		{
			if (segment.Type == ReliableUdpSegment.DAT && !inputShutdown && segment.Data.Length > 0)
			{
				if (received.Count >= profile.MaxReceiveQueueSize)
				{
					return false;
				}
				received.Enqueue(segment.Data);
			}
			else if (segment.Type == ReliableUdpSegment.FIN)
			{
				peerFin = true;
			}
			expected = unchecked(expected + 1);
			Monitor.PulseAll(sync);
			return true;
		}

		private void QueueData()
		{
			while (pending.Count + unacked.Count >= profile.MaxSendQueueSize)
			{
				Monitor.Wait(sync);
				CheckWritable();
			}
			QueueWriteBuffer();
			SendPending();
		}

		private void QueueWriteBuffer()
		{
			ReliableUdpSegment segment = new ReliableUdpSegment(ReliableUdpSegment.DAT);
			segment.Data = writeBuffer.AsSpan(0, writeLength).ToArray();
			pending.Enqueue(segment);
			writeLength = 0;
		}

		private void QueueFin()
		{
			if (outputShutdown)
			{
				return;
			}
			outputShutdown = true;
			Monitor.PulseAll(sync);
			if (released)
			{
				return;
			}
			if (writeLength > 0)
			{
				QueueWriteBuffer();
			}
			pending.Enqueue(new ReliableUdpSegment(ReliableUdpSegment.FIN));
			SendPending();
		}

		private void SendPending()
		{
			while (pending.Count > 0 && synReceived && !released && unacked.Count < profile.MaxOutstandingSegs
				&& (pending.Peek().Type != ReliableUdpSegment.DAT || unacked.Count(s => s.Type == ReliableUdpSegment.DAT) < peerWindow))
			{
				SendReliable(pending.Dequeue());
			}
		}

		private void SendReliable(ReliableUdpSegment segment)
		{
			segment.Seq = nextSeq;
			nextSeq = unchecked(nextSeq + 1);
			unacked.Add(segment);
			Transmit(segment);
			Notify(listeners, l => l.PacketSent());
			if (!retransmissionTimer.IsScheduled)
			{
				ScheduleRetransmission();
			}
		}

		/// <summary>
		/// ACK, or EAK while segments are held out of sequence.
		/// </summary>
		private void SendAck()
		{
			ReliableUdpSegment ack = new ReliableUdpSegment(outOfSequence.Count > 0 ? ReliableUdpSegment.EAK : ReliableUdpSegment.ACK);
			ack.OutOfSequence = outOfSequence.Keys.ToArray();
			Transmit(ack);
		}

		/// <summary>
		/// Sends the segment with the current acknowledgement and window.
		/// </summary>
		private void Transmit(ReliableUdpSegment segment)
		{
			segment.HasAck = synReceived;
			segment.Ack = unchecked(expected - 1);
			segment.Window = Math.Max(0, profile.MaxReceiveQueueSize - received.Count);
			segment.SentAt = lastSent = Now;
			unacknowledged = 0;
			cumulativeAckTimer.Cancel();
			byte[] bytes = segment.ToBytes();
			try
			{
				if (peer == null)
				{
					udpSocket.Send(bytes);
				}
				else
				{
					udpSocket.SendTo(bytes, peer);
				}
			}
			catch (Exception)
			{
				// Lost like any datagram; reliable segments are sent again.
			}
		}

		private void Measure(double rtt)
		{
			if (smoothedRtt < 0)
			{
				smoothedRtt = rtt;
				rttVariation = rtt / 2;
			}
			else
			{
				rttVariation = 0.75 * rttVariation + 0.25 * Math.Abs(smoothedRtt - rtt);
				smoothedRtt = 0.875 * smoothedRtt + 0.125 * rtt;
			}
			retransmissionTimeout = Math.Min(Math.Max(smoothedRtt + profile.RetransmissionTimeoutFactor * rttVariation,
				profile.MinRetransmissionTimeout), profile.MaxRetransmissionTimeout);
		}

		private void ScheduleRetransmission()
		{
			if (unacked.Count == 0)
			{
				retransmissionTimer.Cancel();
				return;
			}
			double due = unacked.Min(s => s.SentAt) + retransmissionTimeout;
			retransmissionTimer.Schedule((int)Math.Ceiling(Math.Max(1, due - Now)));
		}

		private void OnTimer(Action action)
		{
			lock (sync)
			{
				if (!released)
				{
					action();
				}
			}
			RunNotifications();
		}

		private void RetransmitDue()
		{
			double now = Now;
			bool retransmitted = false;
			foreach (ReliableUdpSegment segment in unacked.ToArray())
			{
				if (now - segment.SentAt < retransmissionTimeout)
				{
					continue;
				}
				if (profile.MaxRetrans > 0 && segment.Retransmissions >= profile.MaxRetrans)
				{
					Fail(Failure.Failed);
					return;
				}
				segment.Retransmissions++;
				Transmit(segment);
				Notify(listeners, l => l.PacketRetransmitted());
				retransmitted = true;
			}
			if (retransmitted)
			{
				retransmissionTimeout = Math.Min(retransmissionTimeout * 2, profile.MaxRetransmissionTimeout);
			}
			ScheduleRetransmission();
		}

		private void AcknowledgeReceived()
		{
			if (unacknowledged > 0)
			{
				SendAck();
			}
		}

		private void SendNullSegment()
		{
			if (opened && !outputShutdown && unacked.Count == 0 && Now - lastSent >= profile.NullSegmentTimeout)
			{
				SendReliable(new ReliableUdpSegment(ReliableUdpSegment.NUL));
			}
		}

		private void CheckWritable()
		{
			CheckFailure();
			if (outputShutdown || released)
			{
				throw new IOException("Socket output is shut down");
			}
		}

		private void CheckFailure()
		{
			if (failure != Failure.None)
			{
				throw new IOException("Connection " + failure.ToString().ToLowerInvariant());
			}
		}

		private void CheckRelease()
		{
			if (closed && finAcked && peerFin && !released)
			{
				Release();
				Notify(stateListeners, l => l.ConnectionClosed(this));
			}
		}

		private void Fail(Failure kind)
		{
			failure = kind;
			Release();
			if (kind == Failure.Refused)
			{
				Notify(stateListeners, l => l.ConnectionRefused(this));
			}
			else if (kind == Failure.Reset)
			{
				Notify(stateListeners, l => l.ConnectionReset(this));
			}
			else
			{
				Notify(stateListeners, l => l.ConnectionFailure(this));
			}
		}

		private void Release()
		{
			released = true;
			retransmissionTimer.Dispose();
			cumulativeAckTimer.Dispose();
			nullSegmentTimer.Dispose();
			if (peer == null)
			{
				udpSocket.Close();
			}
			Monitor.PulseAll(sync);
		}

		private void Notify<T>(List<T> targets, Action<T> notification)
		{
			foreach (T target in targets)
			{
				notifications.Add(() => notification(target));
			}
		}

		private void RunNotifications()
		{
			Action[] actions;
			lock (sync)
			{
				actions = notifications.ToArray();
				notifications.Clear();
			}
			foreach (Action action in actions)
			{
				action();
			}
		}
	}
}
