/*
 * Logging abstraction: a factory holds an adjustable LogLevel and hands out loggers, and each
 * logger offers an enabled check plus plain, formatted and exception-carrying messages for every
 * level.
 */
using System;

namespace PrileNia.VRHub.Client.Utilities.Logging
{
	/// <summary>
	/// Levels are declared from most to least severe, ERROR through TRACE.
	/// </summary>
	public enum LogLevel
	{
		ERROR,
		WARN,
		INFO,
		DEBUG,
		TRACE
	}

	public interface ILoggerFactory
	{
		LogLevel LogLevel { get; set; }

		ILogger GetLogger();
	}

	public interface ILogger
	{
		bool IsDebugEnabled();

		bool IsErrorEnabled();

		bool IsInfoEnabled();

		bool IsTraceEnabled();

		bool IsWarnEnabled();

		void Debug(string msg);

		void Debug(string format, params object[] arguments);

		void Debug(string msg, Exception e);

		void Error(string msg);

		void Error(string format, params object[] arguments);

		void Error(string msg, Exception e);

		void Info(string msg);

		void Info(string format, params object[] arguments);

		void Info(string msg, Exception e);

		void Trace(string msg);

		void Trace(string format, params object[] arguments);

		void Trace(string msg, Exception e);

		void Warn(string msg);

		void Warn(string format, params object[] arguments);

		void Warn(string msg, Exception e);
	}
}
