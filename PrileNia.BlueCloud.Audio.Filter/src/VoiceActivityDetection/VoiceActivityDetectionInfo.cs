/*
 * Event payload holding whether voice was detected, set in the constructor and exposed read-only.
 */
namespace PrileNia.BlueCloud.Audio.Filter.VoiceActivityDetection
{
  public class VoiceActivityDetectionInfo
  {
    private bool voiceDetected;

    public VoiceActivityDetectionInfo(bool voiceDetected)
    {
      this.voiceDetected = voiceDetected;
    }

    public bool VoiceDetected
    {
      get { return voiceDetected; }
    }
  }
}
