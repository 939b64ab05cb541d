/*
 * Wraps outgoing data in masked binary WebSocket frames and strips framing from incoming data,
 * over an inner stream. Writes collect in an 8 KiB buffer that goes out as one frame on Flush or
 * when the next write would overflow it; larger writes go out as their own frame. Read parses one
 * frame header at a time and returns payload bytes. It ends the stream after a close frame or when
 * the connection ends. Close sends buffered data and a masked close frame with status 1000.
 */
using PrileNia.VRHub.Client.Utilities;
using PrileNia.VRHub.Client.Utilities.Logging;
using System;
using System.IO;
using System.Security.Cryptography;

namespace PrileNia.VRHub.Client.Network.WebSocketClient
{
    public class WebSocketStream : Stream
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger();

        private Stream stream;

        /// <summary>
        /// Once set, Read returns 0 on every call.
        /// </summary>
        private bool eof = false;

        /// <summary>
        /// Payload bytes of the current incoming frame already returned; a new header is read when
        /// this reaches payloadLength.
        /// </summary>
        private long payloadRead = 0;

        private long payloadLength = 0;

        private byte[] payloadWriteBuffer = new byte[8192];

        private long payloadWriteBufferLength = 0;

        private RandomNumberGenerator random = new RNGCryptoServiceProvider();

        public WebSocketStream(Stream stream) : base()
        {

            this.stream = stream;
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
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Sends any buffered data as one frame, then flushes the inner stream, which for an
        /// AESCryptoStream is what actually sends the bytes.
        /// </summary>
        public override void Flush()
        {
            if (payloadWriteBufferLength > 0)
            {
				WriteFrame(payloadWriteBuffer, payloadWriteBufferLength);
                payloadWriteBufferLength = 0;
            }
            stream.Flush();
        }

        /// <summary>
        /// Returns -1 for anything other than one byte, including at the end of the stream.
        /// </summary>
        public override int ReadByte()
        {
            byte[] buffer = new byte[1];
            int result = Read(buffer, 0, 1);
            if (result == 1)
            {
                return buffer[0];
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Returns bytes from the current frame's payload only, so a call may return fewer than
        /// asked. The mask bit of incoming frames is not applied to the data, and text and
        /// continuation frames are returned like binary ones.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (eof)
            {
                return 0;
            }

            // Frames without data for the reader (empty, ping, pong) are passed over.
            while (payloadRead >= payloadLength)
            {
                payloadRead = 0;

                byte[] receiveBuffer = new byte[16];

                int position = 0;
                int first = stream.ReadByte();
                int second = stream.ReadByte();
                // The connection ended while a frame header was awaited.
                if (first == -1 || second == -1)
                {
                    eof = true;
                    return 0;
                }
                receiveBuffer[position++] = (byte)first;

                // mask, payload
                receiveBuffer[position] = (byte)second;
                // The low 7 bits are the length, or 126 and 127 to announce a 2- or 8-byte
                // big-endian length after them; for example, 0x7E then 0x01 0x2C gives 300.
                if ((receiveBuffer[position] & 0x7F) <= 125)
                {
                    payloadLength = (receiveBuffer[position] & 0x7F);
                }
                else if ((receiveBuffer[position] & 0x7F) == 126)
                {
                    // position += 1 steps past the second header byte before the extended length
                    // is read into place.
                    StreamUtil.Read(stream, receiveBuffer, position += 1, 2);
                    if (BitConverter.IsLittleEndian)
                    {
                        Array.Reverse(receiveBuffer, position, 2);
                    }
                    payloadLength = BitConverter.ToUInt16(receiveBuffer, position);
                    position += 2;
                }
                else if ((receiveBuffer[position] & 0x7F) == 127)
                {
                    StreamUtil.Read(stream, receiveBuffer, position += 1, 8);
                    if (BitConverter.IsLittleEndian)
                    {
                        Array.Reverse(receiveBuffer, position, 8);
                    }
                    payloadLength = (long)BitConverter.ToUInt64(receiveBuffer, position);
                    position += 8;
                }

                // 136 is 10001000, which is fin and close websocket.
                if (receiveBuffer[0] == 136)
                {
                    // The first two payload bytes of a close frame are the status code, read
                    // big-endian and logged.
                    stream.Read(receiveBuffer, position, 2);
                    if (BitConverter.IsLittleEndian)
                    {
                        Array.Reverse(receiveBuffer, position, 2);
                    }

                    int closeReason = BitConverter.ToInt16(receiveBuffer, position);
                    logger.Debug("Web socket disconnected: {0}", closeReason);

                    eof = true;
                    return 0;
                }

                // Ping (opcode 9) and pong (opcode 10): the payload is read and dropped.
                if ((receiveBuffer[0] & 0x0F) == 9 || (receiveBuffer[0] & 0x0F) == 10)
                {
                    StreamUtil.Read(stream, new byte[payloadLength], 0, (int)payloadLength);
                    payloadLength = 0;
                }
            }

            // Limited to what is left of this frame; for example, a 300-byte payload with 250
            // already read allows at most 50.
            int length = Math.Min(count, (int)(payloadLength - payloadRead));
            int readCount = stream.Read(buffer, offset, length);
            payloadRead += readCount;

            return readCount;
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
            Write(new byte[] { value }, 0, 1);
        }

        /// <summary>
        /// Flushing first keeps payloadWriteBuffer from overflowing. A write larger than the buffer
        /// is copied to its own array, because WriteFrame masks in place and would otherwise change
        /// the caller's buffer. Example: with 8000 bytes buffered, writing 10000 sends the 8000 and
        /// then a 10000-byte frame.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            if ((payloadWriteBufferLength + count) > payloadWriteBuffer.Length)
            {
                Flush();
            }

            if (count > payloadWriteBuffer.Length)
            {
                byte[] payload = new byte[count];
                Array.Copy(buffer, offset, payload, 0, count);
                WriteFrame(payload, count);
            }
            else
            {
                Array.Copy(buffer, offset, payloadWriteBuffer, payloadWriteBufferLength, count);
                payloadWriteBufferLength += count;
            }
        }

        /// <summary>
        /// Sends 0x88, then 0x82 for a masked 2-byte payload, then the mask and status 1000
        /// big-endian XORed with it; the inner stream is flushed but not closed.
        /// </summary>
        public override void Close()
        {
            logger.Debug("Close web socket stream");

            // Data still buffered goes out before the close frame.
            Flush();

            StreamUtil.Write(stream, new byte[1] { (byte)(128 | 8) }); // Fin and Close
            StreamUtil.Write(stream, new byte[1] { (byte)(128 | 2) }); // Mask and Length

            byte[] mask = new byte[4];
            random.GetBytes(mask);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(mask);
            }
            StreamUtil.Write(stream, mask);

            byte[] closeReason = BitConverter.GetBytes((ushort)1000); // Normal closure; the connection successfully completed whatever purpose for which it was created.
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(closeReason);
            }
            for (int i = 0; i < 2; i++)
            {
                closeReason[i] = (byte)(closeReason[i] ^ mask[i % 4]);
            }
            StreamUtil.Write(stream, closeReason);

