/*
 * Filter that converts a buffer's samples from the source AudioInfo's rate to the target's by
 * Lanczos interpolation with a = 3, then passes the result down the chain. It is built through
 * Builder with both infos, and the target becomes the filter's AudioInfo. Kernel values live in a
 * static table that every instance shares and that is filled on first use.
 */
using System;

namespace PrileNia.VRHub.Audio.Filter.Resampler
{
    public class Resampler : AbstractAudioFilter
    {
        private AudioInfo sourceAudioInfo;

        public Resampler(Builder builder) : base(builder.targetAudioInfo)
        {
            sourceAudioInfo = builder.sourceAudioInfo;
        }

        public AudioInfo SourceAudioInfo => sourceAudioInfo;

        public AudioInfo TargetAudioInfo => AudioInfo;

        public override AudioBuffer Process(AudioBuffer audioBuffer)
        {
            // Equal rates keep the same buffer object; otherwise a new buffer wraps the resampled
            // array, e.g. 960 samples at 48000 Hz become 480 at 24000 Hz.
            AudioBuffer resampledAudioBuffer = SourceAudioInfo.Frequency.Equals(TargetAudioInfo.Frequency) ? 
                audioBuffer : 
                new AudioBuffer(Resample(audioBuffer.SampleBuffer, SourceAudioInfo.Frequency, TargetAudioInfo.Frequency));

            return base.Process(resampledAudioBuffer);
        }

        private static readonly float PISQ = (float)(Math.PI * Math.PI);
        private static float[] _cache;

        static Resampler()
        {
            // 600 slots cover kernel arguments from -3 to 3 in steps of 0.01; NaN marks a slot not
            // yet computed.
            const int Size = 300;
            const int Offset = Size;

            _cache = new float[Offset + Size];

            for (int i = 0; i < _cache.Length; i++)
                _cache[i] = float.NaN;
        }

        public static float[] Resample(float[] input, int inputSampleRate, int outputSampleRate)
        {
            if (inputSampleRate == outputSampleRate)
                return input;

            // A zero rate returns the input unchanged rather than dividing by it.
            if (outputSampleRate == 0 || inputSampleRate == 0)
                return input;

            const int AA = 3;

            // Truncates toward zero: 960 samples from 48000 to 16000 Hz give 320, and 1000 samples
            // from 48000 to 16000 Hz give 333.
            int outputCount = (int)(input.Length * (float)outputSampleRate / inputSampleRate);
            float[] output = new float[outputCount];

            for (int i = 0; i < outputCount; i++)
            {
                // Input position for output i: output 0 maps to input 0, and each step adds
                // (Length − 1) / outputCount, about 2.0 (959 / 480) when halving 960 samples.
                float th = (float)i * (input.Length - 1) / outputCount;
                float total = 0f;

                // Sums five neighbouring inputs, from floor(th) − 2 to floor(th) + 2, each
                // weighted by the kernel at its distance from th.
                for (int j = (int)Math.Floor(th - AA + 1); j < (int)Math.Floor(th + AA); j++)
                {
                    int index = j;
                    // Indices past either end repeat the edge sample.
                    if (j < 0)
                        index = 0;
                    if (j >= input.Length)
                        index = input.Length - 1;

                    total += input[index] * Kernel(th - j, AA);
                }

                output[i] = total;
            }

            return output;
        }

        private static float Kernel(float x, int a)
        {
            // The centre weight is exactly 1, and arguments at or beyond ±a weigh 0.
            if (x == 0)
                return 1;

            if (x >= a || x <= -a)
                return 0;

            const int Offset = 300;

            // Buckets x to hundredths, truncating toward zero, so 0.004 and 0.009 share slot 300,
            // and the value first computed in a slot serves every x in it.
            int index = (int)(x * 100) + Offset;
            if (float.IsNaN(_cache[index]))
                _cache[index] = a * (float)Math.Sin((float)Math.PI * x) * (float)Math.Sin((float)Math.PI * x / a) / (PISQ * x * x);

            return _cache[index];
        }

        public static Builder NewResampler()
        {
            return new Builder();
        }

        /// <summary>
        /// Build does no checks; both infos must be set, since Process reads the source frequency
        /// and the base reads the target.
        /// </summary>
        public class Builder
        {
            internal AudioInfo sourceAudioInfo;
            internal AudioInfo targetAudioInfo;

            internal Builder() { }

            public Builder WithSourceAudioInfo(AudioInfo sourceAudioInfo)
            {
                this.sourceAudioInfo = sourceAudioInfo;
                return this;
            }

            public Builder WithTargetAudioInfo(AudioInfo targetAudioInfo)
            {
                this.targetAudioInfo = targetAudioInfo;
                return this;
            }

            public Resampler Build()
            {
                return new Resampler(this);
            }
        }

    }
}
