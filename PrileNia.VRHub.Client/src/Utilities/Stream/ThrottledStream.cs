using System;
using System.IO;

namespace PrileNia.VRHub.Client.Utilities.Stream
{
    /// <summary>
    /// Passes reads and writes through to the wrapped stream, taking one permit of the rate
    /// limiter per byte. Transfers are split into blocks so that a large read or write is paced
    /// too.
    /// </summary>
    public class ThrottledStream : System.IO.Stream
    {
        private const int BLOCK_SIZE = 8192;

        private readonly System.IO.Stream stream;
        private readonly PrileNia.VRHub.Client.Utilities.RateLimiter.RateLimiter rateLimiter;

        public ThrottledStream(System.IO.Stream stream, PrileNia.VRHub.Client.Utilities.RateLimiter.RateLimiter rateLimiter)
        {
            this.stream = stream;
            this.rateLimiter = rateLimiter;
        }

        public override bool CanRead
        {
            get { return stream.CanRead; }
        }

        public override bool CanSeek
        {
            get { return stream.CanSeek; }
        }

        public override bool CanWrite
        {
            get { return stream.CanWrite; }
        }

        public override long Length
        {
            get { return stream.Length; }
        }

        public override long Position
        {
            get { return stream.Position; }
            set { stream.Position = value; }
        }

        public override void Flush()
        {
            stream.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int read = stream.Read(buffer, offset, Math.Min(count, BLOCK_SIZE));
            // Only the bytes actually read are counted; the end of the stream costs nothing.
            if (read > 0)
            {
                rateLimiter.Acquire(read);
            }
            return read;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                int block = Math.Min(count, BLOCK_SIZE);
                rateLimiter.Acquire(block);
                stream.Write(buffer, offset, block);
                offset += block;
                count -= block;
            }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return stream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            stream.SetLength(value);
        }
    }
}
