/*
 * Callback signature invoked by the detection filter when voice starts or stops.
 */
namespace PrileNia.BlueCloud.Audio.Filter.VoiceActivityDetection
{
  public delegate void VoiceActivityDetectionHandler(object sender, VoiceActivityDetectionInfo voiceActivityDetectionInfo);
}
