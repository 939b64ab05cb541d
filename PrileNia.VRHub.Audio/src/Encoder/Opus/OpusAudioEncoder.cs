/*
 * Encodes the whole sample buffer as a run of 20 ms Opus packets, each preceded by one length
 * byte, the layout OpusAudioDecoder parses. The constructor sizes frames from the rate, picks the
 * codec mode from the audio type and sets the bitrate. Encode returns the total bytes written,
 * length bytes included.
 */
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

            // Samples per channel, as the codec counts a frame.
            frameSize = audioInfo.Frequency * FRAME_SIZE_IN_MS / 1000;
            
            if (audioInfo.SampleSize % frameSize != 0)
            {
                throw new ArgumentException("Invalid sample size");
            }

            // VOICE streams use the VoIP mode and all others the general audio mode;
            // CompressionInfo must be set, since its bitrate is read next.
            encoder = OpusCodecFactory.CreateEncoder(audioInfo.Frequency, audioInfo.Channels, audioInfo.AudioType == AudioType.VOICE ? OpusApplication.OPUS_APPLICATION_VOIP : OpusApplication.OPUS_APPLICATION_AUDIO);
            encoder.Bitrate = audioInfo.CompressionInfo.Bitrate;
        }

        public int Encode(AudioBuffer audioBuffer, byte[] audioData, int audioDataLength)
        {
            int sampleIndex = 0;
            int audioDataIndex = 0;

            while (sampleIndex < audioBuffer.SampleBufferLength)
            {
                // A packet's length has to fit its one length byte.
                int length = encoder.Encode(audioBuffer.SampleBuffer.AsSpan(sampleIndex), frameSize, audioData.AsSpan(audioDataIndex + 1), Math.Min(byte.MaxValue, audioDataLength - audioDataIndex - 1));
                audioData[audioDataIndex] = Convert.ToByte(length);
                // Skips the length byte and the packet just written.
                audioDataIndex += length + 1;
                // Advances by one frame of interleaved floats, 960 at 48000 Hz mono, so a
                // 960-sample buffer yields one packet and a result of its length plus 1.
                sampleIndex += frameSize * audioInfo.Channels;
            }

            return audioDataIndex;
        }
    }
}
