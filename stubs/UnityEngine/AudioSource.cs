// Plain stand-in for the Unity engine's audio source (not the engine or a device): plays its
// clip in real time into a WAV file named by a host setting.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// While playing, the position advances with real time (wrapping when <see cref="loop"/> is
    /// set, else stopping at the clip's end), and each sample played is appended to
    /// <see cref="OutputFile"/> (silence while muted). Stop keeps the position.
    /// </summary>
    public class AudioSource
    {
        private AudioClip currentClip;
        private bool playing;
        private int position;
        private double anchorTime;
        private long playedSinceAnchor;
        private bool outputStarted;

        /// <summary>
        /// Host side: the WAV file (PCM 16-bit, the clip's rate and channels) that receives what
        /// this source plays; started anew by its first sample, then appended to. Null plays
        /// nowhere.
        /// </summary>
        public string OutputFile { get; set; }

        public bool enabled { get; set; } = true;

        public bool mute { get; set; }

        public bool loop { get; set; }

        public AudioClip clip
        {
            get { return currentClip; }
            set
            {
                Advance();
                currentClip = value;
                position = 0;
                Anchor();
            }
        }

        public int timeSamples
        {
            get
            {
                Advance();
                return position;
            }
            set
            {
                Advance();
                position = currentClip == null ? 0 : value % currentClip.samples;
                Anchor();
            }
        }

        public bool isPlaying
        {
            get
            {
                Advance();
                return playing;
            }
        }

        public void Play()
        {
            Advance();
            playing = currentClip != null;
            Anchor();
        }

        public void Stop()
        {
            Advance();
            playing = false;
        }

        private void Anchor()
        {
            anchorTime = Player.Now;
            playedSinceAnchor = 0;
        }

        /// <summary>
        /// Plays the samples due by now.
        /// </summary>
        private void Advance()
        {
            if (!playing)
            {
                return;
            }
            long due = (long)((Player.Now - anchorTime) * currentClip.frequency);
            int channels = currentClip.channels;
            List<float> played = new List<float>();
            float[] frame = new float[channels];
            for (; playedSinceAnchor < due; playedSinceAnchor++)
            {
                if (position == currentClip.samples)
                {
                    if (!loop)
                    {
                        playing = false;
                        break;
                    }
                    position = 0;
                }
                currentClip.GetData(frame, position);
                foreach (float value in frame)
                {
                    played.Add(mute ? 0f : value);
                }
                position++;
            }
            if (position == currentClip.samples && loop)
            {
                position = 0;
            }
            if (OutputFile != null && played.Count > 0)
            {
                WavFile.Append(OutputFile, played.ToArray(), channels, currentClip.frequency, !outputStarted);
                outputStarted = true;
            }
        }
    }
}
