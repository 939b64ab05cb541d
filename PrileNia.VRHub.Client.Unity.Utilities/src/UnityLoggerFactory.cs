/*
 * Routes the client's logging interface to the Unity console. UnityLoggerFactory holds a settable
 * threshold and passes it to each UnityLogger it creates. Each logger keeps its own copy and
 * checks it before every write. Messages go to Debug.Log, LogWarning or LogError by level, and an
 * exception is sent afterwards through Debug.LogException as a separate entry.
 */
using PrileNia.VRHub.Client.Utilities.Logging;
using UnityEngine;

namespace PrileNia.VRHub.Client.Unity.Utilities.Logging
{
    public class UnityLoggerFactory : ILoggerFactory
    {
        /// <summary>
        /// Threshold given to loggers until LogLevel is set.
        /// </summary>
        private LogLevel logLevel = LogLevel.INFO;

        public UnityLoggerFactory()
        {

        }

        /// <summary>
        /// Changing this affects only loggers created afterwards, because existing loggers keep the
        /// value they were given.
        /// </summary>
        public LogLevel LogLevel
        {
            get => logLevel;
            set => logLevel = value;

        }

        public ILogger GetLogger()
        {
            // LogLevel is an enum, so the logger gets a copy of the current threshold, not a link
            // back to this factory.
            return new UnityLogger(logLevel);
        }
    }

    public class UnityLogger : ILogger
    {

        /// <summary>
        /// Fixed for the logger's lifetime, since nothing here changes it after construction.
        /// </summary>
        private LogLevel logLevel;

        /// <summary>
        /// Internal, so code outside this assembly gets loggers only through the factory.
        /// </summary>
        internal UnityLogger(LogLevel logLevel)
        {
            this.logLevel = logLevel;
        }

        public bool IsDebugEnabled()
        {
            // A message passes when its level is the threshold or more severe (LogLevel runs from
            // most to least severe), so each check depends on the enum values keeping that order.
            return logLevel >= LogLevel.DEBUG;
        }

        public bool IsErrorEnabled()
        {
            return logLevel >= LogLevel.ERROR;
        }

        public bool IsInfoEnabled()
        {
            return logLevel >= LogLevel.INFO;
        }

        public bool IsTraceEnabled()
        {
            return logLevel >= LogLevel.TRACE;
        }

        public bool IsWarnEnabled()
        {
            return logLevel >= LogLevel.WARN;
        }

        public void Debug(string msg)
        {
            if (IsDebugEnabled())
            {
                UnityEngine.Debug.Log(msg);
            }
        }

        /// <summary>
        /// Formatting happens only inside the check, so a disabled level skips string.Format, and a
        /// malformed format string throws FormatException only when the level is enabled.
        /// </summary>
        public void Debug(string format, params object[] arguments)
        {
            if (IsDebugEnabled())
            {
                UnityEngine.Debug.Log(string.Format(format, arguments));
            }
        }

        /// <summary>
        /// The message and the exception become two console entries, message first;
        /// Debug.LogException shows the exception as an error entry even at debug level.
        /// </summary>
        public void Debug(string msg, System.Exception e)
        {
            if (IsDebugEnabled())
            {
                UnityEngine.Debug.Log(msg);
                UnityEngine.Debug.LogException(e);
            }
        }

        public void Error(string msg)
        {
            if (IsErrorEnabled())
            {
                UnityEngine.Debug.LogError(msg);
            }
        }

        public void Error(string format, params object[] arguments)
        {
            if (IsErrorEnabled())
            {
                UnityEngine.Debug.LogError(string.Format(format, arguments));
            }
        }

        public void Error(string msg, System.Exception e)
        {
            if (IsErrorEnabled())
            {
                UnityEngine.Debug.LogError(msg);
                UnityEngine.Debug.LogException(e);
            }
        }

        public void Info(string msg)
        {
            if (IsInfoEnabled())
            {
                UnityEngine.Debug.Log(msg);
            }
        }

        public void Info(string format, params object[] arguments)
        {
            if (IsInfoEnabled())
            {
                UnityEngine.Debug.Log(string.Format(format, arguments));
            }
        }

        /// <summary>
        /// Same pattern as Debug: the message is a normal log entry, and the exception follows as
        /// its own entry.
        /// </summary>
        public void Info(string msg, System.Exception e)
        {
            if (IsInfoEnabled())
            {
                UnityEngine.Debug.Log(msg);
                UnityEngine.Debug.LogException(e);
            }
        }

        public void Trace(string msg)
        {
        }

        public void Trace(string format, params object[] arguments)
        {
        }

        public void Trace(string msg, System.Exception e)
        {
        }

        public void Warn(string msg)
        {
            if (IsWarnEnabled())
            {
                UnityEngine.Debug.LogWarning(msg);
            }
        }

        public void Warn(string format, params object[] arguments)
        {
            if (IsWarnEnabled())
            {
                UnityEngine.Debug.LogWarning(string.Format(format, arguments));
            }
        }

        /// <summary>
        /// The message is a warning entry, but the exception after it goes through LogException, as
        /// at the other levels.
        /// </summary>
        public void Warn(string msg, System.Exception e)
        {
            if (IsWarnEnabled())
            {
                UnityEngine.Debug.LogWarning(msg);
                UnityEngine.Debug.LogException(e);
            }
        }
    }
}
