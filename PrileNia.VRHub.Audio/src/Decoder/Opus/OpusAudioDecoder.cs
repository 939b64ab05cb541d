/*
 * Decodes a byte stream of length-prefixed Opus packets, as OpusAudioEncoder writes them, into
 * interleaved float samples. The constructor fixes a 20 ms frame size from the stream's rate and
 * builds a Concentus decoder for its rate and channels. Decode then walks the packets until the
 * data or the sample buffer runs out.
 */
using Concentus;
using System;

namespace PrileNia.VRHub.Audio.Decoder.Opus
{
    public class OpusAudioDecoder : IAudioDecoder
    {
        private const int FRAME_SIZE_IN_MS = 20;

        private AudioInfo audioInfo;
        private int frameSize;
        private IOpusDecoder decoder;

        public OpusAudioDecoder(AudioInfo audioInfo)
        {
            this.audioInfo = audioInfo;

            // Samples per channel, as the codec counts a frame.
            frameSize = audioInfo.Frequency * FRAME_SIZE_IN_MS / 1000;
            
            // Rejects buffer sizes that are not whole frames; 480 at 48000 Hz, where a frame is
            // 960, throws.
            if (audioInfo.SampleSize % frameSize != 0)
            {
                throw new ArgumentException("Invalid sample size");
            }

            decoder = OpusCodecFactory.CreateDecoder(audioInfo.Frequency, audioInfo.Channels);
        }

        public int Decode(AudioBuffer audioBuffer, byte[] audioData, int audioDataLength)
        {
            int sampleIndex = 0;
            int audioDataIndex = 0;
            int dataLength = Math.Min(audioDataLength, audioData.Length);

            while (sampleIndex < audioBuffer.SampleBufferLength && audioDataIndex < dataLength)
            {
                // Each packet starts with one byte giving its length, so a packet holds at most
                // 255 bytes.
                int length = audioData[audioDataIndex++];
                // A length running past the available data ends decoding and drops that partial
                // packet.
                if (length > dataLength - audioDataIndex)
                {
                    break;
                }
                // The codec returns samples per channel, and multiplying by Channels gives the
                // floats written: one 48000 Hz frame moves sampleIndex by 960 in mono and 1920 in
                // stereo.
                sampleIndex += decoder.Decode(audioData.AsSpan(audioDataIndex, length), audioBuffer.SampleBuffer.AsSpan(sampleIndex), frameSize, false) * audioInfo.Channels;
                audioDataIndex += length;
            }

            // Returns the number of floats filled, not the bytes consumed.
            return sampleIndex;
        }
    }
}
