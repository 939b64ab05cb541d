using System;
using System.Collections.Generic;

namespace PrileNia.VRHub.Audio
{
    public class AudioParameters
    {
        private Dictionary<String, Object> parameters = new Dictionary<String, Object>();

        public void SetParameter(String name, Object value)
        {
            parameters.Add(name, value);
        }

        public T GetParameter<T>(String name, T defaultValue = default(T))
        {
            T parameterValue = (T) parameters[name];
            return parameterValue == null ? defaultValue : parameterValue;
        }
    }
}
