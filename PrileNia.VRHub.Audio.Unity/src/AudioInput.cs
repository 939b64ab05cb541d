/*
 * Captures audio from an input source, passes each captured buffer through an optional filter
 * chain, encodes it and hands the bytes to a writer. A Builder collects the target format, the
 * source (an existing one or microphone settings), the filters and the writer. The private
 * constructor turns these into a source, an encoder and a started AudioWorker. Process runs on the
 * caller's thread and only reads from the source. Filtering, encoding and writing run later on the
 * worker, one queued operation per buffer, and Dispose stops the worker and disposes the source.
 */
using PrileNia.VRHub.Audio.Concurrent;
using PrileNia.VRHub.Audio.Encoder;
using PrileNia.VRHub.Audio.Encoder.Opus;
using PrileNia.VRHub.Audio.Filter;
using PrileNia.VRHub.Audio.Filter.Resampler;
using PrileNia.VRHub.Audio.Unity.Source.Input;
using PrileNia.VRHub.Client.Utilities.Logging;
using System;

namespace PrileNia.VRHub.Audio.Unity
{
    public class AudioInput : IDisposable
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger();

        /// <summary>
        /// Target format, which chooses the encoder. Buffers are sized by the source's own
        /// AudioInfo, which can differ, for example in rate when a resampling filter converts
        /// between the two.
        /// </summary>
        private AudioInfo audioInfo;

        private IAudioInputSource audioInputSource;

        /// <summary>
        /// Head of the filter chain linked by Builder.WithAudioFilter. When null, buffers go to the
        /// encoder unchanged.
        /// </summary>
        private IAudioFilter audioFilter;

        private IAudioEncoder audioEncoder;

        private IAudioInputWriter audioInputWriter;

        /// <summary>
        /// Runs the filter, encode and write work away from the thread that calls Process. It is
        /// started in the constructor and stopped in Dispose.
        /// </summary>
        private AudioWorker audioWorker;

        private bool disposed;

        private AudioInput(Builder builder)
        {
            // The builder must have a format set by WithAudioInfo or WithAudioProfile, because a
            // null audioInfo throws here at ToString.
            this.audioInfo = builder.audioInfo;
            logger.Debug("Audio info: {0}", audioInfo.ToString());
            // A source given to WithAudioInputSource takes precedence over microphone settings. If
            // neither was given, the parameters are null and creating the source throws.
            if (builder.audioInputSource == null)
            {
                this.audioInputSource = CreateAudioInputSource(builder.audioSourceParameters);
            }
            else
            {
                this.audioInputSource = builder.audioInputSource;
            }
            this.audioFilter = builder.audioFilter;
            // This must follow the audioInfo assignment, because CreateAudioEncoder reads that
            // field.
            this.audioEncoder = CreateAudioEncoder();
            this.audioInputWriter = builder.audioInputWriter;
            this.audioWorker = new AudioWorker();
            // Started here so that Process can queue work as soon as the object is built.
            this.audioWorker.Start();
        }

        public AudioInfo AudioInfo
        {
            get { return audioInfo; }
        }

        public IAudioInputSource AudioInputSource
        {
            get { return audioInputSource; }
        }

        /// <summary>
        /// Reads every buffer the source has ready and then returns, so it is meant to be called
        /// repeatedly. A muted source, or one without a full buffer recorded yet, makes the first
        /// Read return false, and the call does no work.
        /// </summary>
        public void Process()
        {
            bool reading;
            do
            {
                // A new buffer is needed on each pass because the queued lambda captures this
                // variable and runs later. Reusing one buffer would let the next Read overwrite
                // data the worker has not yet encoded. The buffer allocated for the final, failed
                // Read is dropped.
                AudioBuffer audioBuffer = new AudioBuffer(audioInputSource.AudioInfo.SampleSize, audioInputSource.AudioInfo.Channels);
                reading = audioInputSource.Read(audioBuffer);
                if (reading)
                {
                    audioWorker.InvokeAsync(() =>
                    {
                        // When the filter chain returns null, nothing is encoded or written for
                        // this buffer.
                        AudioBuffer processedAudioBuffer = ProcessAudioFilters(audioBuffer);
                        if (processedAudioBuffer != null)
                        {
                            // Sized as the raw float data, 4 bytes per sample. For example, 960
                            // samples give 3840 bytes. Only the bytesEncoded bytes that the encoder
                            // reports are passed to the writer.
                            int byteBufferSize = processedAudioBuffer.SampleBufferLength * sizeof(float);
                            byte[] byteBuffer = new byte[byteBufferSize];
                            int bytesEncoded = audioEncoder.Encode(
                                processedAudioBuffer,
                                byteBuffer,
                                byteBufferSize
                            );
                            // The writer must have been set with WithAudioInputWriter. It is
                            // called from the worker thread, not from the thread that calls
                            // Process.
                            audioInputWriter.Write(byteBuffer, bytesEncoded);
                        }
                    });
                }
            } while (reading);
        }

        private AudioBuffer ProcessAudioFilters(AudioBuffer audioBuffer)
        {
            if (audioFilter != null)
            {
                return audioFilter.Process(audioBuffer);
            }
            return audioBuffer;
        }

