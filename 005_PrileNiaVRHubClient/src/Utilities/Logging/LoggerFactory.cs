namespace PrileNia.VRHub.Client.Utilities.Logging
{
    /// <summary>
    /// Static entry point for loggers. The loggers write to the console and let messages of
    /// level INFO and more severe through.
    /// </summary>
    public static class LoggerFactory
    {
        private const LogLevel DEFAULT_LOG_LEVEL = LogLevel.INFO;

        public static ILogger GetLogger()
        {
            return new ConsoleLogger(DEFAULT_LOG_LEVEL);
        }
    }
}
