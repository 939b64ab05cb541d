/*
 * Holds an event's attributes as raw string pairs and reads them back through typed Attribute
 * descriptors. A Builder collects the pairs, and Build hands its dictionary to the new object. Get
 * looks a key up, converts a found string to the descriptor's type with BasicTypeConverter, and
 * otherwise returns the descriptor's default. GetValues copies the map without chosen keys, which
 * Event.toBuilder uses to drop id and timestamp.
 */
using PrileNia.VRHub.Client.Utilities;
using PrileNia.VRHub.Client.Utilities.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PrileNia.VRHub.Client.EventModel
{
    public class Attributes
    {
        private Dictionary<string, string> values = new Dictionary<string, string>();

        private TypeConverter typeConverter = new BasicTypeConverter();

        private Attributes(Builder builder)
        {
            // The builder's dictionary is taken as is, not copied, so later withValue calls on the
            // same builder also change this object.
            values = builder.values;
        }

        public Dictionary<string, string> Values
        {
            get { return values; }
        }

        public bool Contains<T>(Attribute<T> attribute)
        {
            return values.ContainsKey(attribute.Key);
        }

        public void Require<T>(Attribute<T> attribute)
        {
            if (!values.ContainsKey(attribute.Key))
            {
                throw new ArgumentException("Missing attribute '" + attribute.Key + "'");
            }
        }

        public T Get<T>(Attribute<T> attribute)
        {
            string? attributeValue = CollectionUtil.GetValueOrDefault<string, string>(values, attribute.Key, null);
            // A missing key never reaches the converter: for an Attribute<int> created without a
            // default, an absent key yields 0 from default(T).
            if (attributeValue != null)
            {
                return typeConverter.Convert<T>(attributeValue, attribute.Type);
            }
            return attribute.DefaultValue;
        }

        /// <summary>
        /// Returns a new dictionary, so callers may change it without touching this object.
        /// </summary>
        public Dictionary<string, string> GetValues(HashSet<string> ignoreAttributeKeys)
        {
            Dictionary<string, string> attributes = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> value in values)
            {
                if (!ignoreAttributeKeys.Contains(value.Key))
                {
                    attributes.Add(value.Key, value.Value);
                }
            }
            return attributes;
        }

        // Helper functions
        public static Attribute<T> CreateAttribute<T>(System.Type type, string key, string description)
        {
            // default(T) is null for reference types and zero for numbers.
            return new Attribute<T>(type, key, description, default(T)!);
        }

        public static Attribute<T> CreateAttribute<T>(System.Type type, string key, string description, T defaultValue)
        {
            return new Attribute<T>(type, key, description, defaultValue);
        }

        // Builder
        public static Builder NewAttributes()
        {
            return new Builder();
        }

        public class Builder
        {
            internal Dictionary<string, string> values = new Dictionary<string, string>();

            internal Builder()
            {
            }

            public Builder withValue(string key, string value)
            {
                // The indexer overwrites, so the last value given for a key wins; withValues
                // merges the same way.
                values[key] = value;
                return this;
            }

            public Builder withValues(Dictionary<string, string> values)
            {
                foreach (KeyValuePair<string, string> entry in values)
                {
                    this.values[entry.Key] = entry.Value;
                }
                return this;
            }

            public Attributes Build()
            {
                return new Attributes(this);
            }
        }
    }
}
