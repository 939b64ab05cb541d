using Concentus;
using Concentus.Enums;
using System;

namespace PrileNia.VRHub.Audio.Encoder.Opus
{
    public class OpusAudioEncoder : IAudioEncoder
    {
        private const int FRAME_SIZE_IN_MS = 20;

        private AudioInfo audioInfo;
        private int frameSize;
        private IOpusEncoder encoder;

        public OpusAudioEncoder(AudioInfo audioInfo)
        {
            this.audioInfo = audioInfo;

            frameSize = audioInfo.Frequency * FRAME_SIZE_IN_MS * audioInfo.Channels / 1000;
            
            if (audioInfo.SampleSize % frameSize != 0)
            {
                throw new ArgumentException("Invalid sample size");
            }

            encoder = OpusCodecFactory.CreateEncoder(audioInfo.Frequency, audioInfo.Channels, (int) audioInfo.AudioType == (int) AudioType.VOICE ? OpusApplication.OPUS_APPLICATION_VOIP : OpusApplication.OPUS_APPLICATION_AUDIO);
            encoder.Bitrate = audioInfo.CompressionInfo.Bitrate;
        }

        public int Encode(AudioBuffer audioBuffer, byte[] audioData, int audioDataLength)
        {
            int sampleIndex = 0;
            int audioDataIndex = 0;

            while (sampleIndex < audioBuffer.SampleBufferLength)
            {
                int length = encoder.Encode(audioBuffer.SampleBuffer.AsSpan(sampleIndex), frameSize, audioData.AsSpan(audioDataIndex + 1), audioDataLength - audioDataIndex - 1);
                audioData[audioDataIndex] = Convert.ToByte(length);
                audioDataIndex += length + 1;
                sampleIndex += frameSize;
            }

            return audioDataIndex;
        }
    }
}
