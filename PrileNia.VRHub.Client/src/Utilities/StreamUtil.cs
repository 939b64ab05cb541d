using System.IO;
using System.Text;

namespace PrileNia.VRHub.Client.Utilities
{
    /// <summary>
    /// Stream helpers for the line-based HTTP exchanges (CONNECT, WebSocket upgrade) and for reading
    /// and writing whole byte blocks.
    /// </summary>
    public static class StreamUtil
    {
        /// <summary>
        /// Writes the line as UTF-8 followed by CR LF.
        /// </summary>
        public static void WriteLine(System.IO.Stream stream, string line)
        {
            Write(stream, StringUtil.GetBytes(line));
            NewLine(stream);
        }

        /// <summary>
        /// Writes CR LF.
        /// </summary>
        public static void NewLine(System.IO.Stream stream)
        {
            Write(stream, new byte[] { (byte)'\r', (byte)'\n' });
        }

        /// <summary>
        /// Reads up to LF and returns the line without CR LF; null when the stream ends before any
        /// byte of the line.
        /// </summary>
        public static string ReadLine(System.IO.Stream stream)
        {
            MemoryStream line = new MemoryStream();
            int value;
            while ((value = stream.ReadByte()) != -1 && value != '\n')
            {
                line.WriteByte((byte)value);
            }
            if (value == -1 && line.Length == 0)
            {
                return null;
            }
            byte[] bytes = line.ToArray();
            int length = (bytes.Length > 0 && bytes[bytes.Length - 1] == '\r') ? bytes.Length - 1 : bytes.Length;
            return Encoding.UTF8.GetString(bytes, 0, length);
        }

        public static void Write(System.IO.Stream stream, byte[] data)
        {
            stream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Reads exactly length bytes and returns length, or -1 when the stream ends first.
        /// </summary>
        public static int Read(System.IO.Stream stream, byte[] data, int offset, int length)
        {
            for (int read = 0; read < length;)
            {
                int count = stream.Read(data, offset + read, length - read);
                if (count <= 0)
                {
                    return -1;
                }
                read += count;
            }
            return length;
        }
    }
}