            stream.Flush();
        }

        /// <summary>
        /// Client frames must be masked, so the mask bit is set in the length byte and the payload
        /// is XORed in place with a fresh 4-byte key, byte i with key byte i % 4. Lengths up to 125
        /// fit the length byte, lengths up to 65535 use 126 plus 2 big-endian bytes, and larger
        /// ones use 127 plus 8; for example, 300 gives 0xFE, 0x01, 0x2C.
        /// </summary>
        private void WriteFrame(byte[] payload, long length)
        {
            StreamUtil.Write(stream, new byte[1] { (byte)(128 | 2) }); // Fin and Binary

            if (length <= 125)
            {
                byte header = (byte)length;
                header = (byte)(header | 128);
                StreamUtil.Write(stream, new byte[1] { header }); // Mask and Length
            }
            else if ((length >= 126) && (length <= UInt16.MaxValue))
            {
                byte header = 126;
                header = (byte)(header | 128);
                StreamUtil.Write(stream, new byte[1] { header }); // Mask and Another Length

                byte[] extendedLength = BitConverter.GetBytes((UInt16)length);
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(extendedLength);
                }

                StreamUtil.Write(stream, extendedLength);
            }
            else
            {
                byte header = 127;
                header = (byte)(header | 128);
                StreamUtil.Write(stream, new byte[1] { header }); // Mask and Another Length

                byte[] extendedLength = BitConverter.GetBytes(length);
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(extendedLength);
                }
                StreamUtil.Write(stream, extendedLength);
            }

            byte[] mask = new byte[4];
            random.GetBytes(mask);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(mask);
            }
            StreamUtil.Write(stream, mask); // mask

            for (int i = 0; i < length; i++)
            {
                payload[i] = (byte)(payload[i] ^ mask[i % 4]);
            }

            stream.Write(payload, 0, (int)length);
        }

    }
}
