/*
 * Immutable description of an audio stream: type, optional compression, sample rate in hertz,
 * channel count and samples per channel in one buffer. The Opus encoder and decoder read it to
 * size frames and configure the codec. AudioInputEventWriter sends its fields as event attributes,
 * and AudioOutputEventReader rebuilds it from them and uses Equals to decide whether the stream
 * changed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PrileNia.VRHub.Client.Utilities;

namespace PrileNia.VRHub.Audio
{
    public class AudioInfo
    {
        private AudioType audioType;
        private AudioCompressionInfo compressionInfo;
        private int frequency;
        private int channels;
        /// <summary>
        /// Samples per channel in one buffer; an AudioBuffer for it holds SampleSize times Channels
        /// floats, and the Opus codecs need a whole number of 20 ms frames, e.g. 960 at 48000 Hz.
        /// </summary>
        private int sampleSize;

        public AudioInfo(AudioType audioType, AudioCompressionInfo compressionInfo, int frequency, int channels, int sampleSize)
        {
            this.audioType = audioType;
            this.compressionInfo = compressionInfo;
            this.frequency = frequency;
            this.channels = channels;
            this.sampleSize = sampleSize;
        }

        public AudioType AudioType
        {
            get { return audioType; }
        }

        public AudioCompressionInfo CompressionInfo
        {
            get { return compressionInfo; }
        }

        public int Frequency
        {
            get { return frequency; }
        }

        public int Channels
        {
            get { return channels; }
        }

        public int SampleSize
        {
            get { return sampleSize; }
        }

        public override bool Equals(object obj)
        {
            AudioInfo other = obj as AudioInfo;
            // Compares every field; compression infos compare by value through their own Equals,
            // and two null ones count as equal.
            return other != null &&
                   audioType == other.audioType &&
                   EqualityComparer<AudioCompressionInfo>.Default.Equals(compressionInfo, other.compressionInfo) &&
                   frequency == other.frequency &&
                   channels == other.channels &&
                   sampleSize == other.sampleSize;
        }

        public override int GetHashCode()
        {
            // Combines the same five fields Equals compares, with a null compressionInfo
            // contributing 0.
            var hashCode = -680821884;
            hashCode = hashCode * -1521134295 + audioType.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<AudioCompressionInfo>.Default.GetHashCode(compressionInfo);
            hashCode = hashCode * -1521134295 + frequency.GetHashCode();
            hashCode = hashCode * -1521134295 + channels.GetHashCode();
            hashCode = hashCode * -1521134295 + sampleSize.GetHashCode();
            return hashCode;
        }

        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();

            stringBuilder.Append(GetType().FullName);
            stringBuilder.Append("[");
            StringUtil.Append(stringBuilder, "audioType", audioType.ToString()).Append(",");
            // compressionInfo is optional, so the text leaves it out instead of failing on null.
            if (compressionInfo != null)
            {
                StringUtil.Append(stringBuilder, "compressionInfo", compressionInfo.ToString()).Append(",");
            }
            StringUtil.Append(stringBuilder, "frequency", frequency).Append(",");
            StringUtil.Append(stringBuilder, "channels", channels).Append(",");
            StringUtil.Append(stringBuilder, "sampleSize", sampleSize);
            stringBuilder.Append("]");

            return stringBuilder.ToString();
        }
    }
}
