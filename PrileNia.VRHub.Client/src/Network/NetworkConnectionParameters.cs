using System.Collections.Generic;
using PrileNia.VRHub.Client.Utilities;

namespace PrileNia.VRHub.Client.Network
{
	/// <summary>
	/// The connection parameters of a client instance as strings (AES keys, secretId,
	/// authorization, serverName, ...), read typed. A key whose value is null counts as missing.
	/// </summary>
	public class NetworkConnectionParameters
	{
		private static readonly TypeConverter typeConverter = new BasicTypeConverter();

		private readonly Dictionary<string, string> parameters;

		public NetworkConnectionParameters(IDictionary<string, string> parameters)
		{
			this.parameters = new Dictionary<string, string>(parameters);
		}

		public bool Contains(string key)
		{
			string value;
			return parameters.TryGetValue(key, out value) && value != null;
		}

		/// <summary>
		/// The value converted to T; throws KeyNotFoundException when the key is missing.
		/// </summary>
		public T Get<T>(string key)
		{
			if (!Contains(key))
			{
				throw new KeyNotFoundException("Connection parameter missing: " + key);
			}
			return typeConverter.Convert<T>(parameters[key], typeof(T));
		}

		/// <summary>
		/// The value converted to T, or defaultValue when the key is missing.
		/// </summary>
		public T Get<T>(string key, T defaultValue)
		{
			return Contains(key) ? Get<T>(key) : defaultValue;
		}
	}
}
