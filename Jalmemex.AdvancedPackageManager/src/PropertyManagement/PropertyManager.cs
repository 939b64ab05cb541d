/*
 * Stores named properties as strings and expands ${name} references inside them when they are
 * read. The result is then converted to the requested type through BasicTypeConverter. SetProperty
 * converts values to strings as they are stored, but references are expanded only at read time. A
 * property therefore reflects later changes to the properties it refers to.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Jalmemex.AdvancedPackageManager.Utilities;
using Jalmemex.AdvancedPackageManager.Utilities.Collections;

using Newtonsoft.Json.Linq;

namespace Jalmemex.AdvancedPackageManager.PropertyManagement
{
    public class PropertyManager : IPropertyManager
    {
        /// <summary>
        /// Only names made of letters, digits, underscores and dots are recognised; other ${...}
        /// text is left as is.
        /// </summary>
        private static readonly Regex PROPERTY_VARIABLE_REGEX = new Regex(@"(\$\{[a-zA-Z0-9_\.]+\})");

        private readonly ITypeConverter typeConverter = new BasicTypeConverter();
        private readonly Dictionary<string, string> properties = new Dictionary<string, string>();

        public PropertyManager()
        {
        }

        public T GetProperty<T>(string name)
        {
            // The indexer throws KeyNotFoundException when the name is unknown. Each read starts
            // with a fresh map of expanded references.
            return typeConverter.Convert<T>(ResolvePropertyValue(properties[name], new Dictionary<string, string>()), typeof(T));
        }

        public T GetPropertyOrDefault<T>(string name, T defaultValue)
        {
            if (properties.ContainsKey(name))
            {
                return GetProperty<T>(name);
            }
            return defaultValue;
        }

        public void SetProperty<T>(string name, T value)
        {
            properties[name] = typeConverter.Convert<string>(value, typeof(string));
        }

        public T ResolvePropertyValue<T>(string value)
        {
            return typeConverter.Convert<T>(ResolvePropertyValue(value, new Dictionary<string, string>()), typeof(T));
        }

        private string ResolvePropertyValue(string propertyValue, Dictionary<string, string> resolvedProperties)
        {
            Match propertyValueMatch = PROPERTY_VARIABLE_REGEX.Match(propertyValue);
            while (propertyValueMatch.Success)
            {
                string propertyVariable = propertyValueMatch.Groups[1].Value;
                // Strips the leading "${" and the trailing "}", for example "${a.b}" (length 6)
                // gives Substring(2, 3) = "a.b".
                string propertyKey = propertyVariable.Substring(2, propertyVariable.Length - 3);
                if (resolvedProperties.ContainsKey(propertyKey))
                {
                    propertyValue = propertyValue.Replace(propertyVariable, resolvedProperties[propertyKey]);
                }
                else
                {
                    // Mapping the key to its own placeholder before recursing stops cycles. With
                    // a="${b}" and b="${a}", reading a expands b, then a, then finds b already
                    // mapped to "${b}", so the result is "${b}".
                    resolvedProperties[propertyKey] = propertyVariable;
                    // A reference to a property that was never set throws KeyNotFoundException.
                    string resolvedValue = ResolvePropertyValue(properties[propertyKey], resolvedProperties);
                    propertyValue = propertyValue.Replace(propertyVariable, resolvedValue);
                    resolvedProperties[propertyKey] = resolvedValue;
                }
                propertyValueMatch = propertyValueMatch.NextMatch();
            }

            return propertyValue;
        }

        public void AddProperties(Dictionary<string, string> properties)
        {
            foreach (KeyValuePair<String, String> pair in properties)
            {
                // Add throws ArgumentException on an existing name; pairs added before it stay
                // added.
                this.properties.Add(pair.Key, pair.Value);
            }
        }
    }
}
