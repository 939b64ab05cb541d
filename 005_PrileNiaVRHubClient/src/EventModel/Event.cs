using System;

using System.Collections.Generic;
using PrileNia.VRHub.Client.Utilities;
using PrileNia.VRHub.Client.Utilities.Collections;

namespace PrileNia.VRHub.Client.EventModel
{
    public partial class Event
    {
        private TypeConverter typeConverter = new BasicTypeConverter();

        /// <summary>
        /// Fields are taken from the builder as they are; attributes and data are shared, not
        /// copied.
        /// </summary>
        private Event(EventBuilder builder)
        {
            id = builder.id;
            correlationId = builder.correlationId;
            origin = builder.origin;
            worldId = builder.worldId;
            entityId = builder.entityId;
            timestamp = builder.timestamp;
            activity = builder.activity;
            attributes = builder.attributes;
            data = builder.data;
        }

        // Generated
        public override bool Equals(object? obj)
        {
            if (!(obj is Event))
            {
                return false;
            }

            Event other = (Event)obj;
            return id.Equals(other.id);
        }

        // Generated
        public override int GetHashCode()
        {
            unchecked
            {
                return -602830634 + EqualityComparer<Guid>.Default.GetHashCode(id);
            }
        }

        // Cloning
        public EventBuilder toBuilder()
        {
            // Data is immutable, we can just copy it
            return NewEvent()
                .withCorrelationId(correlationId)
                .withOrigin(origin)
                .withWorldId(worldId)
                .withEntityId(entityId)
                .withActivity(activity)
                .withAttributes(attributes.GetValues(new HashSet<string>() { AttributeDescription.MESSAGE_TYPE().Key }))
                .withData(data);
        }

        // Helper functions

        public bool isActivity(string activityQuery)
        {
            return activity.Equals(activityQuery);
        }

        public bool isActivityCategory(string activityCategoryQuery)
        {
            // For "a::b::c" this gives "a". With no separator, the whole activity is compared.
            return activity.Split(new[] { "::" }, 2, StringSplitOptions.None)[0].Equals(activityCategoryQuery);
        }

        public bool isActivitySubCategory(string activityTypeQuery)
        {
            // Throws IndexOutOfRangeException when the activity has no "::" separator.
            return activity.Split(new[] { "::" }, 3, StringSplitOptions.None)[1].Equals(activityTypeQuery);
        }

        public bool isActivityAction(string activityActionQuery)
        {
            // Needs at least two separators; with exactly two, the third part is the remainder, so
            // "a::b::c::d" gives "c::d".
            return activity.Split(new[] { "::" }, 3, StringSplitOptions.None)[2].Equals(activityActionQuery);
        }
    }
}
