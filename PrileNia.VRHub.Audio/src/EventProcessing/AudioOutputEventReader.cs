/*
 * Receives one entity's audio from the event bus for a consumer that pulls packets with Read.
 * Construction subscribes to that entity's audio info events and its '::audio' data events, then
 * asks for the current audio info. Info events rebuild the AudioInfo and notify handlers; data
 * events are queued unless the reader is disabled. A null queue entry makes Read return -1, which
 * happens after an info change and on Dispose, telling the consumer to reconfigure or stop.
 */
using System;
using PrileNia.VRHub.Client.EventProcessing;
using PrileNia.VRHub.Client.EventInterface;
using PrileNia.VRHub.Client.EventModel;
using System.Text.RegularExpressions;
using PrileNia.VRHub.Client.Utilities.Concurrent;

namespace PrileNia.VRHub.Audio.EventProcessing
{
    public class AudioOutputEventReader : IAudioOutputReader
    {
        /// <summary>
        /// The hub may answer the constructor's request before a handler is added, so a handler
        /// added once the info is known is called with it at once.
        /// </summary>
        public event AudioInfoHandler AudioInfoHandler
        {
            add
            {
                lock (audioInfoLock)
                {
                    audioInfoHandler += value;
                    if (audioInfo != null)
                    {
                        value(this, audioInfo);
                    }
                }
            }
            remove
            {
                lock (audioInfoLock)
                {
                    audioInfoHandler -= value;
                }
            }
        }
        /// <summary>
        /// Passes the reader as both sender and argument.
        /// </summary>
        public event StartEventReceivedHandler StartEventReceivedHandler;

        private const string AUDIO_INFO_ACTIVITY_PATTERN = "^(.*)::audioInfo(::created|::updated|::deleted)?$";

        /// <summary>
        /// Latest stream description, null before the first info event and after a delete; changed
        /// only under audioInfoLock.
        /// </summary>
        private AudioInfo audioInfo;
        private AudioInfoHandler audioInfoHandler;
        private object audioInfoLock = new object();
        private BlockingQueue<Event> audioEvents = new BlockingQueue<Event>();
        private EventBus eventBus;
        private Subscription entitySubscription;
        private Subscription audioDataSubscription;
        private long worldId;
        private string entityName;
        /// <summary>
        /// Counts every data event received, whether queued or dropped.
        /// </summary>
        private volatile uint eventCounter;
        /// <summary>
        /// Can be flipped at any time; it is checked again for each incoming packet.
        /// </summary>
        private volatile bool disabled;

        private bool disposed;

        public AudioOutputEventReader(EventBus eventBus, long worldId, string entityName) : this(eventBus, worldId, entityName, false)
        {

        }

        public AudioOutputEventReader(EventBus eventBus, long worldId, string entityName, bool disabled)
        {
            this.eventBus = eventBus;
            this.worldId = worldId;
            this.entityName = entityName;
            this.disabled = disabled;

            entitySubscription = eventBus.Subscribe(
                (Event evt) =>
                {
                    return AudioInfoEventMatch(evt);
                },
                delegate (object sender, Event evt)
                {
                    // Together with the add accessor, so a handler hears of each info once.
                    lock (audioInfoLock)
                    {
                        ProcessAudioInfoEvent(evt);
                    }
                }
            );
            audioDataSubscription = eventBus.Subscribe(
                (Event evt) =>
                {
                    return evt.Activity.Equals(String.Concat(entityName, "::audio"));
                },
                delegate (object sender, Event evt)
                {
                    ProcessAudioEvent(evt);
                }
            );

            PublishAudioInfoEvent(eventBus, worldId, entityName);
        }

        public uint EventCounter => eventCounter;

        public bool Disabled {
            get { return disabled; }
            set { disabled = value; }
        }

        public int Read(byte[] audioData) {
            // Takes the next queued event; the caller's array must hold its whole DataLength.
            Event audioEvent = audioEvents.Dequeue();
            if (audioEvent != null)
            {
                Array.Copy(audioEvent.Data.Value, audioData, audioEvent.DataLength);
                return audioEvent.DataLength;
            }
            return -1;
        }

        private void ProcessAudioInfoEvent(Event audioInfoEvent)
        {
            AudioInfo oldAudioInfo = audioInfo;

            // A deleted event clears the info, which handlers then receive as null.
            if (audioInfoEvent.Activity.EndsWith("::audioInfo::deleted"))
            {
                audioInfo = null;
            }
            else
            {
                // Parses the attributes AudioInputEventWriter sends, with AudioType rebuilt from
                // its enum name.
                AudioType audioType = (AudioType) Enum.Parse(typeof(AudioType), audioInfoEvent.Attributes.Values["audioType"]);
                int frequency = Convert.ToInt32(audioInfoEvent.Attributes.Values["frequency"]);
                int channels = Convert.ToInt32(audioInfoEvent.Attributes.Values["channels"]);
                int sampleSize = Convert.ToInt32(audioInfoEvent.Attributes.Values["sampleSize"]);

                string codecName = audioInfoEvent.Attributes.Values["codecName"];
                int bitrate = Convert.ToInt32(audioInfoEvent.Attributes.Values["bitrate"]);

                audioInfo = new AudioInfo(audioType,
                    new AudioCompressionInfo(codecName, bitrate),
                    frequency, channels, sampleSize);
            }

            // Uses value equality, so a repeated info with the same fields notifies nobody; a
            // change from 48000 to 24000 Hz calls the handlers with the new info and queues one
            // null, so Read returns -1 between the old audio and the new.
            if (audioInfoHandler != null && !object.Equals(audioInfo, oldAudioInfo))
            {
                audioInfoHandler(this, audioInfo);
                // The first info after none queues no marker, since no earlier stream needs
                // ending.
                if (oldAudioInfo != null)
                {
                    audioEvents.Enqueue(null);
                }
            }
        }

        private void ProcessAudioEvent(Event audioEvent)
        {
            // While disabled, each packet raises the event and is dropped rather than queued.
            if (disabled && StartEventReceivedHandler != null) StartEventReceivedHandler(this, this);

            if (!disabled)
                audioEvents.Enqueue(audioEvent);

            eventCounter++;
        }

        private bool AudioInfoEventMatch(Event audioInfoEvent)
        {
            Match audioInfoMatch = Regex.Match(audioInfoEvent.Activity, AUDIO_INFO_ACTIVITY_PATTERN);
            // Accepts only activities whose captured name equals this reader's entity name
            // exactly.
            return audioInfoMatch.Success && entityName.Equals(audioInfoMatch.Groups[1].Value);
        }

        private void PublishAudioInfoEvent(EventBus eventBus, long worldId, String entityName)
        {
            Event getAudioInfoEvent = Event.NewEvent()
                .withActivity(String.Concat(entityName, "::audioInfo::get"))
                .withWorldId(worldId)
                .withEntityId(0)
                .Build();

            eventBus.Publish(getAudioInfoEvent);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                eventBus.Unsubscribe(entitySubscription);
                eventBus.Unsubscribe(audioDataSubscription);
                // Queued after any pending packets, so Read returns those first and then -1.
                audioEvents.Enqueue(null);
                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
        }
    }
}
