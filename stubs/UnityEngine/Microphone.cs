// Plain stand-in for the Unity engine's microphone (not the engine or a device): one device that
// records a WAV file, named by a host setting, in real time.
using System;

namespace UnityEngine
{
    /// <summary>
    /// One device, <see cref="Device"/>, whatever name is asked for. <see cref="Start"/> records
    /// <see cref="InputFile"/> from its beginning into a mono clip at the clip's rate (the file's
    /// channels mixed, its rate converted by linear interpolation), then silence once the file has
    /// ended; the record position advances with real time.
    /// </summary>
    public static class Microphone
    {
        /// <summary>
        /// The device's name, the only one in <see cref="devices"/>.
        /// </summary>
        public const string Device = "Stand-in microphone";

        private static readonly object gate = new object();
        private static AudioClip clip;
        private static bool looping;
        private static float[] sound;
        private static double startTime;
        private static long recorded;

        /// <summary>
        /// Host side: the WAV file the device records from (PCM 16-bit or 32-bit float); null
        /// records silence. Read at each <see cref="Start"/>.
        /// </summary>
        public static string InputFile { get; set; }

        public static string[] devices
        {
            get { return new[] { Device }; }
        }

        /// <summary>
        /// The device records at 8000 to 44100 Hz.
        /// </summary>
        public static void GetDeviceCaps(string deviceName, out int minFreq, out int maxFreq)
        {
            minFreq = 8000;
            maxFreq = 44100;
        }

        /// <summary>
        /// A new clip of lengthSec seconds at frequency Hz; a looping clip is recorded over and
        /// over, another one until it is full.
        /// </summary>
        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            float[] input = new float[0];
            if (InputFile != null)
            {
                input = WavFile.Read(InputFile, out int channels, out int fileFrequency);
                input = Convert(input, channels, fileFrequency, frequency);
            }
            lock (gate)
            {
                clip = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
                looping = loop;
                sound = input;
                startTime = Player.Now;
                recorded = 0;
                return clip;
            }
        }

        /// <summary>
        /// The record position in the clip, in samples; 0 when not recording.
        /// </summary>
        public static int GetPosition(string deviceName)
        {
            lock (gate)
            {
                if (clip == null)
                {
                    return 0;
                }
                Record();
                return (int)(looping ? recorded % clip.samples : recorded);
            }
        }

        public static void End(string deviceName)
        {
            lock (gate)
            {
                clip = null;
            }
        }

        /// <summary>
        /// Writes the sound due by now into the clip.
        /// </summary>
        private static void Record()
        {
            long due = (long)((Player.Now - startTime) * clip.frequency);
            if (!looping)
            {
                due = Math.Min(due, clip.samples);
            }
            float[] value = new float[1];
            for (; recorded < due; recorded++)
            {
                value[0] = recorded < sound.Length ? sound[recorded] : 0f;
                clip.SetData(value, (int)(recorded % clip.samples));
            }
        }

        /// <summary>
        /// Mixes the channels and converts the rate by linear interpolation.
        /// </summary>
        private static float[] Convert(float[] input, int channels, int fromFrequency, int toFrequency)
        {
            int frames = input.Length / channels;
            float[] mono = new float[frames];
            for (int i = 0; i < frames; i++)
            {
                for (int c = 0; c < channels; c++)
                {
                    mono[i] += input[i * channels + c] / channels;
                }
            }
            float[] output = new float[(int)((long)frames * toFrequency / fromFrequency)];
            for (int i = 0; i < output.Length; i++)
            {
                double position = (double)i * fromFrequency / toFrequency;
                int index = (int)position;
                float next = index + 1 < frames ? mono[index + 1] : mono[index];
                output[i] = (float)(mono[index] + (next - mono[index]) * (position - index));
            }
            return output;
        }
    }
}
