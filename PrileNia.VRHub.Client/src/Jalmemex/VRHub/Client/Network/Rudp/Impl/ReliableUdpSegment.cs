using System;
using System.Buffers.Binary;
using System.Collections.Generic;

namespace Jalmemex.VRHub.Client.Network.Rudp.Impl
{
	/// <summary>
	/// One datagram of the protocol. Header (12 bytes, integers big-endian):
	/// type (1), flags (1: 0x01 = the acknowledgement is valid), window (2: free segments in the
	/// sender's receive queue), sequence number (4), acknowledgement (4: the last sequence number
	/// received in order). Then SYN: the 14 profile values (4 bytes each); DAT: the data; EAK:
	/// the sequence numbers received out of order (4 bytes each). SYN, DAT, NUL and FIN take a
	/// sequence number and are retransmitted until acknowledged; ACK, EAK and RST are not.
	/// </summary>
	internal class ReliableUdpSegment
	{
		internal const byte SYN = 1;
		internal const byte DAT = 2;
		internal const byte NUL = 3;
		internal const byte FIN = 4;
		internal const byte ACK = 5;
		internal const byte EAK = 6;
		internal const byte RST = 7;

		internal const int HeaderLength = 12;

		private const byte AckFlag = 0x01;

		internal byte Type;
		internal bool HasAck;
		internal int Window;
		internal int Seq;
		internal int Ack;
		internal byte[] Data = new byte[0];
		internal int[] Profile;
		internal int[] OutOfSequence = new int[0];

		/// <summary>
		/// Sender side: when it was last sent (milliseconds) and how often it was sent again.
		/// </summary>
		internal double SentAt;
		internal int Retransmissions;

		internal ReliableUdpSegment(byte type)
		{
			Type = type;
		}

		internal bool IsReliable
		{
			get { return Type <= FIN; }
		}

		/// <summary>
		/// a before b, with sequence numbers wrapping around.
		/// </summary>
		internal static bool Before(int a, int b)
		{
			return unchecked(a - b) < 0;
		}

		internal byte[] ToBytes()
		{
			int[] numbers = Type == SYN ? Profile : Type == EAK ? OutOfSequence : new int[0];
			byte[] bytes = new byte[HeaderLength + numbers.Length * 4 + Data.Length];
			bytes[0] = Type;
			bytes[1] = HasAck ? AckFlag : (byte)0;
			BinaryPrimitives.WriteUInt16BigEndian(bytes.AsSpan(2), (ushort)Math.Min(Window, ushort.MaxValue));
			BinaryPrimitives.WriteInt32BigEndian(bytes.AsSpan(4), Seq);
			BinaryPrimitives.WriteInt32BigEndian(bytes.AsSpan(8), Ack);
			for (int i = 0; i < numbers.Length; i++)
			{
				BinaryPrimitives.WriteInt32BigEndian(bytes.AsSpan(HeaderLength + i * 4), numbers[i]);
			}
			Data.CopyTo(bytes, HeaderLength + numbers.Length * 4);
			return bytes;
		}

		/// <summary>
		/// The segment in the first length bytes, copied; null when they are not one.
		/// </summary>
		internal static ReliableUdpSegment Parse(byte[] bytes, int length)
		{
			if (length < HeaderLength || bytes[0] < SYN || bytes[0] > RST)
			{
				return null;
			}
			ReliableUdpSegment segment = new ReliableUdpSegment(bytes[0]);
			segment.HasAck = (bytes[1] & AckFlag) != 0;
			segment.Window = BinaryPrimitives.ReadUInt16BigEndian(bytes.AsSpan(2));
			segment.Seq = BinaryPrimitives.ReadInt32BigEndian(bytes.AsSpan(4));
			segment.Ack = BinaryPrimitives.ReadInt32BigEndian(bytes.AsSpan(8));
			if (segment.Type == DAT)
			{
				segment.Data = bytes.AsSpan(HeaderLength, length - HeaderLength).ToArray();
			}
			else if (segment.Type == SYN || segment.Type == EAK)
			{
				List<int> numbers = new List<int>();
				for (int offset = HeaderLength; offset + 4 <= length; offset += 4)
				{
					numbers.Add(BinaryPrimitives.ReadInt32BigEndian(bytes.AsSpan(offset)));
				}
				if (segment.Type == SYN && numbers.Count != 14)
				{
					return null;
				}
				segment.Profile = segment.Type == SYN ? numbers.ToArray() : null;
				segment.OutOfSequence = segment.Type == EAK ? numbers.ToArray() : new int[0];
			}
			return segment;
		}
	}
}
