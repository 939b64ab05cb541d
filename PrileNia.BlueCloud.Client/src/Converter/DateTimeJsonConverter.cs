/*
 * Newtonsoft.Json converter that reads DateTime values from round-trip ("o") strings and writes
 * them as invariant-culture text with milliseconds and no offset or time zone suffix.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace PrileNia.BlueCloud.Client.Converter
{
  public class DateTimeJsonConverter : JsonConverter
  {
    public override bool CanConvert(Type objectType)
    {
      return true;
    }
    
    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
      // The token's value is cast to string and must match the "o" pattern exactly under the
      // invariant culture.
      return DateTime.ParseExact((string) reader.Value, "o", CultureInfo.InvariantCulture, DateTimeStyles.None);
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
      var dateTime = (DateTime) value;
      writer.WriteValue(dateTime.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture));
    }
  }
}
