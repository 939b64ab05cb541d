/*
 * Extension helpers for dictionaries and NameValueCollection. AddAll and AddOrUpdateAll change the
 * target dictionary in place and return it, so calls can be chained. AddAll fails on a key that is
 * already present, while AddOrUpdateAll lets the other dictionary's value win.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Jalmemex.AdvancedPackageManager.Utilities.Collections
{
    public static class CollectionUtil
    {
        public static TValue GetValueOrDefault<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue = default(TValue))
        {
            TValue val;
            // TryGetValue throws ArgumentNullException for a null key; a missing key returns
            // defaultValue, which is the type's default unless given.
            return dictionary.TryGetValue(key, out val) ? val : defaultValue;
        }

        public static IDictionary<string, string> ToDictionary(this NameValueCollection collection)
        {
            IDictionary<string, string> dictionary = new Dictionary<string, string>();
            // For a key stored under several values, the indexer gives them joined with commas.
            // Values stored without a name (a null key) can't be held and are left out.
            foreach (string key in collection.AllKeys)
            {
                if (key != null)
                {
                    dictionary.Add(key, collection[key]);
                }
            }
            return dictionary;
        }

        public static IDictionary<TKey, TValue> AddAll<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IDictionary<TKey, TValue> otherDictionary)
        {
            foreach (TKey key in otherDictionary.Keys)
            {
                // Add throws ArgumentException on a key already present; keys copied before it
                // stay in the target.
                dictionary.Add(key, otherDictionary[key]); 
            }
            return dictionary;
        }

        public static IDictionary<TKey, TValue> AddOrUpdateAll<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IDictionary<TKey, TValue> otherDictionary)
        {
            foreach (TKey key in otherDictionary.Keys)
            {
                // Overwrites existing keys, so for shared keys the other dictionary's value wins.
                dictionary[key] = otherDictionary[key];
            }
            return dictionary;
        }
    }
}
