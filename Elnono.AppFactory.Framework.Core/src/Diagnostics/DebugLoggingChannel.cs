/*
 * Formats log calls into MvvmCross trace messages: each method puts a level label and the current
 * task id in front of the event text, then passes the result with the caller's args to
 * IMvxTrace.Trace. Exception overloads append the exception text and, for an AppException, its
 * failure, both run through EscapeBraces. Verbose and information map to the Diagnostic trace
 * level, warning maps to Warning, and error and critical both map to Error.
 */
using System;
using System.Threading.Tasks;
using Elnono.AppFactory.Framework.Core.ErrorHandling;

namespace Elnono.AppFactory.Framework.Core.Diagnostics
{
    /// <summary>
    /// Writes every level to the MvvmCross trace under the "dalveno" tag. Name, Enabled and Level are
    /// fixed at construction.
    /// </summary>
    public class DebugLoggingChannel : ILoggingChannel
    {
        private const string MvxTracePrefix = "dalveno";
        /// <summary>
        /// Resolved once in the constructor from the Mvx service locator, so an IMvxTrace must be
        /// registered before this channel is created.
        /// </summary>
        private readonly Cirrious.CrossCore.Platform.IMvxTrace _mvxTrace;

        public string Name { get; private set; }
        public bool Enabled { get; private set; }
        public LoggingLevel Level { get; private set; }

        public DebugLoggingChannel()
        {
            Name = "Debug Channel";
            Enabled = true;
            Level = LoggingLevel.Verbose;

            _mvxTrace = Cirrious.CrossCore.Mvx.Resolve<Cirrious.CrossCore.Platform.IMvxTrace>();
        }

        public void LogVerbose(string eventString, params object[] args)
        {
            // eventString is inserted as a value, not as a format, so its placeholders survive
            // this step: LogVerbose("Loaded {0}", 5) in task 3 yields " VERBOSE: Task[3]: Loaded
            // {0}", which the trace then formats with args. Outside a task CurrentId is null and 0
            // is shown.
            _mvxTrace.Trace(Cirrious.CrossCore.Platform.MvxTraceLevel.Diagnostic, MvxTracePrefix,
                string.Format(" VERBOSE: Task[{0}]: {1}",
                Task.CurrentId ?? 0, eventString), args);
        }

        public void LogInformation(string eventString, params object[] args)
        {
            _mvxTrace.Trace(Cirrious.CrossCore.Platform.MvxTraceLevel.Diagnostic, MvxTracePrefix,
                string.Format(" INFO: Task[{0}]: {1}",
                Task.CurrentId, eventString), args);
        }

        public void LogWarning(Exception exception, string eventString, params object[] args)
        {
            // The as cast yields null for any other exception type; GetFailure then returns an
            // empty string and only the exception text is appended.
            var failure = GetFailure(exception as AppException);

            _mvxTrace.Trace(Cirrious.CrossCore.Platform.MvxTraceLevel.Warning, MvxTracePrefix,
                string.Format(" WARNING: Task[{0}]: {1} => Error: {2} {3}",
                Task.CurrentId ?? 0, eventString, EscapeBraces(exception, args), EscapeBraces(failure, args)), args);
        }

        public void LogWarning(string eventString, params object[] args)
        {
            _mvxTrace.Trace(Cirrious.CrossCore.Platform.MvxTraceLevel.Warning, MvxTracePrefix,
                string.Format(" WARNING: Task[{0}]: {1}",
                Task.CurrentId ?? 0, eventString), args);
        }

        public void LogError(Exception exception, string eventString, params object[] args)
        {
            var failure = GetFailure(exception as AppException);
            _mvxTrace.Trace(Cirrious.CrossCore.Platform.MvxTraceLevel.Error, MvxTracePrefix,
                string.Format(" ERROR: Task[{0}]: {1} => Error: {2} {3}",
                Task.CurrentId ?? 0, eventString, EscapeBraces(exception, args), EscapeBraces(failure, args)), args);
        }

        public void LogError(string eventString, params object[] args)
        {
            _mvxTrace.Trace(Cirrious.CrossCore.Platform.MvxTraceLevel.Error, MvxTracePrefix,
                string.Format(" ERROR: Task[{0}]: {1}", Task.CurrentId ?? 0, eventString), args);
        }

        public void LogCritical(Exception exception, string eventString, params object[] args)
        {
            var failure = GetFailure(exception as AppException);
            // Critical uses the same Error trace level as LogError; only the CRITICAL label tells
            // them apart.
            _mvxTrace.Trace(Cirrious.CrossCore.Platform.MvxTraceLevel.Error, MvxTracePrefix,
                string.Format(" CRITICAL: Task[{0}]: {1} => Error: {2} {3}",
                Task.CurrentId ?? 0, eventString, EscapeBraces(exception, args), EscapeBraces(failure, args)), args);
        }

        public void LogCritical(string eventString, params object[] args)
        {
            _mvxTrace.Trace(Cirrious.CrossCore.Platform.MvxTraceLevel.Error, MvxTracePrefix,
                string.Format(" CRITICAL: Task[{0}]: {1}",
                Task.CurrentId ?? 0, eventString), args);
        }



        /// <summary>
        /// Returns "Failure: X" when the AppException reports a non-empty failure X, otherwise an
        /// empty string, so no bare label is written.
        /// </summary>
        private static string GetFailure(AppException appException)
        {
            if (appException == null)
            {
                return string.Empty;
            }

            var failure = appException.GetFailure();

            if (!string.IsNullOrEmpty(failure))
            {
                return string.Format("Failure: {0}", failure);
            }
            return string.Empty;
        }

        /// <summary>
        /// The trace formats the message with args only when there are args, so only then are the
        /// braces of the exception text doubled.
        /// </summary>
        private static string EscapeBraces(object value, object[] args)
        {
            // A null value becomes empty text, so the exception overloads still produce a message
            // when exception is null.
            var text = value == null ? string.Empty : value.ToString();
            return args == null || args.Length == 0 ? text : text.Replace("{", "{{").Replace("}", "}}");
        }
    }
}
