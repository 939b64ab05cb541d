/*
 * Audio sink with a mute switch and a playing state that takes AudioBuffers through Write.
 */
using System;

namespace PrileNia.VRHub.Audio
{
    public interface IAudioOutputSource : IDisposable
    {
        bool Mute { get; set; }

        bool IsPlaying { get; }

        void Write(AudioBuffer audioBuffer);
    }
}
