using System;

using System.Collections.Generic;
using PrileNia.VRHub.Client.Utilities;
using PrileNia.VRHub.Client.Utilities.Collections;

namespace PrileNia.VRHub.Client.EventModel
{
    public partial class Event
    {
        private TypeConverter typeConverter = new BasicTypeConverter();

        // Cloning
        public Builder toBuilder()
        {
            // Every field of an event is an attribute; the copy is a new event, so it takes neither
            // id nor timestamp. Data is immutable, we can just copy it
            return NewEvent()
                .withAttributes(attributes.GetValues(new HashSet<string>() { ID.Key, TIMESTAMP.Key }))
                .withData(data.Value, data.Length);
        }

        // Helper functions

        public bool isActivity(string activityQuery)
        {
            return Activity.Equals(activityQuery);
        }

        public bool isActivityCategory(string activityCategoryQuery)
        {
            // For "a::b::c" this gives "a". With no separator, the whole activity is compared.
            return Activity.Split(DOUBLE_COLON, 2, StringSplitOptions.None)[0].Equals(activityCategoryQuery);
        }

        public bool isActivitySubCategory(string activityTypeQuery)
        {
            // Throws IndexOutOfRangeException when the activity has no "::" separator.
            return Activity.Split(DOUBLE_COLON, 3, StringSplitOptions.None)[1].Equals(activityTypeQuery);
        }

        public bool isActivityAction(string activityActionQuery)
        {
            // Needs at least two separators; with exactly two, the third part is the remainder, so
            // "a::b::c::d" gives "c::d".
            return Activity.Split(DOUBLE_COLON, 3, StringSplitOptions.None)[2].Equals(activityActionQuery);
        }
    }
}
