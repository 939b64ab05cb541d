/*
 * Turns a value into a requested type by trying, in order: null, a value that already has the
 * type, string, Guid, enum, and finally Convert.ChangeType, all with the invariant culture.
 * CanConvert makes the same checks by type alone and does not try to parse the value.
 */
using System;
using System.Globalization;

namespace PrileNia.VRHub.Client.Utilities
{
    /// <summary>
    /// Converts between strings and the simple types attributes are stored and read as (string,
    /// bool, numbers, Guid, enums), with the invariant culture. Null converts to default(T).
    /// </summary>
    public class BasicTypeConverter : TypeConverter
    {
        public bool CanConvert<T>(object value, Type toType)
        {
            // Null and values that already have the type always succeed, and any value can become
            // a string.
            if (value == null || toType.IsInstanceOfType(value) || toType == typeof(string))
            {
                return true;
            }

            if (value is string)
            {
                return toType == typeof(Guid) || toType.IsEnum || typeof(IConvertible).IsAssignableFrom(toType);
            }

            return value is IConvertible && typeof(IConvertible).IsAssignableFrom(toType);
        }

        public T Convert<T>(object value, Type toType)
        {
            if (value == null)
            {
                return default(T);
            }

            if (toType.IsInstanceOfType(value))
            {
                return (T)value;
            }

            if (toType == typeof(string))
            {
                return (T)(object)System.Convert.ToString(value, CultureInfo.InvariantCulture);
            }

            if (toType == typeof(Guid))
            {
                return (T)(object)Guid.Parse(value.ToString());
            }

            if (toType.IsEnum)
            {
                // Enum names match ignoring case, so "red" parses as a member named Red; a numeric
                // string parses as the underlying value.
                return (T)Enum.Parse(toType, value.ToString(), true);
            }

            // With the invariant culture, "1.5" becomes the double 1.5 whatever the machine
            // locale; text that does not parse throws.
            return (T)System.Convert.ChangeType(value, toType, CultureInfo.InvariantCulture);
        }
    }
}
