/*
 * Wraps another stream with 8192-byte read and write buffers, forward-only. Read refills only when
 * its buffer is used up and returns at most what is buffered, so it can return fewer bytes than
 * asked even if more are available downstream. Writes gather until the next one would overflow,
 * then flush; writes larger than the buffer go straight to the inner stream. Length, Position,
 * Seek and SetLength throw. Close flushes but does not close the inner stream.
 */
using System;
using System.IO;

namespace PrileNia.VRHub.Client.Network.Streams
{
    public class BufferedStream : Stream
    {
        private Stream stream;
        private byte[] readBuffer = new byte[8192];
        private int readBufferPosition;
        private int readBufferLength;
        private byte[] writeBuffer = new byte[8192];
        private int writeBufferLength;

        public BufferedStream(Stream stream)
        {
            this.stream = stream;
        }

        public override bool CanRead
        {
            get
            {
                return stream.CanRead;
            }
        }

        public override bool CanSeek
        {
            get
            {
                return false;
            }
        }

        public override bool CanWrite
        {
            get
            {
                return stream.CanWrite;
            }
        }

        public override long Length
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public override long Position
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public override void Flush()
        {
            if (writeBufferLength > 0)
            {
                stream.Write(writeBuffer, 0, writeBufferLength);
                // The inner stream is flushed only when buffered bytes exist; Flush with an empty
                // buffer does nothing at all.
                stream.Flush();
                writeBufferLength = 0;
            }
        }

        public override int ReadByte()
        {
            var buffer = new byte[1];
            // Read returns 0 at end of stream, which is -1 here.
            var length = Read(buffer, 0, 1);
            if (length == 1)
            {
                return buffer[0];
            }

            return -1;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // The refill length may be 0 at the end of the inner stream; Read then copies nothing
            // and returns 0.
            if (readBufferPosition >= readBufferLength)
            {
                readBufferLength = stream.Read(readBuffer, 0, readBuffer.Length);
                readBufferPosition = 0;
            }

            // Example: 8192 bytes buffered, position 8000, count 500 gives 192; the next call
            // refills.
            var length = Math.Min(readBufferLength - readBufferPosition, count);
            Array.Copy(readBuffer, readBufferPosition, buffer, offset, length);
            readBufferPosition += length;

            return length;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void WriteByte(byte value)
        {
            Write(new[] { value }, 0, 1);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // Example: 8000 bytes pending plus count 500 exceeds 8192, so the 8000 go out before
            // the 500 are copied, keeping byte order.
            if (writeBufferLength + count > writeBuffer.Length)
            {
                Flush();
            }

            // Any count above 8192 has already forced the flush above, so this direct write
            // follows all earlier bytes.
            if (count > writeBuffer.Length)
            {
                stream.Write(buffer, offset, count);
            }
            else
            {
                Array.Copy(buffer, offset, writeBuffer, writeBufferLength, count);
                writeBufferLength += count;
            }
        }

        /// <summary>
        /// Only flushes: neither the inner stream's Close nor base.Close is called.
        /// </summary>
        public override void Close()
        {
            Flush();
        }
    }
}
