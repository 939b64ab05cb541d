/*
 * Checks whether a value can be converted to a type, and converts it.
 */
using System;

namespace Jalmemex.AdvancedPackageManager.Utilities
{
    public interface ITypeConverter
    {
        bool CanConvert<T>(object value, Type toType);
        T Convert<T>(Object value, Type toType);
    }
}
