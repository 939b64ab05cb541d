using System.Collections.Generic;

namespace PrileNia.VRHub.Client.Utilities.Collections
{
    public static class CollectionUtil
    {
        /// <summary>
        /// The value stored under the key, or the given default when the key is missing.
        /// </summary>
        public static TValue GetValueOrDefault<TKey, TValue>(Dictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
        {
            TValue value;
            return dictionary.TryGetValue(key, out value) ? value : defaultValue;
        }

        /// <summary>
        /// Copies every entry of otherDictionary into dictionary; on a duplicate key the value from
        /// otherDictionary wins.
        /// </summary>
        public static void AddAll<TKey, TValue>(IDictionary<TKey, TValue> dictionary, IDictionary<TKey, TValue> otherDictionary)
        {
            foreach (KeyValuePair<TKey, TValue> entry in otherDictionary)
            {
                dictionary[entry.Key] = entry.Value;
            }
        }
    }
}
