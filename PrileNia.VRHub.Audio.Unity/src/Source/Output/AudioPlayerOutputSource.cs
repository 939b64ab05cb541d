/*
 * Plays decoded buffers through a Unity AudioSource by writing them into a looping AudioClip used
 * as a ring buffer. Write copies each buffer at the write position and then calls Process. Process
 * compares the write position with the play position, both counted in frames without wrapping. It
 * starts playback once enough data is ahead, stops and rewinds on underrun, and jumps forward when
 * playback lags too far behind. Init sizes the clip and derives the thresholds from the
 * millisecond settings.
 */
using System;
using UnityEngine;

namespace PrileNia.VRHub.Audio.Unity.Source.Output
{
    public class AudioPlayerOutputSource : IAudioOutputSource, IDisposable
    {
        private AudioInfo audioInfo;

        private AudioSource audioSource;

        private int maxPlayLagMs;

        private int playDelayMs;

        /// <summary>
        /// Extra lag tolerated beyond the play delay before playback jumps forward.
        /// </summary>
        private int maxPlayLagSamples;

        /// <summary>
        /// Frames that must be buffered ahead before playback starts, and the lag assumed after a
        /// reset.
        /// </summary>
        private int playDelaySamples;

        /// <summary>
        /// Clip length in frames: the lag and delay, plus one buffer, plus one second of audio.
        /// </summary>
        private int bufferSamples;

        private int frameSize;

        /// <summary>
        /// Total frames written since Init, and the clip offset is this value modulo bufferSamples.
        /// </summary>
        private int streamSamplePos;

        private int streamSamplePosAvg;

        private int sourceTimeSamplesPrev;

        private int playLoopCount;

        private bool disposed;

        /// <summary>
        /// Smoothed distance in frames between the write and play positions.
        /// </summary>
        public int CurrentBufferLag { get; private set; }

        private int playSamplePos
        {
            get
            {
                return (audioSource.clip != null) ? (playLoopCount * bufferSamples + audioSource.timeSamples) : 0;
            }
            // Splits the position into a clip offset and a loop count, shifting the remainder into
            // range for negative values. It also updates sourceTimeSamplesPrev, so Process does
            // not count the jump as a wrap.
            set
            {
                if (audioSource.clip != null)
                {
                    int clipSamplePos = value % bufferSamples;
                    if (clipSamplePos < 0)
                    {
                        clipSamplePos += bufferSamples;
                    }
                    audioSource.timeSamples = clipSamplePos;
                    playLoopCount = value / bufferSamples;
                    sourceTimeSamplesPrev = audioSource.timeSamples;
                }
            }
        }

        public AudioPlayerOutputSource(
            AudioSource audioSource,
            bool mute,
            int maxPlayLagMs,
            int playDelayMs,
            AudioInfo audioInfo)
        {
            this.audioInfo = audioInfo;
            this.audioSource = audioSource;
            this.maxPlayLagMs = maxPlayLagMs;
            this.playDelayMs = playDelayMs;
            Init(mute);
        }

        public bool Mute
        {
            get { return audioSource.mute; }
            set { audioSource.mute = value; }
        }

        public bool IsPlaying
        {
            get;
            set;
        }

        /// <summary>
        /// A disabled AudioSource ignores writes, including the state update. A null buffer only
        /// runs Process, which keeps the playback state current while no data arrives.
        /// </summary>
        public void Write(AudioBuffer audioBuffer)
        {
            if (audioSource.enabled)
            {
                if (audioBuffer != null)
                {
                    audioSource.clip.SetData(audioBuffer.SampleBuffer, streamSamplePos % bufferSamples);
                    // The clip counts samples per channel, as SampleSize does.
                    streamSamplePos += audioInfo.SampleSize;
                }
                Process();
            }
        }

