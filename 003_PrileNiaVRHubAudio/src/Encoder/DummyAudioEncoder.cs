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
            foreach (float sample in audioBuffer.SampleBuffer)
            {
                Array.Copy(BitConverter.GetBytes(sample), 0, audioData, index, sizeof(float));
                index += sizeof(float);
            }
            return index;
        }
    }
}
