/*
 * A subscription's event buffer that can switch into a replay mode. While a replay correlation id
 * is set, events carrying that id go to historicQueue and all others go to queue. Count and
 * Dequeue serve only historicQueue until the replay has ended and that queue is drained. Ids
 * handed out as historic are remembered, so the same event arriving live is skipped.
 * historicCounter counts the live events buffered when the replay ended, so EventBus can tell when
 * a consumer has caught up.
 */
using PrileNia.VRHub.Client.EventModel;
using PrileNia.VRHub.Client.Utilities.Collections;
using System;
using System.Collections.Generic;

namespace PrileNia.VRHub.Client.EventProcessing
{
    internal class EventQueue : IQueue<Event>
    {
        private object internalLock = new object();

        private Queue<Event> queue = new Queue<Event>();
        private Queue<Event> historicQueue = new Queue<Event>();
        /// <summary>
        /// Kept until the next replay starts, so duplicates are skipped for the whole period after
        /// a replay.
        /// </summary>
        private Dictionary<Guid, bool> historicIds = new Dictionary<Guid, bool>();

        private string? historicCorrelationId;
        private int historicCounter;

        internal EventQueue()
        {
        }

        public int Count
        {
            get
            {
                lock (internalLock)
                {
                    if (IsLive())
                    {
                        return queue.Count;
                    }
                    return historicQueue.Count;
                }
            }
        }

        public void Clear()
        {
            throw new NotSupportedException("Clear not supported");
        }

        public Event Dequeue()
        {
            lock (internalLock)
            {
                Event evt;
                if (IsLive())
                {
                    // Skip live events that were already delivered as historic ones; null when only
                    // such events were left
                    do
                    {
                        evt = queue.Count > 0 ? queue.Dequeue() : null;
                        if (historicCounter > 0)
                        {
                            historicCounter--;
                        }
                    }
                    while (evt != null && evt.HasId && historicIds.ContainsKey(evt.Id));
                }
                else
                {
                    // In replay mode, an empty historicQueue makes Queue.Dequeue throw
                    // InvalidOperationException, so callers check Count first.
                    evt = historicQueue.Dequeue();
                    // Events without an id are not recorded, so they never hide live ones. Add throws
                    // when the same event id is replayed twice within one replay.
                    if (evt.HasId)
                    {
                        historicIds.Add(evt.Id, true);
                    }
                }
                return evt;
            }
        }

        public void Enqueue(Event evt)
        {
            lock (internalLock)
            {
                // When no replay is active, every event goes live, whatever its correlation id.
                if (historicCorrelationId != null && historicCorrelationId.Equals(evt.CorrelationId))
                {
                    historicQueue.Enqueue(evt);
                }
                else
                {
                    queue.Enqueue(evt);
                }
            }
        }

        internal bool isHistoricAligned()
        {
            lock (internalLock)
            {
                return IsLive() && historicCounter <= 0;
            }
        }

        internal void setHistoricCorrelationId(string correlationId)
        {
            lock (internalLock)
            {
                historicCorrelationId = correlationId;
                if (correlationId == null)
                {
                    // Example: ending a replay with 3 live events waiting sets the counter to 3,
                    // and isHistoricAligned turns true after three live Dequeue calls, skipped
                    // duplicates included.
                    historicCounter = queue.Count;
                }
                else
                {
                    historicIds.Clear();
                }
            }
        }

        private bool IsLive()
        {
            return historicQueue.Count == 0 && historicCorrelationId == null;
        }
    }
}