        private void Process()
        {
            if (audioSource.isPlaying)
            {
                // Only one wrap is detected per call, so Process must run more often than once per
                // clip length for the loop count to stay correct.
                if (audioSource.timeSamples < sourceTimeSamplesPrev)
                {
                    playLoopCount++;
                }
                sourceTimeSamplesPrev = audioSource.timeSamples;
            }
            int localPlaySamplePos = playSamplePos;
            // Moving average that weights the new gap by 1/40. For example, a lag of 5760 and a
            // gap of 6720 give (5760*39 + 6720) / 40 = 5784.
            CurrentBufferLag = (CurrentBufferLag * 39 + (streamSamplePos - localPlaySamplePos)) / 40;
            streamSamplePosAvg = localPlaySamplePos + CurrentBufferLag;
            if (streamSamplePosAvg > streamSamplePos)
            {
                streamSamplePosAvg = streamSamplePos;
            }
            // Playback starts once more than playDelaySamples frames are unplayed. With the
            // low-latency preset at 48000 Hz and 960-frame buffers, that happens on the seventh
            // buffer after a reset, when 6720 frames are ahead of the 5760 limit.
            if (localPlaySamplePos < (streamSamplePos - playDelaySamples) && !audioSource.isPlaying)
            {
                audioSource.Play();
                IsPlaying = true;
            }
            // Underrun, meaning less than one buffer remains unplayed. The play position is moved
            // to the write position, so playback restarts only after another playDelaySamples
            // frames arrive.
            if (localPlaySamplePos > streamSamplePos - audioInfo.SampleSize && audioSource.isPlaying)
            {
                audioSource.Stop();
                IsPlaying = false;
                localPlaySamplePos = streamSamplePos;
                playSamplePos = localPlaySamplePos;
                CurrentBufferLag = playDelaySamples;
            }
            if (audioSource.isPlaying)
            {
                // When playback is more than playDelaySamples plus maxPlayLagSamples behind, it
                // skips ahead to exactly playDelaySamples behind and drops the frames in between.
                // With the preset numbers, this happens at a lag above 7680 frames.
                int streamPlaySamplePos = streamSamplePos - playDelaySamples - maxPlayLagSamples;
                if (localPlaySamplePos < streamPlaySamplePos)
                {
                    localPlaySamplePos = streamSamplePos - playDelaySamples;
                    playSamplePos = localPlaySamplePos;
                    CurrentBufferLag = playDelaySamples;
                }
            }
        }

        private void Init(bool mute)
        {
            // Example for the low-latency preset at 48000 Hz with 960-frame buffers: bufferSamples
            // = 120*48000/1000 + 960 + 48000 = 54720, maxPlayLagSamples = 1920 and
            // playDelaySamples = 5760.
            bufferSamples = ((maxPlayLagMs + playDelayMs) * audioInfo.Frequency / 1000) + audioInfo.SampleSize + audioInfo.Frequency;
            frameSize = audioInfo.SampleSize * audioInfo.Channels;
            maxPlayLagSamples = maxPlayLagMs * audioInfo.Frequency / 1000 + audioInfo.SampleSize;
            playDelaySamples = playDelayMs * audioInfo.Frequency / 1000 + audioInfo.SampleSize;
            CurrentBufferLag = playDelaySamples;
            streamSamplePosAvg = playDelaySamples;
            streamSamplePos = 0;
            playSamplePos = 0;
            // Looping lets playback cycle through the clip as a ring buffer.
            audioSource.loop = true;
            audioSource.mute = mute;
            audioSource.clip = AudioClip.Create("Audio Player", bufferSamples, audioInfo.Channels, audioInfo.Frequency, false);
            // Stays stopped until Process sees enough buffered data.
            audioSource.Stop();
        }

        /// <summary>
        /// Stops playback and drops the reference, leaving the clip on the AudioSource. After this,
        /// Write and Process must not be called.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (audioSource != null)
                {
                    audioSource.Stop();
                    audioSource = null;
                }
                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
