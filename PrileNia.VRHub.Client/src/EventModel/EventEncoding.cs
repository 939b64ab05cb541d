using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using PrileNia.VRHub.Client.Utilities;

namespace PrileNia.VRHub.Client.EventModel
{
	/// <summary>
	/// How an event travels on a stream, the same for the client and the hub: a 4-byte big-endian
	/// length, that many bytes of the attributes as a UTF-8 JSON object, then the data, as many
	/// bytes as its dataLength attribute says.
	/// </summary>
	public static class EventEncoding
	{
		public static void Write(Stream stream, Event evt)
		{
			byte[] attributes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(evt.Attributes.Values));
			byte[] length = BitConverter.GetBytes(attributes.Length);
			if (BitConverter.IsLittleEndian)
			{
				Array.Reverse(length);
			}
			stream.Write(length, 0, length.Length);
			stream.Write(attributes, 0, attributes.Length);
			if (evt.HasData)
			{
				stream.Write(evt.Data.Value, 0, evt.DataLength);
			}
		}

		/// <summary>
		/// The next event, or null when the stream ends before one begins.
		/// </summary>
		public static Event Read(Stream stream)
		{
			byte[] length = ReadExactly(stream, 4);
			if (length == null)
			{
				return null;
			}
			if (BitConverter.IsLittleEndian)
			{
				Array.Reverse(length);
			}
			byte[] attributes = ReadExactly(stream, BitConverter.ToInt32(length, 0)) ?? throw new EndOfStreamException();
			Dictionary<string, string> values = JsonConvert.DeserializeObject<Dictionary<string, string>>(Encoding.UTF8.GetString(attributes));
			Event.Builder builder = Event.NewEvent().withAttributes(values);
			string dataLength;
			if (values.TryGetValue(Event.DATA_LENGTH.Key, out dataLength) && int.Parse(dataLength) > 0)
			{
				builder.withData(ReadExactly(stream, int.Parse(dataLength)) ?? throw new EndOfStreamException());
			}
			return builder.Build();
		}

		/// <summary>
		/// The next count bytes; null when the stream ends before them.
		/// </summary>
		private static byte[] ReadExactly(Stream stream, int count)
		{
			byte[] buffer = new byte[count];
			if (StreamUtil.Read(stream, buffer, 0, count) == -1)
			{
				return null;
			}
			return buffer;
		}
	}
}
