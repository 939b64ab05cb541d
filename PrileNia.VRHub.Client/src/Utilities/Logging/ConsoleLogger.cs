/*
 * Filters messages by severity and prints the ones that pass to standard error. Every public level
 * method calls LogMessage or LogFormat, and both check IsEnabled before building any text and then
 * hand the line to Write. The only state is the threshold, fixed at construction.
 */
using System;

namespace PrileNia.VRHub.Client.Utilities.Logging
{
    /// <summary>
    /// Writes each message as one line "time LEVEL message" to the standard error stream. A
    /// message passes when its level is at most as verbose as the threshold (LogLevel runs from
    /// most to least severe).
    /// </summary>
    internal class ConsoleLogger : ILogger
    {
        /// <summary>
        /// Least severe level still printed; no member changes it after the constructor.
        /// </summary>
        private readonly LogLevel logLevel;

        internal ConsoleLogger(LogLevel logLevel)
        {
            this.logLevel = logLevel;
        }

        public bool IsDebugEnabled()
        {
            return IsEnabled(LogLevel.DEBUG);
        }

        public bool IsErrorEnabled()
        {
            return IsEnabled(LogLevel.ERROR);
        }

        public bool IsInfoEnabled()
        {
            return IsEnabled(LogLevel.INFO);
        }

        public bool IsTraceEnabled()
        {
            return IsEnabled(LogLevel.TRACE);
        }

        public bool IsWarnEnabled()
        {
            return IsEnabled(LogLevel.WARN);
        }

        public void Debug(string msg)
        {
            LogMessage(LogLevel.DEBUG, msg, null);
        }

        public void Debug(string format, params object[] arguments)
        {
            LogFormat(LogLevel.DEBUG, format, arguments);
        }

        public void Debug(string msg, Exception e)
        {
            LogMessage(LogLevel.DEBUG, msg, e);
        }

        public void Error(string msg)
        {
            LogMessage(LogLevel.ERROR, msg, null);
        }

        public void Error(string format, params object[] arguments)
        {
            LogFormat(LogLevel.ERROR, format, arguments);
        }

        public void Error(string msg, Exception e)
        {
            LogMessage(LogLevel.ERROR, msg, e);
        }

        public void Info(string msg)
        {
            LogMessage(LogLevel.INFO, msg, null);
        }

        public void Info(string format, params object[] arguments)
        {
            LogFormat(LogLevel.INFO, format, arguments);
        }

        public void Info(string msg, Exception e)
        {
            LogMessage(LogLevel.INFO, msg, e);
        }

        public void Trace(string msg)
        {
            LogMessage(LogLevel.TRACE, msg, null);
        }

        public void Trace(string format, params object[] arguments)
        {
            LogFormat(LogLevel.TRACE, format, arguments);
        }

        public void Trace(string msg, Exception e)
        {
            LogMessage(LogLevel.TRACE, msg, e);
        }

        public void Warn(string msg)
        {
            LogMessage(LogLevel.WARN, msg, null);
        }

        public void Warn(string format, params object[] arguments)
        {
            LogFormat(LogLevel.WARN, format, arguments);
        }

        public void Warn(string msg, Exception e)
        {
            LogMessage(LogLevel.WARN, msg, e);
        }

        private bool IsEnabled(LogLevel level)
        {
            // Relies on LogLevel's declared order. Example: with the threshold at INFO, ERROR,
            // WARN and INFO pass, and DEBUG and TRACE are dropped because they compare greater.
            return level <= logLevel;
        }

        private void LogFormat(LogLevel level, string format, object[] arguments)
        {
            // The format is applied only when the level is enabled.
            if (IsEnabled(level))
            {
                // string.Format throws FormatException when the format names a placeholder index
                // that has no argument, so a bad format fails only at enabled levels.
                Write(level, string.Format(format, arguments));
            }
        }

        private void LogMessage(LogLevel level, string msg, Exception e)
        {
            if (IsEnabled(level))
            {
                // The exception goes on the next line through its ToString, which includes type,
                // message and stack trace. A null msg with an exception concatenates as empty
                // text.
                Write(level, e == null ? msg : msg + Environment.NewLine + e);
            }
        }

        private void Write(LogLevel level, string msg)
        {
            // Uses local time, not UTC, with millisecond precision. The level is printed as its
            // enum name.
            Console.Error.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " " + msg);
        }
    }
}
