/*
 * Encrypts and authenticates a byte stream with AES-GCM over an inner stream, framing the data it
 * writes and unframing and decrypting the data it reads. Written bytes collect in writeBuffer
 * until Flush sends them as one frame. A frame is a 4-byte header, then the secret id in the first
 * frame only, then the GCM output of a fresh random nonce followed by the data and the tag. Each
 * side then switches to the nonce carried in the frame it just handled, so both peers must process
 * frames in the same order. Read fetches and decrypts a whole frame whenever its buffer runs out.
 */
using PrileNia.VRHub.Client.NetworkConfiguration;
using PrileNia.VRHub.Client.Utilities;
using PrileNia.VRHub.Client.Utilities.Logging;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;
using System;
using System.IO;
using System.Security.Cryptography;

namespace PrileNia.VRHub.Client.Network.Streams
{
    public class AESCryptoStream : Stream
    {
        /// <summary>
        /// The header is a flags byte, a byte the reader ignores and a big-endian 16-bit payload
        /// length.
        /// </summary>
        private const int MIN_HEADER_LENGTH = 4;

        /// <summary>
        /// The header plus the 16-byte secret id, which follows only when bit 0x8 of the flags byte
        /// is set; this sizes readHeader.
        /// </summary>
        private const int MAX_HEADER_LENGTH = MIN_HEADER_LENGTH + HEADER_SECRET_LENGTH;

        private const int HEADER_SECRET_LENGTH = 16;

        /// <summary>
        /// The largest amount of plaintext data in one frame; Write flushes before buffered data
        /// would pass it.
        /// </summary>
        private const int MAX_PAYLOAD_LENGTH = 8448;

        /// <summary>
        /// The size of a GCM nonce, and of the next nonce carried at the start of every frame's
        /// plaintext.
        /// </summary>
        private const int NONCE_LENGTH = 12;

        /// <summary>
        /// The GCM tag size in bytes, matching the 128-bit tag size given to AeadParameters.
        /// </summary>
        private const int MAC_LENGTH = 16;

        private Stream stream;
        private Guid secretId;
        /// <summary>
        /// Set once the first frame is sent, so only that frame carries the secret id.
        /// </summary>
        private bool initialized = false;

        private GcmBlockCipher readCipher;

        private byte[] readKey;

        /// <summary>
        /// The nonce for the next frame to decrypt: it starts from the connection parameters and is
        /// then taken from each decrypted frame.
        /// </summary>
        private byte[] readNonce;

        private byte[] readHeader = new byte[MAX_HEADER_LENGTH];

        /// <summary>
        /// Holds one frame's ciphertext (next nonce, data and tag), at most 8448 + 12 + 16 = 8476
        /// bytes.
        /// </summary>
        private byte[] readPayload = new byte[MAX_PAYLOAD_LENGTH + NONCE_LENGTH + MAC_LENGTH];

        /// <summary>
        /// Decrypted frame contents: the first 12 bytes are the next nonce and the data follows, so
        /// reading starts at offset NONCE_LENGTH.
        /// </summary>
        private byte[] readBuffer = new byte[MAX_PAYLOAD_LENGTH + NONCE_LENGTH + MAC_LENGTH];

        private int readBufferLength = 0;
        private int readBufferPosition = 0;

        /// <summary>
        /// One generator, shared by all instances, supplies the random next nonces.
        /// </summary>
        private static RNGCryptoServiceProvider random = new RNGCryptoServiceProvider();

        private GcmBlockCipher writeCipher;

        private byte[] writeKey;

        /// <summary>
        /// The nonce for the frame being encrypted; Flush replaces it with writeNextNonce after
        /// each frame.
        /// </summary>
        private byte[] writeNonce;

        private byte[] writeNextNonce = new byte[NONCE_LENGTH];

        private byte[] writePayload = new byte[MAX_PAYLOAD_LENGTH + NONCE_LENGTH + MAC_LENGTH];

        /// <summary>
        /// Plaintext waiting for Flush; writeBufferPosition is how much of it is filled.
        /// </summary>
        private byte[] writeBuffer = new byte[MAX_PAYLOAD_LENGTH + NONCE_LENGTH + MAC_LENGTH];

        private int writeBufferPosition = 0;

