/*
 * Channel counts passed as AudioInfo.Channels to size buffers and set up the Opus codecs.
 */
namespace PrileNia.VRHub.Audio
{
    public class AudioChannel
    {
        public static int MONO = 1;
        public static int STEREO = 2;
    }
}
