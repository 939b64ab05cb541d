/*
 * Identifies one registration on an EventBus by a GUID. It carries the routing key, an optional
 * filter and two delivery targets, a handler and an EventQueue, either of which may be null.
 * EventBus reads queue directly to drive replay mode, while outside code sees the queue only as an
 * IQueue<Event> for polling.
 */
using PrileNia.VRHub.Client.Utilities.Collections;
using System;
using System.Collections.Generic;

using PrileNia.VRHub.Client.EventInterface;
using PrileNia.VRHub.Client.EventModel;
using EventHandler = PrileNia.VRHub.Client.EventInterface.EventHandler;

namespace PrileNia.VRHub.Client.EventProcessing
{
    public class Subscription
    {
        private Guid id;

        private string? activityGroups;
        private EventFilter? filter;

        private EventHandler? handler;
        internal EventQueue? queue;

        internal Subscription(Guid id, string? activityGroups, EventFilter? filter, EventHandler? handler, EventQueue? queue)
        {
            this.id = id;
            this.activityGroups = activityGroups;
            this.filter = filter;
            this.handler = handler;
            this.queue = queue;
        }

        public Guid Id
        {
            get { return id; }
        }

        public string? ActivityGroups
        {
            get { return activityGroups; }
        }

        internal EventFilter? Filter
        {
            get { return filter; }
        }

        internal EventHandler? Handler
        {
            get { return handler; }
        }

        public IQueue<Event>? Queue
        {
            get { return queue; }
        }

        /// <summary>
        /// A null activityGroups places the subscription among those that see every event.
        /// </summary>
        public bool HasActivityGroups()
        {
            return activityGroups != null;
        }

        public bool HasFilter()
        {
            return filter != null;
        }

        // Generated
        public override bool Equals(object obj)
        {
            if (!(obj is Subscription))
            {
                return false;
            }

            Subscription other = (Subscription)obj;
            // Equality and the hash follow only the id, matching how SubscriptionGroup keys its
            // dictionary.
            return id.Equals(other.id);
        }

        // Generated
        public override int GetHashCode()
        {
            unchecked
            {
                return 1877310944 + EqualityComparer<Guid>.Default.GetHashCode(id);
            }
        }
    }
}
