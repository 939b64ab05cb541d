/*
 * Measures the loudness of audio passing through it and then hands each buffer to the base
 * filter's Process. Absolute sample values go into a half-second ring whose running sum gives the
 * average level. The largest value seen in each pass over the ring becomes the current peak, and
 * each such peak is added to a running mean that can be reset. One lock guards all of this state,
 * so the getters can be read from another thread while Process runs.
 */
using PrileNia.VRHub.Audio;
using PrileNia.VRHub.Audio.Filter;

namespace PrileNia.BlueCloud.Audio.Filter.LevelMeter
{
  public class LevelMeter : AbstractAudioFilter
  {
    /// <summary>
    /// Ring of the absolute values of the most recent samples; slot prevBufferPtr holds the oldest
    /// value and is overwritten next.
    /// </summary>
    private float[] buffer;
    private int bufferSize;
    private int prevBufferPtr;
    /// <summary>
    /// Running sum of every slot in buffer, kept by adding each new value and subtracting the one
    /// it replaces, so the ring never has to be rescanned.
    /// </summary>
    private float amplitudeSum;

    private float amplitudePeak;
    private float currentPeakAmplitude;

    private float accumulatedAveragePeakAmplitudeSum;
    private int accumulatedAveragePeakAmplitudeCount;

    private object sync = new object();

    public class Builder
    {
      internal AudioInfo audioInfo;

      internal Builder() { }

      public Builder WithAudioInfo(AudioInfo audioInfo)
      {
        this.audioInfo = audioInfo;
        return this;
      }

      public LevelMeter Build()
      {
        return new LevelMeter(this);
      }
    }

    public LevelMeter(Builder builder) : base(builder.audioInfo)
    {
      // Half a second of interleaved values across all channels, e.g. 48000 Hz stereo gives 48000
      // * 2 / 2 = 48000 slots.
      bufferSize = AudioInfo.Frequency * AudioInfo.Channels / 2;
      buffer = new float[bufferSize];
    }

    public float CurrentAverageAmplitude
    {
      // Divides by the full ring size even before the ring has filled, so early readings come out
      // lower.
      get { lock(sync) { return amplitudeSum / bufferSize; } }
    }

    public float CurrentPeakAmplitude
    {
      get { lock(sync) { return currentPeakAmplitude; } }
    }

    public float AccumulatedAveragePeakAmplitude
    {
      // With no closed window since creation or reset this is 0f / 0, which in float arithmetic
      // gives NaN rather than an exception.
      get { lock(sync) { return accumulatedAveragePeakAmplitudeSum / accumulatedAveragePeakAmplitudeCount; } }
    }

    /// <summary>
    /// Clears the peak mean and the peak being built, but leaves the ring, its sum and the pointer
    /// as they are, so the average amplitude is unaffected.
    /// </summary>
    public void ResetAccumulatedAveragePeakAmplitude()
    {
      lock(sync)
      {
        accumulatedAveragePeakAmplitudeSum = 0;
        accumulatedAveragePeakAmplitudeCount = 0;
        amplitudePeak = 0;
      }
    }

    public override AudioBuffer Process(AudioBuffer audioBuffer)
    {
      lock(sync)
      {
        foreach (float sample in audioBuffer.SampleBuffer) 
        {
          var sampleAmplitude = sample < 0 ? -sample : sample;

          amplitudeSum = amplitudeSum + sampleAmplitude - buffer[prevBufferPtr];
          buffer[prevBufferPtr] = sampleAmplitude;

          if (amplitudePeak < sampleAmplitude) 
          {
            amplitudePeak = sampleAmplitude;
          }

          // Slot 0 closes a window: the peak so far, including this value, is published and added
          // to the mean, then tracking restarts, so the very first value processed forms a window
          // by itself.
          if (prevBufferPtr == 0) 
          {
            currentPeakAmplitude = amplitudePeak;
            amplitudePeak = 0;

            accumulatedAveragePeakAmplitudeSum += currentPeakAmplitude;
            accumulatedAveragePeakAmplitudeCount++;
          }

          prevBufferPtr = (prevBufferPtr + 1) % bufferSize;
        }
      }

      return base.Process(audioBuffer);
    }

    public static Builder NewLevelMeter()
    {
      return new Builder();
    }
  }
}
