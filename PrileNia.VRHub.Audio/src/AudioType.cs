/*
 * VOICE selects the Opus VoIP mode and AUDIO the general one; the member names travel as event
 * text.
 */
namespace PrileNia.VRHub.Audio
{
    public enum AudioType
    {
        VOICE,
        AUDIO
    }
}
