/*
 * Audio source with a mute switch that fills a caller's AudioBuffer in its AudioInfo's format.
 */
using System;

namespace PrileNia.VRHub.Audio
{
    public interface IAudioInputSource : IDisposable
    {
        AudioInfo AudioInfo { get; }

        bool Mute { get; set; }

        bool Read(AudioBuffer audioBuffer);
    }
}
