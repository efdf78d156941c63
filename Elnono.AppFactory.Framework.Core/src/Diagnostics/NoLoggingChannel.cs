/*
 * Logging channel that discards every call: each of its eight log methods has an empty body and
 * ignores its arguments.
 */
using System;

namespace Elnono.AppFactory.Framework.Core.Diagnostics
{
    public class NoLoggingChannel : ILoggingChannel
    {
        /// <summary>
        /// None of the three properties is ever assigned, so Name stays null, Enabled stays false
        /// and Level keeps the default value of LoggingLevel.
        /// </summary>
        public string Name { get; private set; }
        public bool Enabled { get; private set; }
        public LoggingLevel Level { get; private set; }

        public void LogVerbose(string eventString, params object[] args)
        {
        }

        public void LogInformation(string eventString, params object[] args)
        {
        }

        public void LogWarning(Exception exception, string eventString, params object[] args)
        {
        }

        public void LogWarning(string eventString, params object[] args)
        {
        }

        public void LogError(Exception exception, string eventString, params object[] args)
        {
        }

        public void LogError(string eventString, params object[] args)
        {
        }

        public void LogCritical(Exception exception, string eventString, params object[] args)
        {
        }

        public void LogCritical(string eventString, params object[] args)
        {
        }
    }
}
