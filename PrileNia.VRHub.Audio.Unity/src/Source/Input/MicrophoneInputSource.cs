/*
 * Records from a Unity microphone device into a one-second looping AudioClip and hands out
 * fixed-size buffers as soon as each has been fully recorded. A small state machine (stopped,
 * started, muted) starts recording on construction unless muted, and stops or restarts recording
 * when Mute changes. Read compares the device's write position with its own read position. A loop
 * counter extends the write position past clip wraps, so both positions keep growing. Static
 * helpers list devices, query their supported rates and derive a capture format.
 */
using PrileNia.VRHub.Client.Utilities.Logging;
using System;
using UnityEngine;

namespace PrileNia.VRHub.Audio.Unity.Source.Input
{
    public class MicrophoneInputSource : IAudioInputSource, IDisposable
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger();

        private string device;

        private AudioInfo audioInfo;

        /// <summary>
        /// Current recording clip, which is null while muted, and Read treats that as having no
        /// data.
        /// </summary>
        private AudioClip microphone;

        /// <summary>
        /// Rate actually passed to Microphone.Start, which differs from audioInfo.Frequency when
        /// the device does not support the requested rate.
        /// </summary>
        private int frequency;

        private MicrophoneState state;

        private bool mute;

        /// <summary>
        /// Frames handed out since the current clip started, counted without wrapping.
        /// </summary>
        private int readAbsolutePosition;

        /// <summary>
        /// Last write position seen, used to detect that the clip wrapped.
        /// </summary>
        private int previousPosition;

        /// <summary>
        /// Number of clip wraps seen since recording started.
        /// </summary>
        private int loopCounter;

        private bool disposed;

        public MicrophoneInputSource(string device, bool mute, AudioInfo audioInfo)
        {
            this.audioInfo = audioInfo;
            this.device = device;
            this.mute = mute;
            HandleState();
        }

        public AudioInfo AudioInfo
        {
            get { return audioInfo; }
        }

        public bool Mute
        {
            get { return mute; }
            // Changing Mute immediately starts or stops the device through HandleState.
            set
            {
                mute = value;
                HandleState();
            }
        }

        /// <summary>
        /// Fills the buffer and returns true only when SampleBufferLength divided by channels
        /// frames past the read position have already been recorded. Example with a 48000-frame
        /// clip and 960-frame buffers: the write position falls from 47900 to 100, so loopCounter
        /// becomes 1 and absolutePosition is 48100. With readAbsolutePosition at 47040, the next
        /// position of 48000 is below that, so frames from 47040 are copied.
        /// </summary>
        public bool Read(AudioBuffer audioBuffer)
        {
            // A muted source has no clip to read from.
            if (microphone == null)
            {
                return false;
            }
            int position = Microphone.GetPosition(device);
            // Only one wrap can be seen per call, so Read must run at least once per clip length,
            // one second, for the count to stay right.
            if (position < previousPosition)
            {
                loopCounter++;
            }
            previousPosition = position;
            int absolutePosition = loopCounter * microphone.samples + position;
            int nextReadAbsolutePosition = readAbsolutePosition + audioBuffer.SampleBufferLength / microphone.channels;
            if (nextReadAbsolutePosition < absolutePosition)
            {
                // The read offset is wrapped into the clip, while the counters keep growing.
                microphone.GetData(audioBuffer.SampleBuffer, readAbsolutePosition % microphone.samples);
                readAbsolutePosition = nextReadAbsolutePosition;
                return true;
            }
            return false;
        }

        public static string[] GetDevices()
        {
            return Microphone.devices;
        }

        public static AudioInfo GetAudioInfo(String device, AudioInfo audioInfo)
        {
            int maxFrequency = GetMaxFrequency(device);
            return GetAudioInfo(device, maxFrequency, audioInfo);
        }

        /// <summary>
        /// Keeps the type and channels of the given info and scales the sample size, so that a
        /// buffer covers the same time at the new rate. Example: 48000 Hz with 960 samples is 50
        /// buffers per second, so at 16000 Hz the sample size becomes 320. Integer division
        /// truncates when the rate is not a multiple of the sample size.
        /// </summary>
        public static AudioInfo GetAudioInfo(String device, int frequency, AudioInfo audioInfo)
        {
            return new AudioInfo
            (
                audioInfo.AudioType,
                null,
                frequency,
                audioInfo.Channels,
                frequency / (audioInfo.Frequency / audioInfo.SampleSize)
            );
        }

        /// <summary>
        /// Unity reports 0 for both values when the device supports any rate.
        /// </summary>
        public static int GetMinFrequency(string device)
        {
            int minFrequency;
            int maxFrequency;
            Microphone.GetDeviceCaps(device, out minFrequency, out maxFrequency);
            return minFrequency;
        }

        public static int GetMaxFrequency(string device)
        {
            int minFrequency;
            int maxFrequency;
            Microphone.GetDeviceCaps(device, out minFrequency, out maxFrequency);
            return maxFrequency;
        }

        /// <summary>
        /// Unmuting from Stopped or Muted starts recording. Muting goes to Muted and stops the
        /// device only if it was recording. Setting the same value again changes nothing.
        /// </summary>
        private void HandleState()
        {
            switch (state)
            {
                case MicrophoneState.Stopped:
                    if (mute)
                    {
                        state = MicrophoneState.Muted;
                    }
                    else
                    {
                        StartRecording();
                        state = MicrophoneState.Started;
                    }
                    break;
                case MicrophoneState.Started:
                    if (mute)
                    {
                        StopRecording();
                        state = MicrophoneState.Muted;
                    }
                    break;
                case MicrophoneState.Muted:
                    if (!mute)
                    {
                        StartRecording();
                        state = MicrophoneState.Started;
                    }
                    break;
            }
        }

        private void StartRecording()
        {
            logger.Debug("Start recording microphone: {0}", device);
            frequency = audioInfo.Frequency;
            int minFrequency;
            int maxFrequency;
            Microphone.GetDeviceCaps(device, out minFrequency, out maxFrequency);
            // A maxFrequency of 0 means any rate is accepted, so only a nonzero maximum is
            // checked. An unsupported rate falls back to the device's maximum.
            if (
                audioInfo.Frequency < minFrequency ||
                (maxFrequency != 0 && audioInfo.Frequency > maxFrequency)
            )
            {
                frequency = maxFrequency;
                logger.Debug(string.Format(
                    "Frequency {0} Hz not supported. Frequency range: {1} - {2} Hz. Setting frequency to {3} Hz.",
                    audioInfo.Frequency,
                    minFrequency,
                    maxFrequency,
                    frequency
                ));
            }
            // A looping one-second clip, so its length in frames equals the chosen frequency.
            microphone = Microphone.Start(device, true, 1, frequency);
            // A new clip records from position 0, so reading starts there again.
            readAbsolutePosition = 0;
            previousPosition = 0;
            loopCounter = 0;
        }

        private void StopRecording()
        {
            logger.Debug("Stop recording microphone: {0}", device);
            // Dropping the clip makes Read return false until recording starts again.
            Microphone.End(device);
            microphone = null;
        }

        /// <summary>
        /// Only a recording device needs stopping, because a muted or stopped source holds no clip.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (state == MicrophoneState.Started)
                {
                    StopRecording();
                }
                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private enum MicrophoneState
        {
            Stopped = 0,
            Started = 1,
            Muted = 2
        }
    }
}
