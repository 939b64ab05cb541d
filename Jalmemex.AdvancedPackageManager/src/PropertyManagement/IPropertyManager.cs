/*
 * Typed reading and writing of named properties, with defaults, conversion of a value string into
 * a typed result, and bulk addition of string properties.
 */
using System.Collections.Generic;

namespace Jalmemex.AdvancedPackageManager.PropertyManagement
{
    public interface IPropertyManager
    {
        T GetProperty<T>(string name);
        T GetPropertyOrDefault<T>(string name, T defaultValue);
        void SetProperty<T>(string name, T value);
        T ResolvePropertyValue<T>(string value);
        void AddProperties(Dictionary<string, string> properties);
    }
}
