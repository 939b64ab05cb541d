/*
 * Holds one flat float array of samples, sized samples per channel times channels; decoders write
 * straight into SampleBuffer and filters hand buffers along the chain.
 */
namespace PrileNia.VRHub.Audio
{
    public class AudioBuffer
    {
        private float[] sampleBuffer;

        public AudioBuffer(int sampleSize, int channels)
        {
            sampleBuffer = new float[sampleSize * channels];
        }

        /// <summary>
        /// Keeps the given array itself rather than a copy, so writes through either reference are
        /// shared.
        /// </summary>
        public AudioBuffer(float[] sampleBuffer)
        {
            this.sampleBuffer = sampleBuffer;
        }

        public float[] SampleBuffer
        {
            get { return sampleBuffer; }
        }

        public int SampleBufferLength
        {
            get { return sampleBuffer.Length; }
        }
    }
}
