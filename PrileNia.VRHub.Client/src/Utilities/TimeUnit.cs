/*
 * Time units listed in ascending order from nanoseconds up to days.
 */
namespace PrileNia.VRHub.Client.Utilities
{
	public enum TimeUnit
	{
		Nanoseconds,
		Microseconds,
		Milliseconds,
		Seconds,
		Minutes,
		Hours,
		Days
	}
}
