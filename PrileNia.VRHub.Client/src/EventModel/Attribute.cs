/*
 * Describes one typed entry of an attribute map: a string key, the System.Type used when
 * converting the stored string, a description and a value to fall back on. Instances hold no data
 * themselves. Attributes.Get uses them to look up, convert and default a value.
 */
using PrileNia.VRHub.Client.Utilities;
using PrileNia.VRHub.Client.Utilities.Collections;
using System;
using System.Collections.Generic;

namespace PrileNia.VRHub.Client.EventModel
{
    public class Attribute<T>
    {
        private System.Type type;
        private string key;
        private string description;
        private T defaultValue;

        public Attribute(System.Type type, string key, string description, T defaultValue)
        {
            this.type = type;
            this.key = key;
            this.description = description;
            this.defaultValue = defaultValue;
        }

        public System.Type Type
        {
            get { return type; }
        }

        public string Key
        {
            get { return key; }
        }

        public string Description
        {
            get { return description; }
        }

        public T DefaultValue
        {
            get { return defaultValue; }
        }

        // Generated
        public override bool Equals(object obj)
        {
            if (!(obj is Attribute<T>))
            {
                return false;
            }

            Attribute<T> other = (Attribute<T>)obj;
            // Equality and the hash use only the key, so two descriptors with the same key but
            // different types or defaults count as equal.
            return key == other.key;
        }

        // Generated
        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = -603996584;
                hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(key);
                return hashCode;
            }
        }
    }
}
