using System;
using System.Text;

namespace PrileNia.VRHub.Client.Utilities
{
    /// <summary>
    /// String helpers: name=value pairs for the ToString methods, UTF-8 text encoding and a guard
    /// for empty values.
    /// </summary>
    public static class StringUtil
    {
        /// <summary>
        /// Appends "name=value" and returns the builder for chaining. A null value appends nothing
        /// after the '='.
        /// </summary>
        public static StringBuilder Append<T>(StringBuilder builder, string name, T value)
        {
            return builder.Append(name).Append("=").Append(value);
        }

        /// <summary>
        /// Runs the action only when the value is neither null nor empty.
        /// </summary>
        public static void IfNotNullOrEmpty(string value, Action<string> action)
        {
            if (!string.IsNullOrEmpty(value))
            {
                action(value);
            }
        }

        /// <summary>
        /// True for null and for the empty string.
        /// </summary>
        public static bool IsEmpty(string value)
        {
            return string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// The text encoded as UTF-8.
        /// </summary>
        public static byte[] GetBytes(string value)
        {
            return Encoding.UTF8.GetBytes(value);
        }

        /// <summary>
        /// The UTF-8 bytes decoded as text.
        /// </summary>
        public static string GetString(byte[] value)
        {
            return Encoding.UTF8.GetString(value);
        }

        /// <summary>
        /// Runs the action on the builder only when the condition holds, and returns the builder.
        /// </summary>
        public static StringBuilder Append(StringBuilder builder, bool condition, Action<StringBuilder> action)
        {
            if (condition)
            {
                action(builder);
            }
            return builder;
        }
    }
}
