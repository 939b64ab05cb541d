/*
 * Base of a singly linked filter chain: each filter holds the stream description it outputs and an
 * optional next filter. Subclasses do their work, then call base Process to hand the result on.
 */
namespace PrileNia.VRHub.Audio.Filter
{
    public abstract class AbstractAudioFilter : IAudioFilter
    {
        private AudioInfo audioInfo;
        private IAudioFilter nextAudioFilter;
        
        protected AbstractAudioFilter(AudioInfo audioInfo)
        {
            this.audioInfo = audioInfo;
        }

        public AudioInfo AudioInfo => audioInfo;

        public IAudioFilter NextAudioFilter { 
            get => nextAudioFilter;
            set => nextAudioFilter = value;
        }

        public virtual AudioBuffer Process(AudioBuffer audioBuffer)
        {   
            // The chain ends at a filter with no successor, or on a null buffer, which is returned
            // as is.
            return nextAudioFilter != null && audioBuffer != null ? nextAudioFilter.Process(audioBuffer) : audioBuffer;
        }
    }
}
