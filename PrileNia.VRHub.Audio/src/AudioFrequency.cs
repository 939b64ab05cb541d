/*
 * Sample rates in hertz; each gives a whole 20 ms Opus frame, e.g. 8000 gives 160 samples.
 */
namespace PrileNia.VRHub.Audio
{
    public class AudioFrequency
    {
        public static int HZ_48000 = 48000;
        public static int HZ_24000 = 24000;
        public static int HZ_16000 = 16000;
        public static int HZ_12000 = 12000;
        public static int HZ_8000 = 8000;
    }
}
