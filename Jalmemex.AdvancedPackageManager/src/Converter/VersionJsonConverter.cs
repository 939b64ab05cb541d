/*
 * Lets Newtonsoft.Json read and write Version and Platform as their short strings, such as
 * "1.2.3-45-beta" or "windows-amd64", rather than as objects. On reading, each converter casts the
 * token value to a string and hands it to the model's FromStringShortFormat; on writing, it emits
 * ToStringShortFormat.
 */
using System;
using Jalmemex.AdvancedPackageManager.Model;
using Newtonsoft.Json;

namespace Jalmemex.AdvancedPackageManager.Converter
{
    public class VersionJsonConverter : JsonConverter
    {
        /// <summary>
        /// Returns true for any type; the JsonConverter attribute on Version names this class.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return true;
        }

        public override object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer)
        {
            // The JSON token must be a string; a number token arrives boxed as a number and makes
            // this cast throw InvalidCastException.
            String versionString = (String) reader.Value;

            return Model.Version.FromStringShortFormat(versionString);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            Model.Version version = (Model.Version) value;

            writer.WriteValue(version.ToStringShortFormat());
        }
    }

    public class PlatformJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return true;
        }

        public override object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer)
        {
            String platformString = (String) reader.Value;

            return Platform.FromStringShortFormat(platformString);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            Platform platform = (Platform) value;

            writer.WriteValue(platform.ToStringShortFormat());
        }
    }
}
