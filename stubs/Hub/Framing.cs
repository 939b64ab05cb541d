// Stand-in for the VR Hub server: the hub's side of the byte layers under the events, i.e. the
// AES-GCM frames of ws+aes (the counterpart of 005's AESCryptoStream) and RFC 6455 frames (the
// counterpart of 005's WebSocketStream). A plain stand-in, nothing more.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

namespace StandIn.Hub
{
    /// <summary>A stream that only reads and writes; the rest is not supported.</summary>
    internal abstract class PipeStream : Stream
    {
        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();

        /// <summary>count bytes, or null when the stream ends before the first one.</summary>
        internal static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            int read = stream.ReadAtLeast(buffer, count, false);
            // Unlike .NET's Stream.ReadExactly, which throws EndOfStreamException whenever the
            // stream ends before count bytes, this helper returns null when the stream ends before
            // the first byte and throws only when it ends partway through.
            if (read == 0 && count > 0)
            {
                return null;
            }
            if (read < count)
            {
                throw new EndOfStreamException();
            }
            return buffer;
        }
    }

    /// <summary>
    /// AES-256-GCM frames: header 0x10 (| 0x08 when a 16-byte secret id in RFC 4122 order
    /// follows), 0x00, payload length (16 bit, big-endian); payload = GCM(nextNonce[12] + data)
    /// + tag[16]. The client's first frame names the secret; its keys come from secrets: client
    /// frames are opened with readKey/readNonce, hub frames sealed with writeKey/writeNonce.
    /// Write buffers, Flush sends (frames of at most 8448 data bytes).
    /// </summary>
    internal sealed class AesFrameStream : PipeStream
    {
        private const int MaxData = 8448;
        private const int NonceLength = 12;
        private const int TagLength = 16;

        private readonly Stream inner;
        private readonly Func<Guid, IDictionary<string, string>> secrets;
        private readonly MemoryStream writeBuffer = new MemoryStream();
        private AesGcm readCipher;
        private AesGcm writeCipher;
        private byte[] readNonce;
        private byte[] writeNonce;
        private byte[] readData = new byte[0];
        private int readPosition;

        internal AesFrameStream(Stream inner, Func<Guid, IDictionary<string, string>> secrets)
        {
            this.inner = inner;
            this.secrets = secrets;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            while (readPosition >= readData.Length)
            {
                if (!ReadFrame())
                {
                    return 0;
                }
            }
            int length = Math.Min(count, readData.Length - readPosition);
            Array.Copy(readData, readPosition, buffer, offset, length);
            readPosition += length;
            return length;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            writeBuffer.Write(buffer, offset, count);
        }

        public override void Flush()
        {
            byte[] data = writeBuffer.ToArray();
            writeBuffer.SetLength(0);
            for (int offset = 0; offset < data.Length; offset += MaxData)
            {
                byte[] plain = new byte[NonceLength + Math.Min(MaxData, data.Length - offset)];
                RandomNumberGenerator.Fill(plain.AsSpan(0, NonceLength));
                Array.Copy(data, offset, plain, NonceLength, plain.Length - NonceLength);
                int length = plain.Length + TagLength;
                byte[] frame = new byte[4 + length];
                frame[0] = 0x10;
                frame[2] = (byte)(length >> 8);
                frame[3] = (byte)length;
                writeCipher.Encrypt(writeNonce, plain, frame.AsSpan(4, plain.Length), frame.AsSpan(4 + plain.Length, TagLength));
                writeNonce = plain[..NonceLength];
                inner.Write(frame, 0, frame.Length);
            }
            inner.Flush();
        }

        protected override void Dispose(bool disposing)
        {
            inner.Dispose();
            base.Dispose(disposing);
        }

        private bool ReadFrame()
        {
            byte[] header = ReadExactly(inner, 4);
            if (header == null)
            {
                return false;
            }
            if ((header[0] & 0x08) != 0)
            {
                Guid secretId = new Guid(ReadExactly(inner, 16) ?? throw new EndOfStreamException(), true);
                if (readCipher == null)
                {
                    IDictionary<string, string> keys = secrets?.Invoke(secretId) ?? throw new IOException("Unknown secret " + secretId);
                    readCipher = new AesGcm(Convert.FromBase64String(keys["readKey"]), TagLength);
                    readNonce = Convert.FromBase64String(keys["readNonce"]);
                    writeCipher = new AesGcm(Convert.FromBase64String(keys["writeKey"]), TagLength);
                    writeNonce = Convert.FromBase64String(keys["writeNonce"]);
                }
            }
            if (readCipher == null)
            {
                throw new IOException("The first frame names no secret");
            }
            int length = header[2] << 8 | header[3];
            byte[] payload = ReadExactly(inner, length) ?? throw new EndOfStreamException();
            byte[] plain = new byte[length - TagLength];
            readCipher.Decrypt(readNonce, payload.AsSpan(0, plain.Length), payload.AsSpan(plain.Length), plain);
            readNonce = plain[..NonceLength];
            readData = plain;
            readPosition = NonceLength;
            return true;
        }
    }

    /// <summary>
    /// The bytes of the WebSocket messages: Read joins the payloads of the client's (masked)
    /// frames and ends at a close frame or the end of the stream; each Write is one unmasked
    /// binary frame (0x82), sent by Flush.
    /// </summary>
    internal sealed class WebSocketFrameStream : PipeStream
    {
        private readonly Stream inner;
        private long remaining;
        private byte[] mask;
        private long maskIndex;
        private bool closed;

        internal WebSocketFrameStream(Stream inner)
        {
            this.inner = inner;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            while (remaining == 0)
            {
                byte[] header = closed ? null : ReadExactly(inner, 2);
                // Only opcode 0x8 (close) ends reading. Every other opcode has its payload passed
                // on as message bytes, including the RFC 6455 ping and pong control frames, which
                // the standard keeps out of the message data, and no pong is sent back.
                if (header == null || (header[0] & 0x0F) == 0x08)
                {
                    closed = true;
                    return 0;
                }
                remaining = header[1] & 0x7F;
                if (remaining >= 126)
                {
                    byte[] extended = ReadExactly(inner, remaining == 126 ? 2 : 8) ?? throw new EndOfStreamException();
                    remaining = 0;
                    foreach (byte b in extended)
                    {
                        remaining = remaining << 8 | b;
                    }
                }
                mask = (header[1] & 0x80) != 0 ? ReadExactly(inner, 4) ?? throw new EndOfStreamException() : null;
                maskIndex = 0;
            }
            int read = inner.Read(buffer, offset, (int)Math.Min(count, remaining));
            if (read <= 0)
            {
                throw new EndOfStreamException();
            }
            for (int i = 0; mask != null && i < read; i++)
            {
                buffer[offset + i] ^= mask[maskIndex++ % 4];
            }
            remaining -= read;
            return read;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // Each Write goes out as one final, unfragmented binary frame. For counts above 65535,
            // the 64-bit length field keeps its upper four bytes at zero, since count is an int.
            byte[] header = count <= 125 ? new byte[] { 0x82, (byte)count }
                : count <= ushort.MaxValue ? new byte[] { 0x82, 126, (byte)(count >> 8), (byte)count }
                : new byte[] { 0x82, 127, 0, 0, 0, 0, (byte)(count >> 24), (byte)(count >> 16), (byte)(count >> 8), (byte)count };
            byte[] frame = new byte[header.Length + count];
            header.CopyTo(frame, 0);
            Array.Copy(buffer, offset, frame, header.Length, count);
            inner.Write(frame, 0, frame.Length);
        }

        public override void Flush()
        {
            inner.Flush();
        }

        protected override void Dispose(bool disposing)
        {
            inner.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>Reads through to another stream and counts the bytes read.</summary>
    internal sealed class CountingStream : PipeStream
    {
        private readonly Stream inner;
        private readonly Action<int> counted;

        internal CountingStream(Stream inner, Action<int> counted)
        {
            this.inner = inner;
            this.counted = counted;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int read = inner.Read(buffer, offset, count);
            counted(Math.Max(read, 0));
            return read;
        }

        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        public override void Flush()
        {
        }
    }
}