        /// <summary>
        /// The read key and nonce come from the parameters named aesWrite*, and the write key and
        /// nonce from aesRead*. Both ciphers are set up here, so frames can be read or written
        /// straight after construction.
        /// </summary>
        public AESCryptoStream(Stream stream, NetworkConnectionParameters connectionParameters) : base()
        {
            this.stream = stream;

            secretId = Guid.Parse(connectionParameters.Get<string>("secretId"));
            readKey = Convert.FromBase64String(connectionParameters.Get<string>("aesWriteKey"));
            readNonce = Convert.FromBase64String(connectionParameters.Get<string>("aesWriteNonce"));

            writeKey = Convert.FromBase64String(connectionParameters.Get<string>("aesReadKey"));
            writeNonce = Convert.FromBase64String(connectionParameters.Get<string>("aesReadNonce"));

            readCipher = new GcmBlockCipher(new AesEngine());
            InitReadCipher();

            writeCipher = new GcmBlockCipher(new AesEngine());
            InitWriteCipher();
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
        /// Sends the buffered data as one frame, then moves the write cipher to the new nonce. With
        /// nothing buffered it sends nothing and keeps the nonce, so no empty frames go out.
        /// </summary>
        public override void Flush()
        {
            if (writeBufferPosition > 0)
            {
                // The next nonce is drawn before this frame is encrypted because it travels inside
                // this frame's ciphertext.
                random.GetBytes(writeNextNonce);

                if (!initialized)
                {
                    WriteFrame(secretId, writeNextNonce, writeBufferPosition);
                    initialized = true;
                }
                else
                {
                    WriteFrame(null, writeNextNonce, writeBufferPosition);
                }

                // The array just sent becomes the current nonce and a new array is allocated, so
                // the two never share storage.
                writeNonce = writeNextNonce;
                writeNextNonce = new byte[NONCE_LENGTH];

                InitWriteCipher();

                writeBufferPosition = 0;
            }
        }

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
                return result;
            }
        }

        /// <summary>
        /// Returns at most what is left of the current frame, so one call never spans two frames.
        /// The loop calls ReadFrame again when a frame decrypts to no more than its 12-byte nonce,
        /// so a frame without data is passed over. Example: a length field of 128 decrypts to 112
        /// bytes, and bytes 12 to 111 (100 bytes) are handed out.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            while (readBufferPosition >= readBufferLength)
            {
                readBufferLength = ReadFrame();
                readBufferPosition = NONCE_LENGTH;
            }

