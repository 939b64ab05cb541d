namespace PrileNia.VRHub.Client.Utilities.Logging
{
    /// <summary>
    /// Static entry point for loggers. Without a factory set, the loggers write to the console and
    /// let messages of level INFO and more severe through.
    /// </summary>
    public static class LoggerFactory
    {
        private const LogLevel DEFAULT_LOG_LEVEL = LogLevel.INFO;

        private static ILoggerFactory loggerFactory;

        /// <summary>
        /// Hands loggers over to the given factory (e.g. Unity's); null goes back to the console.
        /// Callers keep their loggers in static fields, so call this at start-up, before any client
        /// class is used: loggers obtained earlier keep writing where they did.
        /// </summary>
        public static void SetLoggerFactory(ILoggerFactory factory)
        {
            loggerFactory = factory;
        }

        public static ILogger GetLogger()
        {
            return loggerFactory != null ? loggerFactory.GetLogger() : new ConsoleLogger(DEFAULT_LOG_LEVEL);
        }
    }
}
