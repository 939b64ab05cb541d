/*
 * Unit tests for the client's stream layers, the connection parameter map, and disconnecting a
 * TcpClient from its own Connection event. WebSocketStream is checked for masked binary client
 * frames with each length encoding, and for reading server frames across control frames, a close
 * frame and a cut-off connection. AESCryptoStream is checked against AesPeer, which implements the
 * hub side of the frame format with AesGcm. AesPeer's keys are static and shared by every test in
 * the process, so the client and the peer agree on them. SendOnFlushStream shows what reaches the
 * wire only after Flush, and TrickleStream forces one-byte reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using PrileNia.VRHub.Client.EventModel;
using PrileNia.VRHub.Client.Network;
using PrileNia.VRHub.Client.Network.Streams;
using PrileNia.VRHub.Client.Network.WebSocketClient;
using PrileNia.VRHub.Client.NetworkConfiguration;
using Xunit;
using ClientTcpClient = PrileNia.VRHub.Client.Network.TcpClient.TcpClient;

namespace PrileNia.VRHub.Client.Tests
{
    /// <summary>
    /// The hub's side of the AES frames, written from the frame format: client frames are opened
    /// with aesReadKey/aesReadNonce, peer frames sealed with aesWriteKey/aesWriteNonce; each frame
    /// carries the next nonce of its direction.
    /// </summary>
    internal class AesPeer
    {
        /// <summary>
        /// A new id each process; client frames carry it in their first header.
        /// </summary>
        public static readonly Guid SecretId = Guid.NewGuid();

        /// <summary>
        /// Base64 text of random bytes: 32-byte keys for AES-256 and 12-byte GCM nonces. The same
        /// dictionary goes to the client's NetworkConnectionParameters, so both sides hold the same
        /// keys.
        /// </summary>
        public static readonly Dictionary<string, string> Keys = new Dictionary<string, string>
        {
            { "secretId", SecretId.ToString() },
            { "aesReadKey", Random(32) },
            { "aesReadNonce", Random(12) },
            { "aesWriteKey", Random(32) },
            { "aesWriteNonce", Random(12) },
        };

        private readonly Stream stream;
        /// <summary>
        /// Both nonces start from the shared values and are replaced by the nonce each frame
        /// carries, so frames must be read in the order they were written.
        /// </summary>
        private byte[] clientNonce = Convert.FromBase64String(Keys["aesReadNonce"]);
        private byte[] peerNonce = Convert.FromBase64String(Keys["aesWriteNonce"]);

        public AesPeer(Stream stream)
        {
            this.stream = stream;
        }

        /// <summary>
        /// length counts random bytes, not Base64 characters.
        /// </summary>
        public static string Random(int length)
        {
            return Convert.ToBase64String(RandomNumberGenerator.GetBytes(length));
        }

        /// <summary>The header bytes (with the secret id when flagged) and the data of the next client frame.</summary>
        public (byte[] header, byte[] data) ReadFrame()
        {
            // Header byte 0 holds flags, and bytes 2 and 3 hold the payload length big-endian.
            // Flag 0x08 means a 16-byte secret id follows the four bytes.
            byte[] header = ReadExactly(4);
            if ((header[0] & 0x08) != 0)
            {
                header = header.Concat(ReadExactly(16)).ToArray();
            }
            // For "hello", the length bytes 0x00 0x21 give 33 = 12 nonce bytes + 5 data bytes + 16
            // tag bytes.
            byte[] payload = ReadExactly(header[2] << 8 | header[3]);
            byte[] plain = new byte[payload.Length - 16];
            using (AesGcm aes = new AesGcm(Convert.FromBase64String(Keys["aesReadKey"]), 16))
            {
                // The last 16 payload bytes are the GCM tag; AesGcm.Decrypt throws a
                // CryptographicException if the key, nonce or data do not match.
                aes.Decrypt(clientNonce, payload.AsSpan(0, plain.Length), payload.AsSpan(plain.Length), plain);
            }
            // The first 12 decrypted bytes are the nonce for the client's next frame; the rest is
            // data.
            clientNonce = plain.Take(12).ToArray();
            return (header, plain.Skip(12).ToArray());
        }

        public void WriteFrame(byte[] data)
        {
            // A random next nonce goes in front of the data and is encrypted with the current
            // nonce, mirroring what ReadFrame expects from the client.
            byte[] plain = RandomNumberGenerator.GetBytes(12).Concat(data).ToArray();
            byte[] sealedData = new byte[plain.Length];
            byte[] tag = new byte[16];
            using (AesGcm aes = new AesGcm(Convert.FromBase64String(Keys["aesWriteKey"]), 16))
            {
                aes.Encrypt(peerNonce, plain, sealedData, tag);
            }
            peerNonce = plain.Take(12).ToArray();
            int length = sealedData.Length + 16;
            // Header 0x10 carries no secret-id flag; the length counts ciphertext plus tag and is
            // written big-endian in two bytes.
            stream.Write(new byte[] { 0x10, 0, (byte)(length >> 8), (byte)length });
            stream.Write(sealedData);
            stream.Write(tag);
            stream.Flush();
        }

        private byte[] ReadExactly(int count)
        {
            byte[] buffer = new byte[count];
            // Stream.ReadExactly throws EndOfStreamException if the wire ends first, so a short
            // frame fails the test.
            stream.ReadExactly(buffer, 0, count);
            return buffer;
        }
    }

    /// <summary>Keeps what is written and moves it to Sent only on Flush, as AESCryptoStream does.</summary>
    internal class SendOnFlushStream : MemoryStream
    {
        public readonly MemoryStream Sent = new MemoryStream();

        /// <summary>
        /// Appends the pending bytes to Sent and empties the buffer, so each Flush sends only what
        /// was written since the last one.
        /// </summary>
        public override void Flush()
        {
            Sent.Write(ToArray());
            SetLength(0);
        }
    }

    /// <summary>Hands out at most one byte a read, as a slow network may.</summary>
    internal class TrickleStream : MemoryStream
    {
        public TrickleStream(byte[] data) : base(data)
        {
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // Returns at most one byte per call, so a reader has to loop even inside a frame
            // header.
            return base.Read(buffer, offset, Math.Min(count, 1));
        }
    }

    public class NetworkTests
    {
        /// <summary>
        /// Values count up and wrap at 256, so a shifted or dropped byte shows in the comparison.
        /// </summary>
        private static byte[] Bytes(int count)
        {
            return Enumerable.Range(0, count).Select(i => (byte)i).ToArray();
        }

        /// <summary>Payload length of a client frame and the unmasked payload.</summary>
        private static (long length, byte[] payload) ParseClientFrame(byte[] frame)
        {
            // 0x82 is FIN plus the binary opcode; client frames must also have the mask bit set in
            // byte 1.
            Assert.Equal(0x82, frame[0]);
            Assert.Equal(0x80, frame[1] & 0x80);
            int position = 2;
            long length = frame[1] & 0x7F;
            // A 7-bit length of 126 means a 16-bit length follows, and 127 means a 64-bit length;
            // both are read big-endian.
            int extended = length == 126 ? 2 : length == 127 ? 8 : 0;
            if (extended > 0)
            {
                length = 0;
                for (int i = 0; i < extended; i++)
                {
                    length = length << 8 | frame[position++];
                }
            }
            // After the length comes a 4-byte mask, and byte i of the payload is XORed with mask[i
            // % 4]. All remaining bytes are taken as payload, so the array must hold exactly one
            // frame.
            byte[] mask = frame.Skip(position).Take(4).ToArray();
            byte[] payload = frame.Skip(position + 4).Select((b, i) => (byte)(b ^ mask[i % 4])).ToArray();
            return (length, payload);
        }

        [Fact]
        public void ClientFramesAreMaskedBinaryFrames()
        {
            MemoryStream inner = new MemoryStream();
            WebSocketStream webSocket = new WebSocketStream(inner);
            webSocket.Write(Bytes(5), 0, 5);
            webSocket.Flush();

            (long length, byte[] payload) = ParseClientFrame(inner.ToArray());
            Assert.Equal(5, length);
            Assert.Equal(Bytes(5), payload);
        }

        /// <summary>
        /// 125 still fits in 7 bits; 126 needs the 16-bit form; 70,000 exceeds 65,535 and needs 64
        /// bits. For 126 bytes, the frame is 4 + 4 + 126 = 134 bytes long.
        /// </summary>
        [Theory]
        [InlineData(125, 2)]
        [InlineData(126, 4)]
        [InlineData(70000, 10)]
        public void ClientFrameLengthTakes7Or16Or64Bits(int count, int headerLength)
        {
            MemoryStream inner = new MemoryStream();
            WebSocketStream webSocket = new WebSocketStream(inner);
            webSocket.Write(Bytes(count), 0, count);
            webSocket.Flush();

            byte[] frame = inner.ToArray();
            Assert.Equal(headerLength + 4 + count, frame.Length);
            (long length, byte[] payload) = ParseClientFrame(frame);
            Assert.Equal(count, length);
            Assert.Equal(Bytes(count), payload);
        }

        [Theory]
        [InlineData(100)]
        [InlineData(300)]
        [InlineData(70000)]
        public void ReadsServerFramesWith7Or16Or64BitLengths(int count)
        {
            // Server frames are unmasked. For 300 bytes the header is 0x82, 126, 1, 44, since 256
            // + 44 = 300; for 70,000 the upper four length bytes are zero.
            byte[] header = count <= 125 ? new byte[] { 0x82, (byte)count }
                : count <= ushort.MaxValue ? new byte[] { 0x82, 126, (byte)(count >> 8), (byte)count }
                : new byte[] { 0x82, 127, 0, 0, 0, 0, (byte)(count >> 24), (byte)(count >> 16), (byte)(count >> 8), (byte)count };
            WebSocketStream webSocket = new WebSocketStream(new MemoryStream(header.Concat(Bytes(count)).ToArray()));

            byte[] read = new byte[count];
            webSocket.ReadExactly(read, 0, count);
            Assert.Equal(Bytes(count), read);
        }

        [Fact]
        public void CloseFrameEndsTheStream()
        {
            // A 2-byte binary frame, then a close frame with status 0x03E8, which is 1000, normal
            // closure.
            byte[] frames = { 0x82, 2, 7, 8, 0x88, 2, 0x03, 0xE8 };
            WebSocketStream webSocket = new WebSocketStream(new MemoryStream(frames));

            byte[] buffer = new byte[10];
            Assert.Equal(2, webSocket.Read(buffer, 0, 10));
            // After the close frame every Read returns 0 and ReadByte returns -1, even on repeated
            // calls.
            Assert.Equal(0, webSocket.Read(buffer, 0, 10));
            Assert.Equal(0, webSocket.Read(buffer, 0, 10));
            Assert.Equal(-1, webSocket.ReadByte());
        }

        [Fact]
        public void ReadPassesOverPingPongAndEmptyFramesAndEndsWithTheConnection()
        {
            // Ping "hi", an empty binary frame, pong, 300 bytes, then the connection ends within a header.
            byte[] frames = new byte[] { 0x89, 2, (byte)'h', (byte)'i', 0x82, 0, 0x8A, 0, 0x82, 126, 1, 44 }
                .Concat(Bytes(300)).Concat(new byte[] { 0x82 }).ToArray();
            // TrickleStream makes every header and payload arrive one byte at a time.
            WebSocketStream webSocket = new WebSocketStream(new TrickleStream(frames));

            Assert.Equal(Bytes(300), new BinaryReader(webSocket).ReadBytes(300));
            // The lone 0x82 at the end is a header cut short, and it reads as the end of the
            // stream, not as an error.
            Assert.Equal(0, webSocket.Read(new byte[1], 0, 1));
            Assert.Equal(-1, webSocket.ReadByte());
            // The library's BufferedStream over an empty stream also reports the end as -1.
            Assert.Equal(-1, new PrileNia.VRHub.Client.Network.Streams.BufferedStream(new MemoryStream()).ReadByte());
        }

        [Fact]
        public void CloseSendsWhatIsBufferedBeforeTheCloseFrame()
        {
            MemoryStream inner = new MemoryStream();
            WebSocketStream webSocket = new WebSocketStream(inner);
            // BinaryWriter.Write(byte[]) writes the raw bytes with no length prefix, so only five
            // bytes are buffered.
            new BinaryWriter(webSocket).Write(Bytes(5));
            webSocket.Close();

            byte[] sent = inner.ToArray();
            // The data frame is 2 header bytes + 4 mask bytes + 5 payload bytes = 11 bytes, so the
            // close frame must start at byte 11.
            Assert.Equal(Bytes(5), ParseClientFrame(sent.Take(11).ToArray()).payload);
            Assert.Equal(0x88, sent[11]);
        }

        [Fact]
        public void FlushSendsAWriteLargerThanTheBuffer()
        {
            // Only what the WebSocket stream passes on by flushing its inner stream reaches Sent.
            SendOnFlushStream inner = new SendOnFlushStream();
            WebSocketStream webSocket = new WebSocketStream(inner);
            webSocket.Write(Bytes(10000), 0, 10000);
            webSocket.Flush();

            (long length, byte[] payload) = ParseClientFrame(inner.Sent.ToArray());
            // 10,000 bytes must arrive as one frame with a 16-bit length.
            Assert.Equal(10000, length);
            Assert.Equal(Bytes(10000), payload);
        }

        [Fact]
        public void ClientAesFramesOpenWithTheReadKeyAndNameTheSecretOnlyFirst()
        {
            MemoryStream wire = new MemoryStream();
            AESCryptoStream aes = new AESCryptoStream(wire, new NetworkConnectionParameters(AesPeer.Keys));
            aes.Write(Encoding.UTF8.GetBytes("hello"), 0, 5);
            aes.Flush();
            aes.Write(Encoding.UTF8.GetBytes("world"), 0, 5);
            aes.Flush();

            wire.Position = 0;
            AesPeer peer = new AesPeer(wire);
            (byte[] header, byte[] data) = peer.ReadFrame();
            // 0x18 is 0x10 with the 0x08 secret-id flag set, and 0x21 is 33 = 12 + 5 + 16.
            Assert.Equal(new byte[] { 0x18, 0x00, 0x00, 0x21 }, header.Take(4));
            // The id is sent as 16 big-endian bytes.
            Assert.Equal(AesPeer.SecretId.ToByteArray(true), header.Skip(4));
            Assert.Equal("hello", Encoding.UTF8.GetString(data));
            (header, data) = peer.ReadFrame();
            // The second frame has no flag and no id.
            Assert.Equal(new byte[] { 0x10, 0x00, 0x00, 0x21 }, header);
            Assert.Equal("world", Encoding.UTF8.GetString(data));
        }

        [Fact]
        public void PeerAesFramesAreReadWithTheWriteKey()
        {
            MemoryStream wire = new MemoryStream();
            AesPeer peer = new AesPeer(wire);
            peer.WriteFrame(Encoding.UTF8.GetBytes("first"));
            peer.WriteFrame(Encoding.UTF8.GetBytes("second"));

            wire.Position = 0;
            AESCryptoStream aes = new AESCryptoStream(wire, new NetworkConnectionParameters(AesPeer.Keys));
            // Reading 11 bytes spans both frames: 5 bytes from "first" and 6 from "second".
            Assert.Equal("firstsecond", Encoding.UTF8.GetString(new BinaryReader(aes).ReadBytes(11)));
        }

        [Fact]
        public void AesFramesCarryAtMost8448DataBytes()
        {
            MemoryStream wire = new MemoryStream();
            AESCryptoStream aes = new AESCryptoStream(wire, new NetworkConnectionParameters(AesPeer.Keys));
            aes.Write(Bytes(10000), 0, 10000);
            aes.Flush();

            wire.Position = 0;
            AesPeer peer = new AesPeer(wire);
            byte[] first = peer.ReadFrame().data;
            byte[] second = peer.ReadFrame().data;
            // The first frame takes 8,448 bytes and the second the remaining 1,552, in order.
            Assert.Equal(8448, first.Length);
            Assert.Equal(Bytes(10000), first.Concat(second));
        }

        [Fact]
        public void ConnectionParametersConvertTheirStrings()
        {
            NetworkConnectionParameters parameters = new NetworkConnectionParameters(new Dictionary<string, string>
            {
                { "maxSegmentSize", "4096" },
                { "secretId", AesPeer.SecretId.ToString() },
            });

            // Stored strings are converted to the requested type, and a value that is present wins
            // over the default given.
            Assert.Equal(4096, parameters.Get<int>("maxSegmentSize"));
            Assert.Equal(4096, parameters.Get("maxSegmentSize", 8192));
            Assert.Equal(AesPeer.SecretId, parameters.Get<Guid>("secretId"));
        }

        [Fact]
        public void MissingOrNullConnectionParameterGivesTheDefault()
        {
            // A null value is treated as missing.
            NetworkConnectionParameters parameters = new NetworkConnectionParameters(new Dictionary<string, string> { { "authorization", null } });

            Assert.False(parameters.Contains("authorization"));
            Assert.Equal("host", parameters.Get("serverName", "host"));
            Assert.Equal(32, parameters.Get("maxSendQueueSize", 32));
            // Get without a default throws KeyNotFoundException for a missing key.
            Assert.Throws<KeyNotFoundException>(() => parameters.Get<string>("secretId"));
        }

        [Fact]
        public void DisconnectFromTheConnectionThreadReturns()
        {
            // The listener is never asked to accept, but the OS still completes queued TCP
            // connections, so Connect succeeds.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                ClientTcpClient client = new ClientTcpClient(new Uri("ws+aes://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port));
                ManualResetEventSlim disconnected = new ManualResetEventSlim();
                // Calls Disconnect from inside the Connection handler.
                client.Connection += (sender, connection) => connection.Disconnect();
                client.Disconnected += (sender, connection) => disconnected.Set();
                client.Connect();

                // If Disconnected never fires within 5 seconds, Wait returns false and the test
                // fails.
                Assert.True(disconnected.Wait(5000));
            }
            finally
            {
                // Stopped in finally so the port is released even when the assertion fails.
                listener.Stop();
            }
        }
    }
}
