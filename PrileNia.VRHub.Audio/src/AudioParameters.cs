/*
 * Loose name-to-value bag; setting a name again overwrites its value.
 */
using System;
using System.Collections.Generic;

namespace PrileNia.VRHub.Audio
{
    public class AudioParameters
    {
        private Dictionary<String, Object> parameters = new Dictionary<String, Object>();

        public void SetParameter(String name, Object value)
        {
            parameters[name] = value;
        }

        public T GetParameter<T>(String name, T defaultValue = default(T))
        {
            Object parameterValue;
            // A missing or null value yields defaultValue; otherwise the cast throws
            // InvalidCastException unless the object is a T, so a boxed int cannot be read as
            // long.
            return parameters.TryGetValue(name, out parameterValue) && parameterValue != null ? (T) parameterValue : defaultValue;
        }
    }
}
