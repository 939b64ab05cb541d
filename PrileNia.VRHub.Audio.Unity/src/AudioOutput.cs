/*
 * Plays a received audio stream, taking encoded bytes from a reader that announces the stream's
 * AudioInfo through an event. The event handler only records an announcement under a lock. The
 * next Process call then closes the current stream and, if the new info is not null, opens a new
 * output source, decoder and worker for it. The worker reads and decodes into a synchronized
 * queue, which Process drains into the output source on its own thread. Nothing plays until the
 * reader has announced a format.
 */
using PrileNia.VRHub.Audio.Concurrent;
using PrileNia.VRHub.Audio.Decoder;
using PrileNia.VRHub.Audio.Decoder.Opus;
using PrileNia.VRHub.Audio.Unity.Source.Output;
using PrileNia.VRHub.Client.Utilities.Collections;
using PrileNia.VRHub.Client.Utilities.Concurrent;
using PrileNia.VRHub.Client.Utilities.Logging;
using System;
using UnityEngine;

namespace PrileNia.VRHub.Audio.Unity
{
    public class AudioOutput : IDisposable
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger();

        /// <summary>
        /// Guards audioInfo and changed, which the reader's event may set from another thread while
        /// Process reads them.
        /// </summary>
        private object audioInfoLock = new object();

        private AudioInfo audioInfo;

        private AudioParameters audioSourceParameters;

        private IAudioOutputSource audioOutputSource;

        private IAudioDecoder audioDecoder;

        private IAudioOutputReader audioOutputReader;

        /// <summary>
        /// Carries decoded buffers from the worker thread, which fills the queue, to Process, which
        /// empties it.
        /// </summary>
        private IQueue<AudioBuffer> audioBufferQueue = new SynchronizedQueue<AudioBuffer>();

        private AudioWorker audioWorker;

        /// <summary>
        /// Set by AudioInfoHandler and cleared by Process once the stream has been rebuilt for the
        /// announced format.
        /// </summary>
        private bool changed;

        private bool disposed;

        private AudioOutput(Builder builder)
        {
            this.audioSourceParameters = builder.audioSourceParameters;
            this.audioOutputReader = builder.audioOutputReader;
            // The reader is required here. Subscribing at construction means that a format
            // announced before the first Process call is still picked up, because the handler only
            // stores it.
            this.audioOutputReader.AudioInfoHandler += AudioInfoHandler;
        }

        public AudioInfo AudioInfo
        {
            get { return audioInfo; }
        }

        public bool IsPlaying
        {
            get { return audioOutputSource != null && audioOutputSource.IsPlaying; }
        }

        public IAudioOutputSource AudioOutputSource
        {
            get { return audioOutputSource; }
        }

        public void Process()
        {
            // Stream changes run here, on the thread that calls Process, and not in the event
            // handler, so the output source is created and disposed by that thread. The lock keeps
            // a concurrent announcement from being lost between reading the flag and clearing it.
            lock (audioInfoLock)
            {
                if (changed)
                {
                    // A null announcement ends playback. The stream stays closed until a non-null
                    // AudioInfo arrives.
                    if (audioInfo != null)
                    {
                        ReopenStream();
                    }
                    else
                    {
                        CloseStream();
                    }
                    changed = false;
                }
            }
            // Writes every queued buffer in one pass. With an empty queue, Write still receives
            // one null, which lets the output source update its play state without new data. For
            // example, with three buffers queued the loop writes all three and stops once the
            // queue is empty, without writing a trailing null.
            AudioBuffer audioBuffer;
            do
            {
                audioBuffer = audioBufferQueue.Count > 0 ? audioBufferQueue.Dequeue() : null;
                if (audioOutputSource != null)
                {
                    audioOutputSource.Write(audioBuffer);
                }
            } while (audioBuffer != null && audioBufferQueue.Count > 0);
        }

        /// <summary>
        /// Event handler for the reader, which may run on any thread. It only records the format
        /// and flags the change, leaving the stream work to Process.
        /// </summary>
        private void AudioInfoHandler(object sender, AudioInfo audioInfo)
        {
            lock (audioInfoLock)
            {
                if (audioInfo != null)
                {
                    logger.Debug("Audio info received: {0}", audioInfo.ToString());
                }
                this.audioInfo = audioInfo;
                this.changed = true;
            }
        }

        /// <summary>
        /// Any existing stream is closed first, so its worker, decoder and source are replaced
        /// instead of being kept alongside the new ones.
        /// </summary>
        private void ReopenStream()
        {
            CloseStream();
            OpenStream();
        }

