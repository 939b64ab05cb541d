/*
 * Sink for encoded audio; AudioInputEventWriter publishes each write as an event.
 */
using System;

namespace PrileNia.VRHub.Audio
{
    public interface IAudioInputWriter : IDisposable
    {
        void Write(byte[] audioData, int audioDataLength);
    }
}
