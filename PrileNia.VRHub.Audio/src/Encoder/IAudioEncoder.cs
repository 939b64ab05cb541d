/*
 * Declares one encoding contract that takes an AudioBuffer, a byte array and its length, and
 * returns an int.
 */
using PrileNia.VRHub.Client;

namespace PrileNia.VRHub.Audio.Encoder
{
    public interface IAudioEncoder
    {
        int Encode(AudioBuffer audioBuffer, byte[] audioData, int audioDataLength);
    }
}
