/*
 * Converter contract: test whether a value can become a target type, and convert it.
 */
using System;

namespace PrileNia.VRHub.Client.Utilities
{
	public interface TypeConverter
	{
		bool CanConvert<T>(object value, Type toType);

		T Convert<T>(object value, Type toType);
	}
}
