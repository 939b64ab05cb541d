/*
 * Turns encoded bytes into samples in a caller's AudioBuffer and returns a count.
 */
namespace PrileNia.VRHub.Audio.Decoder
{
    public interface IAudioDecoder
    {
        int Decode(AudioBuffer audioBuffer, byte[] audioData, int audioDataLength); 
    }
}