        /// <summary>
        /// Requires a non-null audioInfo, because the source and decoder are both built from its
        /// current value.
        /// </summary>
        private void OpenStream()
        {
            logger.Debug("Open audio stream");
            this.audioOutputSource = CreateAudioOutputSource(audioSourceParameters);
            this.audioDecoder = CreateAudioDecoder();
            // The worker keeps the info and decoder of its stream, whatever the reader announces
            // meanwhile.
            AudioInfo streamAudioInfo = audioInfo;
            IAudioDecoder streamAudioDecoder = audioDecoder;
            this.audioWorker = new AudioWorker();
            this.audioWorker.Start();
            this.audioWorker.InvokeAsync(() =>
            {
                logger.Debug("Audio worker operation begin");
                AudioBuffer audioBuffer = new AudioBuffer(streamAudioInfo.SampleSize, streamAudioInfo.Channels);
                // Uses the same size that AudioInput gives its encoder output: one buffer of raw
                // float data. For example, 960 mono samples give 3840 bytes.
                byte[] byteBuffer = new byte[audioBuffer.SampleBufferLength * sizeof(float)];
                int bytesRead;
                // Read returns -1 when the stream ends, and until then each chunk read is decoded
                // into the current buffer.
                while ((bytesRead = audioOutputReader.Read(byteBuffer)) != -1)
                {
                    streamAudioDecoder.Decode(audioBuffer, byteBuffer, bytesRead);
                    audioBufferQueue.Enqueue(audioBuffer);
                    // A new buffer is needed after each enqueue, because the queued buffer now
                    // belongs to the consumer and may not have been written out yet.
                    audioBuffer = new AudioBuffer(streamAudioInfo.SampleSize, streamAudioInfo.Channels);
                }
                // Leftover buffers of the ended stream are discarded, so they are not played
                // through a later stream's source.
                audioBufferQueue.Clear();
                logger.Debug("Audio worker operation end");
            });
        }

        /// <summary>
        /// Each part is checked for null, so calling this with no stream open does nothing beyond
        /// logging.
        /// </summary>
        private void CloseStream()
        {
            logger.Debug("Close audio stream");
            if (audioWorker != null)
            {
                audioWorker.Stop();
                audioWorker = null;
            }
            if (audioDecoder != null)
            {
                audioDecoder = null;
            }
            if (audioOutputSource != null)
            {
                audioOutputSource.Dispose();
                audioOutputSource = null;
            }
        }

        /// <summary>
        /// Only "audioPlayer" is recognised, and other names throw ArgumentException. The player is
        /// built from the current audioInfo field, not from the parameters. Missing lag and delay
        /// parameters default to 0.
        /// </summary>
        private IAudioOutputSource CreateAudioOutputSource(AudioParameters audioSourceParameters)
        {
            string sourceName = audioSourceParameters.GetParameter("sourceName", (string)null);
            logger.Debug("Create audio output source: {0}", sourceName);
            if (sourceName == "audioPlayer")
            {
                return new AudioPlayerOutputSource(
                    audioSourceParameters.GetParameter("audioSource", (AudioSource)null),
                    audioSourceParameters.GetParameter("mute", false),
                    audioSourceParameters.GetParameter("maxPlayLagMs", 0),
                    audioSourceParameters.GetParameter("playDelayMs", 0),
                    audioInfo
                );
            }
            throw new ArgumentException(string.Format("Source '{0}' not supported", sourceName));
        }

        /// <summary>
        /// Follows the same choice as the encoder in AudioInput: a dummy decoder without
        /// compression info, an Opus decoder when that codec is named, and ArgumentException
        /// otherwise.
        /// </summary>
        private IAudioDecoder CreateAudioDecoder()
        {
            if (audioInfo.CompressionInfo == null)
            {
                logger.Debug("Create dummy audio decoder");
                return new DummyAudioDecoder();
            }
            logger.Debug("Create audio decoder: {0}", audioInfo.CompressionInfo.CodecName);
            string codecName = audioInfo.CompressionInfo.CodecName;
            if (codecName == AudioCompressionInfo.OPUS_CODEC)
            {
                return new OpusAudioDecoder(audioInfo);
            }
            throw new ArgumentException(string.Format("Codec '{0}' not supported", audioInfo.CompressionInfo.CodecName));
        }

        /// <summary>
        /// The disposed flag makes repeat calls do nothing. Unsubscribing stops further
        /// announcements from flagging a change on the disposed object.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // The worker waits in the reader's Read, which only the reader's Dispose (or a new
                // AudioInfo) ends, so the reader is disposed first.
                audioOutputReader.Dispose();
                CloseStream();
                audioOutputReader.AudioInfoHandler -= AudioInfoHandler;
                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        public static Builder NewAudioOutput()
        {
            return new Builder();
        }

        public class Builder
        {
            internal AudioParameters audioSourceParameters;

            internal IAudioOutputReader audioOutputReader;

            internal Builder()
            { }

            public Builder WithAudioPlayerLowLatency(AudioSource audioSource, bool mute)
            {
                // Low-latency preset with at most 20 ms of extra lag and a 100 ms play delay, both
                // passed on to AudioPlayerOutputSource.
                return WithAudioPlayer(audioSource, mute, 20, 100);
            }

            /// <summary>
            /// Stores settings only. The player source is created when a stream opens, because it
            /// needs the announced format.
            /// </summary>
            public Builder WithAudioPlayer(AudioSource audioSource, bool mute, int maxPlayLagMs, int playDelayMs)
            {
                this.audioSourceParameters = new AudioParameters();
                this.audioSourceParameters.SetParameter("sourceName", "audioPlayer");
                this.audioSourceParameters.SetParameter("audioSource", audioSource);
                this.audioSourceParameters.SetParameter("mute", mute);
                this.audioSourceParameters.SetParameter("maxPlayLagMs", maxPlayLagMs);
                this.audioSourceParameters.SetParameter("playDelayMs", playDelayMs);
                return this;
            }

            /// <summary>
            /// Required, because the constructor subscribes to this reader straight away.
            /// </summary>
            public Builder WithAudioOutputReader(IAudioOutputReader audioOutputReader)
            {
                this.audioOutputReader = audioOutputReader;
                return this;
            }

            public AudioOutput Build()
            {
                return new AudioOutput(this);
            }
        }
    }
}
