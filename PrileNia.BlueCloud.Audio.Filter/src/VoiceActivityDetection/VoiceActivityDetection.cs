/*
 * Gates audio on voice activity: buffers reach the base filter's Process only while voice is
 * detected, and null is returned otherwise. Each buffer is first scanned against a threshold with
 * a hangover period. A three-state machine then acts on the result. CALIBRATE feeds an internal
 * LevelMeter until a countdown runs out and then sets the threshold from its peaks, while SILENT
 * and VOICE switch on the scan result and fire the handler on each change. Calibrate can be called
 * at any time to re-enter calibration, and threshold, hangover, state and countdown sit behind a
 * lock.
 */
using System;
using PrileNia.BlueCloud.Audio.Filter.LevelMeter;
using PrileNia.VRHub.Audio;
using PrileNia.VRHub.Audio.Filter;
using PrileNia.VRHub.Client.Utilities.Logging;

namespace PrileNia.BlueCloud.Audio.Filter.VoiceActivityDetection
{
  public class VoiceActivityDetection : AbstractAudioFilter
  {
    private static readonly ILogger logger = LoggerFactory.GetLogger();

    private enum VoiceDetectionState
    {
      CALIBRATE, SILENT, VOICE
    }

    public class Builder
    {
      internal AudioInfo audioInfo;
      internal float threshold = 0.01f;
      internal float minVoiceInactivitySec = 0.5f;
      internal VoiceActivityDetectionHandler voiceActivityDetectionHandler;

      internal Builder() { }

      public Builder WithAudioInfo(AudioInfo audioInfo)
      {
        this.audioInfo = audioInfo;
        return this;
      }

      public Builder WithThreshold(float threshold)
      {
        this.threshold = threshold;
        return this;
      }

      public Builder WithMinVoiceInactivity(float minVoiceInactivitySec)
      {
        this.minVoiceInactivitySec = minVoiceInactivitySec;
        return this;
      }

      public Builder WithVoiceActivityDetectionHandler(VoiceActivityDetectionHandler voiceActivityDetectionHandler)
      {
        this.voiceActivityDetectionHandler = voiceActivityDetectionHandler;
        return this;
      }

      public VoiceActivityDetection Build()
      {
        return new VoiceActivityDetection(this);
      }
    }

    /// <summary>
    /// Interleaved values per second across all channels, used to turn seconds into value counts,
    /// e.g. 16000 Hz stereo gives 32000.
    /// </summary>
    private int valuesPerSec;

    /// <summary>
    /// The constructor overwrites these with the builder's values, whose defaults are the same.
    /// </summary>
    private float threshold = 0.01f;
    private float minVoiceInactivitySec = 0.5f;

    /// <summary>
    /// Values of audio still to be consumed before calibration ends; it counts down by each
    /// buffer's SampleBufferLength.
    /// </summary>
    private int calibrateTimer;

    private VoiceActivityDetectionHandler voiceActivityDetectionHandler;

    private LevelMeter.LevelMeter levelMeter;
    
    private VoiceDetectionState voiceDetectionState;
    /// <summary>
    /// This flag and the hangover counter carry the result of IsVoiceDetected across buffers; only
    /// Process touches them, outside the lock.
    /// </summary>
    private Boolean voiceDetected;
    private int voiceInactivityTimer;

    private object sync = new object();

    public VoiceActivityDetection(Builder builder) : base (builder.audioInfo)
    {
      threshold = builder.threshold;
      minVoiceInactivitySec = builder.minVoiceInactivitySec;

      voiceActivityDetectionHandler = builder.voiceActivityDetectionHandler;

      levelMeter = LevelMeter.LevelMeter.NewLevelMeter()
        .WithAudioInfo(AudioInfo)
        .Build();

      valuesPerSec = AudioInfo.Frequency * AudioInfo.Channels;
      // Starts SILENT with the builder's threshold; calibration happens only after Calibrate is
      // called.
      voiceDetectionState = VoiceDetectionState.SILENT;
    }

    /// <summary>
    /// The meter's peak mean is reset first so the new threshold reflects only audio seen during
    /// this calibration; the countdown is then armed and the state switched.
    /// </summary>
    public void Calibrate(float durationInSec)
    {
      logger.Debug("VAD calibration started for {0} sec", durationInSec);
      levelMeter.ResetAccumulatedAveragePeakAmplitude();
      ResetCalibrateTimer(durationInSec);
      SetVoiceDetectionState(VoiceDetectionState.CALIBRATE);
    }

    /// <summary>
    /// Gets or sets the threshold.
    /// </summary>
    /// <value>The threshold.</value>
    public float Threshold
    {
      get { lock(sync) { return threshold; } }
      set { lock(sync) { threshold = value; } }
    }

    /// <summary>
    /// Gets or sets the minimum duration of voice inactivity until an end of voice is reported (in seconds).
    /// </summary>
    /// <value>The minimum voice inactivity in seconds.</value>
    public float MinVoiceInactivity
    {
      get { lock(sync) { return minVoiceInactivitySec; } }
      set { lock(sync) { minVoiceInactivitySec = value; } }
    }

