// Plain stand-in for the Unity engine (not the engine): only the members the launcher scripts use.
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error,
        Warning,
        Log,
        Exception
    }

    /// <summary>
    /// Writes nothing itself: each message is raised through <see cref="Logged"/>, from the thread
    /// that logged it, for the host to show.
    /// </summary>
    public static class Debug
    {
        /// <summary>
        /// Host side: receives every logged message with its severity.
        /// </summary>
        public static event Action<LogType, string> Logged;

        public static void Log(object message)
        {
            Raise(LogType.Log, message);
        }

        public static void LogWarning(object message)
        {
            Raise(LogType.Warning, message);
        }

        public static void LogError(object message)
        {
            Raise(LogType.Error, message);
        }

        public static void LogException(Exception exception)
        {
            Raise(LogType.Exception, exception);
        }

        private static void Raise(LogType type, object message)
        {
            Logged?.Invoke(type, message == null ? "Null" : message.ToString());
        }
    }
}
