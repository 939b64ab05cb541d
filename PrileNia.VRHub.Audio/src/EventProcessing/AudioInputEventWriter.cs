/*
 * Publishes one entity's encoded audio onto the event bus. Construction subscribes for the
 * '::audio::created' reply, then requests the audio info and audio entities. Write publishes each
 * buffer as an '::audio' event carrying the entity id from that reply, and drops data until the
 * reply arrives. Dispose stops writes, asks for both entities to be deleted and unsubscribes. The
 * audio info goes out as text attributes, which AudioOutputEventReader parses back into an
 * AudioInfo.
 */
using PrileNia.VRHub.Client.EventModel;
using PrileNia.VRHub.Client.EventProcessing;
using PrileNia.VRHub.Client.EventInterface;
using System;
using PrileNia.VRHub.Client.Utilities.Concurrent;

namespace PrileNia.VRHub.Audio.EventProcessing
{
    public class AudioInputEventWriter : IAudioInputWriter
    {
        private const long COMPONENT_ID = 1; 

        private object entityIdLock = new object();
        /// <summary>
        /// -1 means there is no entity id yet, or Dispose has run; Write drops data while it holds.
        /// </summary>
        private long entityId = -1;
        private AudioInfo audioInfo;
        private EventBus eventBus;
        private Subscription entityCreatedSubscription;
        private string entityName;
        private long worldId;
        private bool disposed;

        public AudioInputEventWriter(AudioInfo audioInfo, EventBus eventBus, long worldId, String entityName)
        {
            this.audioInfo = audioInfo;
            this.eventBus = eventBus;
            this.worldId = worldId;
            this.entityName = entityName;
            // Subscribes before publishing the requests so that their reply can be seen.
            entityCreatedSubscription = eventBus.Subscribe(
                (Event evt) =>
                {
                    // Matches the exact activity for this entity name; each such event, not just
                    // the first, replaces the id.
                    return evt.Activity.Equals(String.Concat(entityName, "::audio::created"));
                },
                delegate (object sender, Event evt)
                {
                    SetEntityId(evt.EntityId);
                }
            );
            CreateAudioStream(worldId);
        }

        public void Write(byte[] audioData, int audioDataLength)
        {
            // Publishing under the lock makes Dispose's reset to -1 wait for a write in progress,
            // so no data event follows it.
            lock (entityIdLock)
            {
                if (entityId != -1)
                {
                    PublishAudioEvent(worldId, entityId, audioData, audioDataLength);
                }
            }
        }

        private void CreateAudioStream(long worldId)
        {
            // Audio info is requested before the audio entity; Dispose deletes them in the reverse
            // order.
            PublishAudioInfoEvent(worldId, false);

            Event createAudioEntityEvent = Event.NewEvent()
                .withActivity(String.Concat(entityName, "::audio::getOrCreate"))
                .withWorldId(worldId)
                .withEntityId(0)
                .withAttribute("scope", "world")
                .Build();

            eventBus.Publish(createAudioEntityEvent);
        }

        private void DeleteAudioStream(long worldId)
        {
            Event deleteAudioEntityEvent = Event.NewEvent()
                .withActivity(String.Concat(entityName, "::audio::delete"))
                .withWorldId(worldId)
                .withEntityId(0)
                .Build();

            eventBus.Publish(deleteAudioEntityEvent);

            PublishAudioInfoEvent(worldId, true);
        }

        private void PublishAudioInfoEvent(long worldId, bool delete)
        {
            Event audioInfoEntityEvent;
            if (delete)
            {
                audioInfoEntityEvent = Event.NewEvent()
                    .withActivity(String.Concat(entityName, "::audioInfo::delete"))
                    .withWorldId(worldId)
                    .withEntityId(0)
                    .Build();
            }
            else
            {
                // Values go as strings, the audio type by its enum name, and the reader turns them
                // back with Enum.Parse and Convert.ToInt32; CompressionInfo must be non-null here.
                audioInfoEntityEvent = Event.NewEvent()
                   .withActivity(String.Concat(entityName, "::audioInfo::getOrCreate"))
                   .withWorldId(worldId)
                   .withEntityId(0)
                   .withAttribute("scope", "world")
                   .withAttribute("audioType", audioInfo.AudioType.ToString())
                   .withAttribute("frequency", audioInfo.Frequency.ToString())
                   .withAttribute("channels", audioInfo.Channels.ToString())
                   .withAttribute("sampleSize", audioInfo.SampleSize.ToString())
                   .withAttribute("codecName", audioInfo.CompressionInfo.CodecName.ToString())
                   .withAttribute("bitrate", audioInfo.CompressionInfo.Bitrate.ToString())
                   .Build();

            }

            eventBus.Publish(audioInfoEntityEvent);
        }

        private void PublishAudioEvent(long worldId, long entityId, byte[] audioData, int audioDataLength)
        {
            Event sendAudioDataEvent = Event.NewEvent()
                .withActivity(String.Concat(entityName, "::audio"))
                .withWorldId(worldId)
                .withEntityId(entityId)
                .withComponentId(COMPONENT_ID)
                .withData(audioData, audioDataLength)
                .Build();

            eventBus.Publish(sendAudioDataEvent);
        }

        private void SetEntityId(long entityId)
        {
            lock(entityIdLock)
            {
                this.entityId = entityId;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // Resets the id first so no more audio is published once the delete requests go
                // out.
                SetEntityId(-1);
                DeleteAudioStream(worldId);
                eventBus.Unsubscribe(entityCreatedSubscription);
                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
        }
    }
}
