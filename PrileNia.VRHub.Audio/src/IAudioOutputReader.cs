/*
 * Source of encoded packets; AudioOutputEventReader's Read returns -1 after an info change or
 * Dispose.
 */
using System;

namespace PrileNia.VRHub.Audio
{
    public interface IAudioOutputReader : IDisposable
    {
        event AudioInfoHandler AudioInfoHandler;

        bool Disabled { get; }

        int Read(byte[] audioData);
    }
}
