/*
 * Writes each sample as 4 raw bytes in BitConverter's machine byte order, the format
 * DummyAudioDecoder reads back.
 */
using System;
using System.Text;

namespace PrileNia.VRHub.Audio.Encoder
{
    public class DummyAudioEncoder : IAudioEncoder
    {
        public DummyAudioEncoder()
        {

        }

        public int Encode(AudioBuffer audioBuffer, byte[] audioData, int audioDataLength)
        {
            int index = 0;
            int dataLength = Math.Min(audioDataLength, audioData.Length);
            foreach (float sample in audioBuffer.SampleBuffer)
            {
                // Stops before a float that would not fit: with 3 samples and 10 bytes of room, 2
                // are written and 8 is returned.
                if (index + sizeof(float) > dataLength)
                {
                    break;
                }
                Array.Copy(BitConverter.GetBytes(sample), 0, audioData, index, sizeof(float));
                index += sizeof(float);
            }
            return index;
        }
    }
}
