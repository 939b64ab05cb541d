namespace Jalmemex.VRHub.Client.Network.Rudp
{
	/// <summary>
	/// The tuning values of a reliable UDP connection; timeouts in milliseconds, queue sizes in
	/// segments. The connecting socket sends them in its SYN and the accepting socket takes them
	/// over, so both ends of a connection use the same values. maxAutoReset is carried but not
	/// used: a failed connection is not reset automatically.
	/// </summary>
	public class ReliableUdpSocketProfile
	{
		private readonly int[] values;

		public ReliableUdpSocketProfile(
			int maxSendQueueSize,
			int maxReceiveQueueSize,
			int maxSegmentSize,
			int maxOutstandingSegs,
			int maxRetrans,
			int maxCumulativeAcks,
			int maxOutOfSequence,
			int maxAutoReset,
			int nullSegmentTimeout,
			int retransmissionTimeout,
			int minRetransmissionTimeout,
			int maxRetransmissionTimeout,
			int retransmissionTimeoutFactor,
			int cumulativeAckTimeout)
			: this(new int[]
			{
				maxSendQueueSize, maxReceiveQueueSize, maxSegmentSize, maxOutstandingSegs, maxRetrans,
				maxCumulativeAcks, maxOutOfSequence, maxAutoReset, nullSegmentTimeout, retransmissionTimeout,
				minRetransmissionTimeout, maxRetransmissionTimeout, retransmissionTimeoutFactor, cumulativeAckTimeout
			})
		{
		}

		/// <summary>
		/// The 14 values in the order of the public constructor.
		/// </summary>
		internal ReliableUdpSocketProfile(int[] values)
		{
			this.values = (int[])values.Clone();
		}

		internal int[] Values
		{
			get { return (int[])values.Clone(); }
		}

		/// <summary>
		/// Segments written but not yet acknowledged (queued or in flight); a write blocks beyond it.
		/// </summary>
		public int MaxSendQueueSize
		{
			get { return values[0]; }
		}

		/// <summary>
		/// In-order segments held for the reader; the free part is the window the peer may fill.
		/// </summary>
		public int MaxReceiveQueueSize
		{
			get { return values[1]; }
		}

		/// <summary>
		/// Bytes of a segment, header included.
		/// </summary>
		public int MaxSegmentSize
		{
			get { return values[2]; }
		}

		/// <summary>
		/// Segments sent and not yet acknowledged at any one time.
		/// </summary>
		public int MaxOutstandingSegs
		{
			get { return values[3]; }
		}

		/// <summary>
		/// Retransmissions of one segment before the connection fails; 0 for no limit.
		/// </summary>
		public int MaxRetrans
		{
			get { return values[4]; }
		}

		/// <summary>
		/// In-order segments received before an acknowledgement goes out at once.
		/// </summary>
		public int MaxCumulativeAcks
		{
			get { return values[5]; }
		}

		/// <summary>
		/// Out-of-sequence segments kept until the gap before them is filled.
		/// </summary>
		public int MaxOutOfSequence
		{
			get { return values[6]; }
		}

		public int MaxAutoReset
		{
			get { return values[7]; }
		}

		/// <summary>
		/// Idle time after which a null segment (keep-alive) is sent.
		/// </summary>
		public int NullSegmentTimeout
		{
			get { return values[8]; }
		}

		/// <summary>
		/// Retransmission timeout until the first round-trip time is measured.
		/// </summary>
		public int RetransmissionTimeout
		{
			get { return values[9]; }
		}

		public int MinRetransmissionTimeout
		{
			get { return values[10]; }
		}

		public int MaxRetransmissionTimeout
		{
			get { return values[11]; }
		}

		/// <summary>
		/// K in timeout = smoothed round-trip time + K * its variation (RFC 6298).
		/// </summary>
		public int RetransmissionTimeoutFactor
		{
			get { return values[12]; }
		}

		/// <summary>
		/// Longest wait before received segments are acknowledged.
		/// </summary>
		public int CumulativeAckTimeout
		{
			get { return values[13]; }
		}
	}
}