    /// <summary>
    /// Checks if filter isin calibration state.
    /// </summary>
    /// <value><c>true</c> if calibrating; otherwise, <c>false</c>.</value>
    public Boolean Calibrating
    {
      get { return GetVoiceDetectionState().Equals(VoiceDetectionState.CALIBRATE); }
    }

    /// <summary>
    /// Checks if active voice was detected.
    /// </summary>
    /// <value><c>true</c> if voice detected; otherwise, <c>false</c>.</value>
    public Boolean VoiceDetected
    {
      get { return GetVoiceDetectionState().Equals(VoiceDetectionState.VOICE); }
    }

    public override AudioBuffer Process(AudioBuffer audioBuffer)
    {
      // Runs in every state, including CALIBRATE, so the hangover counter stays current; during
      // calibration it still compares against the old threshold.
      var voice = IsVoiceDetected(audioBuffer);
      var state = GetVoiceDetectionState();

      switch(state)
      {
        case VoiceDetectionState.CALIBRATE:

          levelMeter.Process(audioBuffer);

          // E.g. 2 s at 16000 Hz mono arms 32000; with 1024-value buffers 256 remain after 31
          // buffers, and the count crosses zero on the 32nd.
          if (UpdateCalibrateTimer(-audioBuffer.SampleBufferLength) <= 0) 
          {
            // Twice the mean of the meter's per-window peaks becomes the threshold; leaving
            // CALIBRATE fires no handler event and ignores this buffer's voice result.
            Threshold = levelMeter.AccumulatedAveragePeakAmplitude * 2;
            logger.Debug("VAD calibrated. Threshold = {0}", Threshold);
            SetVoiceDetectionState(VoiceDetectionState.SILENT);
          }
          break;
        case VoiceDetectionState.SILENT:
          if (voice) 
          {
            logger.Trace("VAD voice detected."); 
            HandleVoiceActivityDetectionEvent(true);
            SetVoiceDetectionState(VoiceDetectionState.VOICE);
          }
          break;
        case VoiceDetectionState.VOICE:
          if (!voice) { 
            logger.Trace("VAD silence.");
            HandleVoiceActivityDetectionEvent(false);
            SetVoiceDetectionState(VoiceDetectionState.SILENT); 
          }
          break;
      }

      // Read again after the switch, so the buffer that starts voice is passed on, while the
      // buffer that ends it returns null, as do all calibration buffers.
      state = GetVoiceDetectionState();
      if (state.Equals(VoiceDetectionState.VOICE)) 
      {
        return base.Process(audioBuffer);
      }
      else
      {
        return null;
      }
    }

    private Boolean IsVoiceDetected(AudioBuffer audioBuffer)
    {
      // Each setting is read once through its locked property, so a change made during a buffer
      // applies from the next buffer.
      var threshold = this.Threshold;
      var minVoiceInactivitySec = this.MinVoiceInactivity;

      // Each value whose amplitude is above the threshold restarts the hangover. For example,
      // 0.5 s at 48 kHz mono restarts it at 24000 values.
      foreach (var sample in audioBuffer.SampleBuffer) 
      {
        if (Math.Abs(sample) > threshold) 
        {
          voiceDetected = true;
          voiceInactivityTimer = (int)(valuesPerSec * minVoiceInactivitySec);
        }
        else
        {
          voiceInactivityTimer--;
        }
      }

      // Checked once after the loop, so the counter may drop below zero inside a buffer, and a
      // loud value early in a long buffer can still end as silence if the quiet values after it
      // use up the hangover.
      if (voiceInactivityTimer <= 0) 
      {
        voiceDetected = false;
        voiceInactivityTimer = 0;
      }

      return voiceDetected;
    }

    private VoiceDetectionState GetVoiceDetectionState()
    {
      lock(sync) { return voiceDetectionState; }
    }

    private void SetVoiceDetectionState(VoiceDetectionState newState)
    {
      lock(sync) { voiceDetectionState = newState; }
    }

    private void ResetCalibrateTimer(float durationInSec)
    {
      lock(sync) { calibrateTimer = (int)(valuesPerSec * durationInSec); }
    }

    /// <summary>
    /// Adds deltaTime, which is negative in Process, and returns the new count under the lock so
    /// Calibrate cannot interleave.
    /// </summary>
    private int UpdateCalibrateTimer(int deltaTime)
    {
      lock(sync)
      {
        calibrateTimer += deltaTime;
        return calibrateTimer;
      }
    }

    /// <summary>
    /// Runs the handler synchronously on the thread calling Process, with this filter as sender;
    /// when no handler is set the change is not reported.
    /// </summary>
    private void HandleVoiceActivityDetectionEvent(Boolean voiceDetected)
    {
      if (voiceActivityDetectionHandler != null)
      {
        voiceActivityDetectionHandler.Invoke(this, new VoiceActivityDetectionInfo(voiceDetected));
      }
    }

    public static Builder NewVoiceActivityDetection()
    {
      return new Builder();
    }
  }
}
