// Part of the plain stand-in for the Unity engine (not the engine): host-side WAV files for the
// stand-in microphone and audio source.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Host side: reads and writes RIFF WAV files, samples as floats in -1..1, channels
    /// interleaved.
    /// </summary>
    public static class WavFile
    {
        /// <summary>
        /// Reads PCM 16-bit or IEEE float 32-bit data.
        /// </summary>
        public static float[] Read(string path, out int channels, out int frequency)
        {
            using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
            {
                if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "RIFF")
                {
                    throw new InvalidDataException("Not a WAV file: " + path);
                }
                reader.ReadInt32();
                reader.ReadBytes(4);
                channels = 0;
                frequency = 0;
                int format = 0;
                int bits = 0;
                while (true)
                {
                    string chunk = Encoding.ASCII.GetString(reader.ReadBytes(4));
                    int size = reader.ReadInt32();
                    if (chunk == "fmt ")
                    {
                        format = reader.ReadInt16();
                        channels = reader.ReadInt16();
                        frequency = reader.ReadInt32();
                        reader.ReadBytes(6);
                        bits = reader.ReadInt16();
                        reader.ReadBytes(size - 16);
                    }
                    else if (chunk == "data")
                    {
                        byte[] bytes = reader.ReadBytes(size);
                        if (format == 1 && bits == 16)
                        {
                            float[] samples = new float[bytes.Length / 2];
                            for (int i = 0; i < samples.Length; i++)
                            {
                                samples[i] = BitConverter.ToInt16(bytes, i * 2) / 32768f;
                            }
                            return samples;
                        }
                        if (format == 3 && bits == 32)
                        {
                            float[] samples = new float[bytes.Length / 4];
                            Buffer.BlockCopy(bytes, 0, samples, 0, samples.Length * 4);
                            return samples;
                        }
                        throw new InvalidDataException("Not PCM 16-bit or float 32-bit: " + path);
                    }
                    else
                    {
                        reader.ReadBytes(size + size % 2);
                    }
                }
            }
        }

        /// <summary>
        /// Writes a PCM 16-bit file.
        /// </summary>
        public static void Write(string path, float[] samples, int channels, int frequency)
        {
            Append(path, samples, channels, frequency, true);
        }

        /// <summary>
        /// Appends PCM 16-bit samples to a file this class wrote, with the same channels and
        /// rate, or starts a new file when create is true.
        /// </summary>
        public static void Append(string path, float[] samples, int channels, int frequency, bool create)
        {
            using (FileStream stream = new FileStream(path, create ? FileMode.Create : FileMode.OpenOrCreate))
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                if (stream.Length == 0)
                {
                    writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                    writer.Write(36);
                    writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                    writer.Write(16);
                    writer.Write((short)1);
                    writer.Write((short)channels);
                    writer.Write(frequency);
                    writer.Write(frequency * channels * 2);
                    writer.Write((short)(channels * 2));
                    writer.Write((short)16);
                    writer.Write(Encoding.ASCII.GetBytes("data"));
                    writer.Write(0);
                }
                stream.Seek(0, SeekOrigin.End);
                foreach (float sample in samples)
                {
                    writer.Write((short)Math.Round(Math.Clamp(sample, -1f, 1f) * 32767));
                }
                int dataSize = (int)stream.Length - 44;
                stream.Seek(4, SeekOrigin.Begin);
                writer.Write(36 + dataSize);
                stream.Seek(40, SeekOrigin.Begin);
                writer.Write(dataSize);
            }
        }
    }
}