        /// <summary>
        /// Only the "microphone" source name is recognised, and any other name, including a missing
        /// one, throws ArgumentException. Absent parameters fall back to the defaults given here:
        /// no device, unmuted, and null audio info.
        /// </summary>
        private IAudioInputSource CreateAudioInputSource(AudioParameters audioSourceParameters)
        {
            string sourceName = audioSourceParameters.GetParameter("sourceName", (string)null);
            logger.Debug("Create audio input source: {0}", sourceName);
            if (sourceName == "microphone")
            {
                return new MicrophoneInputSource(
                    audioSourceParameters.GetParameter("device", (string)null),
                    audioSourceParameters.GetParameter("mute", false),
                    audioSourceParameters.GetParameter("audioInfo", (AudioInfo)null)
                );
            }
            throw new ArgumentException(string.Format("Source '{0}' not supported", sourceName));
        }

        /// <summary>
        /// Without compression info a dummy encoder is used. Opus is the only codec recognised, and
        /// any other codec name throws ArgumentException, which aborts construction of the
        /// AudioInput.
        /// </summary>
        private IAudioEncoder CreateAudioEncoder()
        {
            if (audioInfo.CompressionInfo == null)
            {
                logger.Debug("Create audio dummy encoder");
                return new DummyAudioEncoder();
            }
            logger.Debug("Create audio encoder: {0}", audioInfo.CompressionInfo.CodecName);
            string codecName = audioInfo.CompressionInfo.CodecName;
            if (codecName == AudioCompressionInfo.OPUS_CODEC)
            {
                return new OpusAudioEncoder(audioInfo);
            }
            throw new ArgumentException(string.Format("Codec '{0}' not supported", audioInfo.CompressionInfo.CodecName));
        }

        /// <summary>
        /// The disposed flag makes repeat calls do nothing. Only the worker and the source are
        /// released here, while the filters, encoder and writer are left as they are.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                audioWorker.Stop();
                audioInputSource.Dispose();
                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        public static Builder NewAudioInput()
        {
            return new Builder();
        }

        /// <summary>
        /// Fluent builder in which every With method returns the same instance. A later call
        /// replaces an earlier one, except WithAudioFilter, which appends.
        /// </summary>
        public class Builder
        {
            internal AudioInfo audioInfo;

            internal IAudioInputSource audioInputSource;

            internal AudioParameters audioSourceParameters;

            internal AbstractAudioFilter audioFilter;

            /// <summary>
            /// Tail of the filter chain, so that the next WithAudioFilter call can be linked after
            /// it.
            /// </summary>
            private AbstractAudioFilter prevAudioFilter;

            internal IAudioInputWriter audioInputWriter;

            internal Builder()
            { }

            public Builder WithAudioProfile(AudioProfile audioProfile)
            {
                // Shares its field with WithAudioInfo, so whichever is called last decides the
                // format.
                this.audioInfo = audioProfile.AudioInfo;
                return this;
            }

            public Builder WithAudioInfo(AudioInfo audioInfo)
            {
                this.audioInfo = audioInfo;
                return this;
            }

            /// <summary>
            /// Stores settings instead of opening the device, and the constructor later creates the
            /// MicrophoneInputSource from them. The audioInfo here is the capture format, separate
            /// from the target format.
            /// </summary>
            public Builder WithMicrophone(string device, bool mute, AudioInfo audioInfo)
            {
                this.audioSourceParameters = new AudioParameters();
                this.audioSourceParameters.SetParameter("sourceName", "microphone");
                this.audioSourceParameters.SetParameter("device", device);
                this.audioSourceParameters.SetParameter("mute", mute);
                this.audioSourceParameters.SetParameter("audioInfo", audioInfo);
                return this;
            }

            public Builder WithAudioInputSource(IAudioInputSource audioInputSource)
            {
                this.audioInputSource = audioInputSource;
                return this;
            }

            [Obsolete]
            public Builder WithResampler(AudioInfo sourceAudioInfo, AudioInfo targetAudioInfo)
            {
                // Builds a resampler from the source format to the target format and appends it
                // like any other filter.
                return WithAudioFilter(Resampler.NewResampler()
                    .WithSourceAudioInfo(sourceAudioInfo)
                    .WithTargetAudioInfo(targetAudioInfo)
                    .Build()
                );
            }

            /// <summary>
            /// The first filter added becomes the head passed to AudioInput. Each later one is set
            /// as NextAudioFilter of the previous one, so filters run in the order they were added.
            /// For example, adding A and then B stores A in audioFilter and links B after it.
            /// </summary>
            public Builder WithAudioFilter(AbstractAudioFilter audioFilter)
            {
                if (this.audioFilter == null)
                {
                    this.audioFilter = audioFilter;
                }
                if (prevAudioFilter != null)
                {
                    prevAudioFilter.NextAudioFilter = audioFilter;
                }
                prevAudioFilter = audioFilter;
                return this;
            }

            public Builder WithAudioInputWriter(IAudioInputWriter audioInputWriter)
            {
                this.audioInputWriter = audioInputWriter;
                return this;
            }

            public AudioInput Build()
            {
                // Constructing the AudioInput starts its worker and, for microphone settings,
                // opens the device unless the microphone is muted.
                return new AudioInput(this);
            }
        }
    }
}
