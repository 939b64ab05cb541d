/*
 * Forwards each Read to the wrapped stream, adds the bytes returned to a running count and passes
 * the handler that count divided by totalLength. For example, with totalLength 1000, reads
 * returning 400 and then 600 report 0.4 and 1.0. Seeking, writing and setting the length throw
 * NotSupportedException, and disposing the wrapper also disposes the wrapped stream.
 */
using System;
using System.IO;

namespace Jalmemex.AdvancedPackageManager.Utilities.Progress
{
    /// <summary>
    /// Read-only stream over another stream that reports the share of totalLength read so far.
    /// Nothing is reported when the total is unknown (not positive).
    /// </summary>
    public class ProgressStreamWrapper : Stream
    {
        private readonly ProgressChangedEventHandler progressChangedEventHandler;
        private readonly Stream stream;
        private readonly long totalLength;
        private long readLength = 0;

        public ProgressStreamWrapper(ProgressChangedEventHandler progressChangedEventHandler, Stream stream, long totalLength)
        {
            this.progressChangedEventHandler = progressChangedEventHandler;
            this.stream = stream;
            this.totalLength = totalLength;
        }

        public override bool CanRead { get { return true; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return false; } }
        /// <summary>
        /// Reports the length given to the constructor, not the wrapped stream's, so it may be zero
        /// or negative when the total is unknown.
        /// </summary>
        public override long Length { get { return totalLength; } }
        public override long Position { get { return readLength; } set { throw new NotSupportedException(); } }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int read = stream.Read(buffer, offset, count);
            // The count grows before the check, so Position reflects every byte read even when no
            // event is raised.
            readLength += read;
            // A zero-byte read at the end of the stream raises no event; the fraction isn't
            // capped, so it passes 1 if more bytes arrive than totalLength.
            if (read > 0 && totalLength > 0)
            {
                progressChangedEventHandler(this, new ProgressChangedEvent((double)readLength / totalLength));
            }
            return read;
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                stream.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
