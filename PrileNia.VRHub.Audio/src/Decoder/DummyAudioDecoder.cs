/*
 * Unpacks raw 4-byte floats, in BitConverter's machine byte order, into the sample buffer, the
 * format DummyAudioEncoder writes.
 */
using System;

namespace PrileNia.VRHub.Audio.Decoder
{
    public class DummyAudioDecoder : IAudioDecoder
    {
        public DummyAudioDecoder()
        {

        }

        public int Decode(AudioBuffer audioBuffer, byte[] audioData, int audioDataLength)
        {
            int index = 0;
            int dataLength = Math.Min(audioDataLength, audioData.Length);
            // Stops at the first incomplete float or a full buffer and returns bytes read, not
            // samples: 10 bytes give 2 samples and a result of 8.
            for (; index + sizeof(float) <= dataLength && index / sizeof(float) < audioBuffer.SampleBufferLength; index += sizeof(float))
            {
                audioBuffer.SampleBuffer[index / sizeof(float)] = BitConverter.ToSingle(audioData, index);
            }
            return index;
        }
    }
}
