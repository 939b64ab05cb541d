using System;
using System.Globalization;

namespace Jalmemex.AdvancedPackageManager.Utilities
{
    /// <summary>
    /// Converts between strings and the simple types properties and attributes are read as, with
    /// the invariant culture; null stays null.
    /// </summary>
    public class BasicTypeConverter : ITypeConverter
    {
        public bool CanConvert<T>(object value, Type toType)
        {
            return value == null || toType.IsInstanceOfType(value) || value is IConvertible;
        }

        public T Convert<T>(object value, Type toType)
        {
            if (value == null || toType.IsInstanceOfType(value))
            {
                return (T)value;
            }
            if (toType == typeof(string))
            {
                return (T)(object)System.Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            return (T)System.Convert.ChangeType(value, toType, CultureInfo.InvariantCulture);
        }
    }
}
