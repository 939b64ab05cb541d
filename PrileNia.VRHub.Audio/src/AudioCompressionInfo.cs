/*
 * Value object naming a codec and its bitrate in bits per second, which the Opus encoder sets on
 * its codec. Equality and hashing cover both fields, so when AudioInfo compares two stream
 * descriptions, a bitrate change alone makes them differ.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PrileNia.VRHub.Client.Utilities;

namespace PrileNia.VRHub.Audio
{
    public class AudioCompressionInfo
    {
        public const String OPUS_CODEC = "Opus";

        private String codecName;
        private int bitrate;

        public AudioCompressionInfo(String codecName, int bitrate)
        {
            this.codecName = codecName;
            this.bitrate = bitrate;
        }

        public String CodecName
        {
            get { return codecName; }
        }

        public int Bitrate
        {
            get { return bitrate; }
        }

        /// <summary>
        /// Anything that is not an AudioCompressionInfo, null included, is unequal; codec names
        /// compare by ordinal string value.
        /// </summary>
        public override bool Equals(Object obj)
        {
            AudioCompressionInfo other = obj as AudioCompressionInfo;
            return other != null &&
                   codecName == other.codecName &&
                   bitrate == other.bitrate;
        }

        public override int GetHashCode()
        {
            // Folds each field into the seed with a fixed multiplier so that equal objects hash
            // alike; a null codecName contributes 0 through the default comparer.
            int hashCode = 336987952;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(codecName);
            hashCode = hashCode * -1521134295 + bitrate.GetHashCode();
            return hashCode;
        }

        public override String ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();

            // Yields the full type name followed by the bracketed fields, each written by
            // StringUtil.Append.
            stringBuilder.Append(GetType().FullName);
            stringBuilder.Append("[");
            StringUtil.Append(stringBuilder, "codecName", codecName).Append(",");
            StringUtil.Append(stringBuilder, "bitrate", bitrate);
            stringBuilder.Append("]");

            return stringBuilder.ToString();
        }
    }
}
