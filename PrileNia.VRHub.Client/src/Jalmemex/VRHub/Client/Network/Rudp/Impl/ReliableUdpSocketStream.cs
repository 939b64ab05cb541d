using System;
using System.IO;

namespace Jalmemex.VRHub.Client.Network.Rudp.Impl
{
	/// <summary>
	/// The byte stream of a ReliableUdpSocket: Read takes from the segments received in order,
	/// Write fills segments and Flush sends the last partial one; Close closes the socket.
	/// </summary>
	internal class ReliableUdpSocketStream : Stream
	{
		private readonly ReliableUdpSocket socket;

		internal ReliableUdpSocketStream(ReliableUdpSocket socket)
		{
			this.socket = socket;
		}

		public override bool CanRead
		{
			get { return true; }
		}

		public override bool CanSeek
		{
			get { return false; }
		}

		public override bool CanWrite
		{
			get { return true; }
		}

		public override long Length
		{
			get { throw new NotSupportedException(); }
		}

		public override long Position
		{
			get { throw new NotSupportedException(); }
			set { throw new NotSupportedException(); }
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			return socket.Read(buffer, offset, count);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			socket.Write(buffer, offset, count);
		}

		public override void Flush()
		{
			socket.Flush();
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				socket.Close();
			}
			base.Dispose(disposing);
		}
	}
}
