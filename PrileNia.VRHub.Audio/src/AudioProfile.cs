/*
 * Fixed registry of named stream presets, each an AudioInfo built once in the static constructor
 * and looked up by its exact name. All three are mono Opus voice at 12000 bit/s and differ only in
 * rate and buffer size.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrileNia.VRHub.Audio
{
    public class AudioProfile
    {
        private static Dictionary<String, AudioProfile> profiles;

        private String name;
        private AudioInfo audioInfo;

        static AudioProfile()
        {
            profiles = new Dictionary<String, AudioProfile>();

            // Each sample size is one 20 ms frame at its rate (48000 × 20 / 1000 = 960), which the
            // Opus encoder and decoder constructors require to divide evenly.
            CreateProfile("Voice 48000 Hz Mono Opus codec 12000 bit/s", AudioType.VOICE, AudioCompressionInfo.OPUS_CODEC, 12000, AudioFrequency.HZ_48000, AudioChannel.MONO, 960);
            CreateProfile("Voice 24000 Hz Mono Opus codec 12000 bit/s", AudioType.VOICE, AudioCompressionInfo.OPUS_CODEC, 12000, AudioFrequency.HZ_24000, AudioChannel.MONO, 480);
            CreateProfile("Voice 12000 Hz Mono Opus codec 12000 bit/s", AudioType.VOICE, AudioCompressionInfo.OPUS_CODEC, 12000, AudioFrequency.HZ_12000, AudioChannel.MONO, 240);
        }

        private AudioProfile(String name, AudioInfo audioInfo)
        {
            this.name = name;
            this.audioInfo = audioInfo;
        }

        private static void CreateProfile(String name, AudioType audioType, String codecName, int bitrate, int frequency, int channels, int sampleSize)
        {
            AudioProfile profile = new AudioProfile(name, new AudioInfo(audioType, new AudioCompressionInfo(codecName, bitrate), frequency, channels, sampleSize));
            // Dictionary.Add throws on a repeated name, so profile names must be unique.
            profiles.Add(name, profile);
        }

        public String Name
        {
            get { return name; }
        }

        public AudioInfo AudioInfo
        {
            get { return audioInfo; }
        }

        public static AudioProfile GetProfile(String name)
        {
            // An unknown name throws KeyNotFoundException rather than returning null.
            return profiles[name];
        }

        public static AudioProfile[] GetProfiles()
        {
            // Returns a new array on each call; changing it leaves the registry untouched.
            return profiles.Values.ToArray();
        }
    }
}
