/*
 * Time source read in microseconds that can also sleep uninterruptibly for microseconds.
 */
namespace PrileNia.VRHub.Client.Utilities.RateLimiter
{
	public interface ISleepingStopwatch
	{
		long ReadMicros();

		void SleepMicrosUninterruptibly(long micros);
	}
}
