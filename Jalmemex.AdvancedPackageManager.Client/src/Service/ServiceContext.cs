/*
 * Keeps named attributes as strings, converting values to string in SetAttribute and back to the
 * requested type in GetAttribute through one BasicTypeConverter. The builder carries no data, so
 * every context starts with no attributes.
 */
using System;
using System.Collections.Generic;
using Jalmemex.AdvancedPackageManager.Utilities;
using Jalmemex.AdvancedPackageManager.Utilities.Collections;

namespace Jalmemex.AdvancedPackageManager.Client.Service
{
    public class ServiceContext
    {
        private ITypeConverter typeConverter = new BasicTypeConverter();
        private Dictionary<string, string> attributes = new Dictionary<string, string>();

        public ServiceContext(Builder builder)
        {}

        public Boolean ContainsAttribute(string attributeName)
        {
            return attributes.ContainsKey(attributeName);
        }

        public void RequireAttribute(string attributeName)
        {
            if (!attributes.ContainsKey(attributeName))
            {
                throw new ArgumentException("Missing attribute '" + attributeName + "'");
            }
        }

        public T GetAttribute<T>(string attributeName)
        {
            // Uses default(T) as the fallback, so a missing bool attribute reads as false and a
            // missing reference type as null.
            return this.GetAttribute(attributeName, default(T));
        }

        public T GetAttribute<T>(string attributeName, T defaultValue)
        {
            String attributeValue = attributes.GetValueOrDefault(attributeName, null);
            // A value counts as missing only when the lookup yields null, and then defaultValue is
            // returned without any conversion.
            if (attributeValue != null)
            {
                return typeConverter.Convert<T>(attributeValue, typeof(T));
            }

            return defaultValue;
        }

        public void SetAttribute<T>(string attributeName, T value)
        {
            // Overwrites any earlier value for the same name instead of throwing.
            attributes[attributeName] = typeConverter.Convert<string>(value, typeof(string));
        }

        public static Builder NewServiceContext()
        {
            return new Builder();
        }

        public class Builder
        {
            internal Builder()
            {}

            public ServiceContext Build()
            {
                return new ServiceContext(this);
            }
        }
    }
}
