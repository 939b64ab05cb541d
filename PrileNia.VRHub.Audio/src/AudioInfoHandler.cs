/*
 * Callback taking the reader as sender and its new AudioInfo, null once the info is deleted.
 */
namespace PrileNia.VRHub.Audio
{
    public delegate void AudioInfoHandler(object sender, AudioInfo audioInfo);
}
