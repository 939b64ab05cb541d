/*
 * Tracks which named entities currently have audio info by listening on the event bus, and reports
 * changes as a diff. Audio info events add or remove names in a shared map, and an activity ending
 * in '::leaved' or a client disconnect empties it. Discover compares the map with the snapshot
 * taken at its previous call to list appearances and disappearances. The map, the snapshot and the
 * change flag are touched only under one lock, which the event callbacks and Discover share.
 */
using PrileNia.VRHub.Client.EventModel;
using PrileNia.VRHub.Client.EventProcessing;
using PrileNia.VRHub.Client.EventInterface;
using System.Collections.Generic;
using System;
using System.Text.RegularExpressions;

namespace PrileNia.VRHub.Audio.EventProcessing
{
    public class AudioDiscovery : IDisposable
    {
        public enum DiscoverState
        {
            APPEARED,
            DISAPPEARED
        }

        /// <summary>
        /// Holds the world id from the first audio info event seen for a name; later events for the
        /// same name do not change it.
        /// </summary>
        public class Entity
        {
            private long worldId;

            public Entity(long worldId)
            {
                this.worldId = worldId;
            }

            public long WorldId => worldId;
        }

        public class DiscoverItem
        {
            private string entityName;
            private Entity entity;
            private DiscoverState state;

            public DiscoverItem(string entityName, Entity entity, DiscoverState state)
            {
                this.entityName = entityName;
                this.entity = entity;
                this.state = state;
            }

            public string EntityName => entityName;
            public Entity Entity => entity;
            public long WorldId => entity.WorldId;
            public DiscoverState State => state;
        }

        /// <summary>
        /// Group 1 captures the name before the last '::audioInfo'; the suffix may be absent or one
        /// of created, updated or deleted, so request activities such as '::audioInfo::getOrCreate'
        /// do not match.
        /// </summary>
        private const string AUDIO_INFO_ACTIVITY_PATTERN = "^(.*)::audioInfo(::created|::updated|::deleted)?$";

        private EventBus eventBus;

        private object entitiesLock = new object();
        private Dictionary<string, Entity> entities = new Dictionary<string, Entity>();

        private Subscription leaveWorldSubscription;
        private Subscription audioInfoSubscription;
        
        /// <summary>
        /// The entity set as of the previous Discover call, compared against entities to build the
        /// diff.
        /// </summary>
        private Dictionary<string, Entity> oldEntities = new Dictionary<string, Entity>();
        /// <summary>
        /// Set by each change to entities; while it is false, Discover skips the comparison and
        /// returns an empty list.
        /// </summary>
        private bool entitiesChanged;

        private bool disposed;

        public AudioDiscovery(EventBus eventBus)
        {
            this.eventBus = eventBus;
            leaveWorldSubscription = eventBus.Subscribe(
                (Event evt) =>
                {
                    // Clearing all entities here makes the next Discover report every one of them
                    // as disappeared.
                    return evt.Activity.EndsWith("::leaved") || evt.Activity.Equals("client::disconnected");
                },
                delegate (object sender, Event evt)
                {
                    ClearEntities();
                }
            );

            audioInfoSubscription = eventBus.Subscribe(
                (Event evt) =>
                {
                    return AudioInfoEventMatch(evt);
                },
                delegate (object sender, Event evt)
                {
                    ProcessAudioInfoEvent(evt);
                }
            );
        }

        public List<DiscoverItem> Discover()
        {
            List<DiscoverItem> items = new List<DiscoverItem>();
            lock (entitiesLock)
            {
                // An entity removed and added again between two calls is in both maps and so is
                // reported neither way.
                if (entitiesChanged)
                {
                    foreach (string entityName in entities.Keys)
                    {
                        if (!oldEntities.ContainsKey(entityName))
                        {
                            items.Add(new DiscoverItem(entityName, entities[entityName], DiscoverState.APPEARED));
                        }
                    }
                    foreach (string entityName in oldEntities.Keys)
                    {
                        if (!entities.ContainsKey(entityName))
                        {
                            items.Add(new DiscoverItem(entityName, oldEntities[entityName], DiscoverState.DISAPPEARED));
                        }
                    }
                    // Copies rather than aliases, so later edits to entities show up as a
                    // difference next time.
                    oldEntities = new Dictionary<string, Entity>(entities);
                    entitiesChanged = false;
                }
            }
            return items;
        }

        private void ClearEntities()
        {
            lock (entitiesLock)
            {
                entities.Clear();
                entitiesChanged = true;
            }
        }
        
        private void ProcessAudioInfoEvent(Event audioInfoEvent)
        {
            string entityName = GetEntityName(audioInfoEvent);
            // An activity of just '::audioInfo' matches with an empty name and is ignored.
            if (entityName.Length == 0)
            {
                return;
            }

            // Created, updated and bare audioInfo events all mean present; only deleted removes
            // the name.
            if (audioInfoEvent.Activity.EndsWith("::audioInfo::deleted"))
            {
                lock (entitiesLock)
                {
                    if (entities.ContainsKey(entityName))
                    {
                        entities.Remove(entityName);
                        entitiesChanged = true;
                    }
                }
            }
            else
            {
                lock (entitiesLock)
                {
                    // Repeated events for a known name change nothing, so updates do not count as
                    // a change.
                    if (!entities.ContainsKey(entityName))
                    {
                        entities.Add(entityName, new Entity(audioInfoEvent.WorldId));
                        entitiesChanged = true;
                    }
                }
            }
        }

        private string GetEntityName(Event audioInfoEvent)
        {
            Match audioInfoMatch = Regex.Match(audioInfoEvent.Activity, AUDIO_INFO_ACTIVITY_PATTERN);
            if (audioInfoMatch.Success)
            {
                return audioInfoMatch.Groups[1].Value;
            }
            return string.Empty;
        }

        private bool AudioInfoEventMatch(Event audioInfoEvent)
        {
            Match audioInfoMatch = Regex.Match(audioInfoEvent.Activity, AUDIO_INFO_ACTIVITY_PATTERN);
            return audioInfoMatch.Success;
        }

        /// <summary>
        /// Only unsubscribes; the entity state stays and Discover keeps answering. A second call
        /// does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                eventBus.Unsubscribe(audioInfoSubscription);
                eventBus.Unsubscribe(leaveWorldSubscription);
                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
        }
    }
}
