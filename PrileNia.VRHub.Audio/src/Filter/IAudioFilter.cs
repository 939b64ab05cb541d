/*
 * Declares a filter contract that exposes AudioInfo and maps one AudioBuffer to another.
 */
using PrileNia.VRHub.Client;

namespace PrileNia.VRHub.Audio.Filter
{
    public interface IAudioFilter
    {
        AudioInfo AudioInfo { get; }
        AudioBuffer Process(AudioBuffer audioBuffer);
    }
}