            int length = Math.Min(readBufferLength - readBufferPosition, count);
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
            Write(new byte[] { value }, 0, 1);
        }

        /// <summary>
        /// Copies into writeBuffer, flushing a frame first whenever the rest would not fit;
        /// whatever remains stays buffered until Flush or Close. Example: writing 20000 bytes into
        /// an empty buffer sends two 8448-byte frames and leaves 3104 bytes buffered.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            var written = 0;
            var remaining = count;
            while (written < count)
            {
                if ((writeBufferPosition + remaining) > MAX_PAYLOAD_LENGTH)
                {
                    Flush();
                }

                int length = Math.Min(MAX_PAYLOAD_LENGTH - writeBufferPosition, remaining);
                Array.Copy(buffer, offset + written, writeBuffer, writeBufferPosition, length);
                writeBufferPosition += length;
                remaining -= length;
                written += length;
            }
        }

        /// <summary>
        /// Only flushes; the inner stream is left open.
        /// </summary>
        public override void Close()
        {
            Flush();
        }

        /// <summary>
        /// Resets the decrypting cipher with the key and the current readNonce, which changes after
        /// every frame.
        /// </summary>
        private void InitReadCipher()
        {
            var parameters = new AeadParameters(new KeyParameter(readKey), 128, readNonce);
            readCipher.Init(false, parameters);
        }

        /// <summary>
        /// Reads one frame and leaves its decrypted contents (next nonce plus data) in readBuffer,
        /// returning their length. The length field covers nonce, data and tag, and a value larger
        /// than readPayload is refused before any payload is read.
        /// </summary>
        private int ReadFrame()
        {
            int position = 0;

            // [header] [secretId]
            InternalRead(readHeader, position, MIN_HEADER_LENGTH);
            bool secretIdPresent = ((readHeader[0] & 0x8) == 0x8);
            // The length is sent big-endian; reversing it in place lets BitConverter read it on
            // little-endian hosts.
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(readHeader, 2, 2);
            }
            int length = BitConverter.ToUInt16(readHeader, 2);
            if (length > readPayload.Length)
            {
                throw new AESCryptoStreamException("Frame length exceeds maximum");
            }
            position += MIN_HEADER_LENGTH;
            if (secretIdPresent)
            {
                InternalRead(readHeader, position, HEADER_SECRET_LENGTH);

                byte[] secretIdBytes = new byte[HEADER_SECRET_LENGTH];
                Array.Copy(readHeader, MIN_HEADER_LENGTH, secretIdBytes, 0, HEADER_SECRET_LENGTH);
                // Guid's byte layout stores its first three fields little-endian, so these
                // reversals turn the big-endian wire order into that layout, the inverse of
                // WriteFrame.
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(secretIdBytes, 0, 4);
                    Array.Reverse(secretIdBytes, 4, 2);
                    Array.Reverse(secretIdBytes, 6, 2);
                }
                Guid receivedSecretId = new Guid(secretIdBytes);
            }

            // [payload] : [nonce] + [data] + [mac]
            InternalRead(readPayload, 0, length);

            // DoFinal checks the tag and throws InvalidCipherTextException if it does not match.
            int outputLength = readCipher.ProcessBytes(readPayload, 0, length, readBuffer, 0);
            try
            {
                readCipher.DoFinal(readBuffer, outputLength);
                // After DoFinal the cipher is reset, so GetOutputSize(length) is length minus the
                // 16-byte tag. Example: a length field of 128 gives 112.
                return readCipher.GetOutputSize(length);
            }
            catch (Org.BouncyCastle.Crypto.InvalidCipherTextException exception)
            {
                throw exception;
            }
            finally
            {
                // The first 12 plaintext bytes are the nonce the sender uses for its next frame.
                // Being in finally, this step runs whether or not the tag check passed.
                Array.Copy(readBuffer, 0, readNonce, 0, NONCE_LENGTH);
                InitReadCipher();
            }
        }

        /// <summary>
        /// Fills the given range from the inner stream and throws when StreamUtil.Read returns -1.
        /// </summary>
        private void InternalRead(byte[] data, int offset, int length)
        {
            int read = StreamUtil.Read(stream, data, offset, length);
            if (read == -1)
            {
                throw new AESCryptoStreamException("Stream closed");
            }
        }

        private void InitWriteCipher()
        {
            AeadParameters parameters = new AeadParameters(new KeyParameter(writeKey), 128, writeNonce);
            writeCipher.Init(true, parameters);
        }

        /// <summary>
        /// The length field is the data length, plus 16 from GetOutputSize, plus 12 for the nonce.
        /// Example: 100 buffered bytes give 128, which the peer's ReadFrame reads back.
        /// </summary>
        private void WriteFrame(Guid? secretId, byte[] nextNonce, int payloadDataLength)
        {
            // [header] [secretId]
            byte header = 16;
            // Bit 0x10 is always set, and 0x8 is added when the secret id follows, giving 0x18 on
            // the first frame.
            if (secretId != null)
            {
                header |= 0x8;
            }
            StreamUtil.Write(stream, new byte[1] { header });
            StreamUtil.Write(stream, new byte[1] { 0 });
            // At most 8448 + 16 + 12 = 8476, which fits the unsigned 16-bit field.
            byte[] length = BitConverter.GetBytes((ushort)(writeCipher.GetOutputSize(payloadDataLength) + NONCE_LENGTH));
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(length);
            }
            StreamUtil.Write(stream, length);

            if (secretId != null)
            {
                // The bytes are put into big-endian field order, as ReadFrame expects.
                byte[] secretIdBytes = secretId.Value.ToByteArray();
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(secretIdBytes, 0, 4);
                    Array.Reverse(secretIdBytes, 4, 2);
                    Array.Reverse(secretIdBytes, 6, 2);
                }
                StreamUtil.Write(stream, secretIdBytes);
            }

            // [payload] : [nonce] + [data] + [mac]
            int writePosition = 0;
            // The nonce is encrypted first, so it lands at the start of the peer's decrypted
            // buffer.
            writePosition += writeCipher.ProcessBytes(nextNonce, 0, NONCE_LENGTH, writePayload, writePosition);
            writePosition += writeCipher.ProcessBytes(writeBuffer, 0, writeBufferPosition, writePayload, writePosition);
            writePosition += writeCipher.DoFinal(writePayload, writePosition);
            // The whole ciphertext goes out in one write after the header, and the flush then
            // pushes the frame out.
            stream.Write(writePayload, 0, writePosition);

            stream.Flush();
        }
    }

}
