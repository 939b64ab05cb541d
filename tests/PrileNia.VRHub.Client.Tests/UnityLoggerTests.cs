/*
 * Checks the logger that writes through UnityEngine.Debug: its level checks, what it writes at its
 * default threshold, and that the process-wide LoggerFactory hands out its loggers once it is set.
 * Output is captured by handling Debug.Logged, which receives a LogType and the message.
 */
using System;
using System.Collections.Generic;
using PrileNia.VRHub.Client.Unity.Utilities.Logging;
using PrileNia.VRHub.Client.Utilities.Logging;
using UnityEngine;
using Xunit;
using ILogger = PrileNia.VRHub.Client.Utilities.Logging.ILogger;

namespace PrileNia.VRHub.Client.Tests
{
    public class UnityLoggerTests
    {
        [Theory]
        [InlineData(LogLevel.INFO, 3)]
        public void ThresholdEnablesItsLevelAndTheMoreSevereOnes(LogLevel threshold, int enabledCount)
        {
            ILogger logger = new UnityLoggerFactory { LogLevel = threshold }.GetLogger();
            // The array is ordered from most to least severe. With threshold INFO, the first three
            // (error, warn, info) are enabled and debug and trace are not.
            bool[] enabled = { logger.IsErrorEnabled(), logger.IsWarnEnabled(), logger.IsInfoEnabled(), logger.IsDebugEnabled(), logger.IsTraceEnabled() };

            for (int i = 0; i < enabled.Length; i++)
            {
                Assert.Equal(i < enabledCount, enabled[i]);
            }
        }

        [Fact]
        public void MessagesPastTheThresholdAreNotWritten()
        {
            List<string> written = new List<string>();
            Action<LogType, string> capture = (type, message) => written.Add(type + ":" + message);
            // The handler is removed in finally so a failure inside does not leave it on the
            // static event for later tests.
            UnityEngine.Debug.Logged += capture;
            try
            {
                ILogger logger = new UnityLoggerFactory().GetLogger();
                logger.Debug("d");
                logger.Warn("w");
                logger.Error("e");
                logger.Info("i");
            }
            finally
            {
                UnityEngine.Debug.Logged -= capture;
            }

            // Entries come in call order and Debug wrote nothing, so the default threshold writes
            // warning, error and info but not debug; Info is written as LogType Log.
            Assert.Equal(new[] { "Warning:w", "Error:e", "Log:i" }, written);
        }

        [Fact]
        public void LoggerFactoryHandsOutTheSetFactorysLoggers()
        {
            LoggerFactory.SetLoggerFactory(new UnityLoggerFactory { LogLevel = LogLevel.WARN });
            try
            {
                ILogger logger = LoggerFactory.GetLogger();
                Assert.IsType<UnityLogger>(logger);
                Assert.False(logger.IsInfoEnabled());
            }
            finally
            {
                // Reset in finally because the factory is process-wide. Once it is null, GetLogger
                // returns a logger of another type.
                LoggerFactory.SetLoggerFactory(null);
            }
            Assert.IsNotType<UnityLogger>(LoggerFactory.GetLogger());
        }
    }
}
