using System;

namespace PrileNia.VRHub.Client.Utilities
{
    public static class DateTimeUtil
    {
        /// <summary>
        /// Milliseconds since the Unix epoch, UTC.
        /// </summary>
        public static long NowEpoch()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }
    }
}
