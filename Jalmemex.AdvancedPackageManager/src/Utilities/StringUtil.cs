/*
 * Extension helpers that write name=value text into a StringBuilder and return the builder so
 * calls can chain.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Jalmemex.AdvancedPackageManager.Utilities
{
    /// <summary>
    /// Helpers for the ToString methods of the model: name=value pairs and conditional parts.
    /// </summary>
    public static class StringUtil
    {
        public static StringBuilder Append<T>(this StringBuilder builder, string name, T value)
        {
            // An unconstrained T goes to Append(object), which appends nothing for null, so a null
            // value gives Name=.
            return builder.Append(name).Append("=").Append(value);
        }

        public static StringBuilder Append(this StringBuilder builder, bool condition, Action<StringBuilder> append)
        {
            if (condition)
            {
                append(builder);
            }
            return builder;
        }

        public static string ToPrettyString(this Dictionary<string, string> dictionary)
        {
            if (dictionary == null)
            {
                return "null";
            }

            // A comma is added once anything follows the opening brace, giving {a=1,b=2}, or {}
            // for an empty dictionary; order follows the dictionary's enumeration.
            StringBuilder builder = new StringBuilder("{");
            foreach (KeyValuePair<string, string> pair in dictionary)
            {
                if (builder.Length > 1)
                {
                    builder.Append(",");
                }
                Append(builder, pair.Key, pair.Value);
            }
            return builder.Append("}").ToString();
        }

        public static bool IsEmpty(string value)
        {
            return string.IsNullOrEmpty(value);
        }
    }
}
