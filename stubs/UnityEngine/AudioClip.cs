// Plain stand-in for the Unity engine's audio clip (not the engine): sample data in memory, only
// the members the audio libraries use.
using System;

namespace UnityEngine
{
    /// <summary>
    /// <see cref="samples"/> samples per channel, the channels interleaved, at
    /// <see cref="frequency"/> Hz. Offsets count samples per channel; reads and writes wrap around
    /// the end of the clip.
    /// </summary>
    public class AudioClip
    {
        private readonly float[] data;

        private AudioClip(int lengthSamples, int channels, int frequency)
        {
            data = new float[lengthSamples * channels];
            this.samples = lengthSamples;
            this.channels = channels;
            this.frequency = frequency;
        }

        public int samples { get; }

        public int channels { get; }

        public int frequency { get; }

        /// <summary>
        /// The name and stream are not kept: the clip's data is always in memory.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip(lengthSamples, channels, frequency);
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            lock (this.data)
            {
                for (int i = 0; i < data.Length; i++)
                {
                    data[i] = this.data[(offsetSamples * channels + i) % this.data.Length];
                }
            }
            return true;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            lock (this.data)
            {
                for (int i = 0; i < data.Length; i++)
                {
                    this.data[(offsetSamples * channels + i) % this.data.Length] = data[i];
                }
            }
            return true;
        }
    }
}
