/*
 * Writes log entries to a daily text file in the user's Documents folder from one background task.
 * Each Log method goes through QueueLog, which drops entries below Level or while disabled and
 * otherwise enqueues a deferred text-building delegate under a lock on _queue, then pulses its
 * monitor. The constructor starts WriteLogThreadAsync. That task deletes matching log files older
 * than LogMaxDayAge days, fixes Filename once, writes a start banner, and then loops forever
 * waiting on _queue and appending each delegate's text. _queue is the only state shared between
 * callers and the writer, and every access to it holds its monitor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Elnono.AppFactory.Framework.Core.Diagnostics;
using Elnono.AppFactory.Framework.Core.ErrorHandling;
using Elnono.AppFactory.Framework.Storage;

namespace Elnono.AppFactory.Framework.Services
{
    public class FileLoggingChannel : ILoggingChannel, ILogger
    {
        private const string LogName = "Default";
        /// <summary>
        /// Files whose name date is more than this many days before now are deleted at startup; see
        /// DeleteIfTooOld.
        /// </summary>
        private const int LogMaxDayAge = 2;
        /// <summary>
        /// "HH" is the 24-hour clock, so 09:00 and 21:00 print as 09 and 21.
        /// </summary>
        private const string LogDatetimeFormat = "dd/MM/yyyy HH:mm:ss.ff";
        /// <summary>
        /// Both the old-log scan and the new log file use this folder.
        /// </summary>
        private readonly string _tempDirectoryPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        /// <summary>
        /// Callers enqueue and the writer task dequeues, each under a lock on this object, so
        /// entries are written in the order they were enqueued.
        /// </summary>
        private readonly Queue<Func<string>> _queue = new Queue<Func<string>>();

        public FileLoggingChannel(string name)
        {
            Name = name;
            Enabled = true;
            Level = LoggingLevel.Verbose;

            // Started without awaiting, so construction returns before the log file exists;
            // entries queued meanwhile wait in _queue until the start banner is written.
            Task.Run(() => WriteLogThreadAsync());
        }

        public string Name { get; private set; }

        public bool Enabled { get; set; }

        public LoggingLevel Level { get; set; }

        /// <summary>
        /// Null until the writer task sets it, and computed only once, so a process running past
        /// midnight keeps appending to the file named for its start day.
        /// </summary>
        public string Filename { get; private set; }

        public virtual void LogVerbose(string eventString, params object[] args)
        {
            QueueLog(LoggingLevel.Verbose, null, eventString, args);
        }

        public virtual void LogInformation(string eventString, params object[] args)
        {
            QueueLog(LoggingLevel.Information, null, eventString, args);
        }

        public virtual void LogWarning(string eventString, params object[] args)
        {
            LogWarning(null, eventString, args);
        }

        public virtual void LogWarning(Exception exception, string eventString, params object[] args)
        {
            QueueLog(LoggingLevel.Warning, exception, eventString, args);
        }

        public virtual void LogError(string eventString, params object[] args)
        {
            LogError(null, eventString, args);
        }

        public virtual void LogError(Exception exception, string eventString, params object[] args)
        {
            QueueLog(LoggingLevel.Error, exception, eventString, args);
        }

        public virtual void LogCritical(string eventString, params object[] args)
        {
            LogCritical(null, eventString, args);
        }

        public virtual void LogCritical(Exception exception, string eventString, params object[] args)
        {
            QueueLog(LoggingLevel.Critical, exception, eventString, args);
        }

        #region Internal

        protected virtual void QueueLog(LoggingLevel level, Exception exception, string eventString, params object[] args)
        {
            // Drops the entry when the channel is disabled or when the channel's Level enum value
            // is greater than the entry's, so raising Level filters out the lower levels.
            if (!Enabled || Level > level)
                return;

            // Read here on the caller's thread, because the delegate later runs on the writer
            // task, where Task.CurrentId would differ.
            var taskId = Task.CurrentId ?? 0; // Main-Thread has no ID

            lock (_queue)
            {
                // Formatting is deferred: CreateLogText, including its DateTime.Now timestamp and
                // string.Format of args, runs on the writer task, so the printed time is when the
                // entry is written rather than when it was queued.
                _queue.Enqueue(() => CreateLogText(level, taskId, exception, eventString, args));
                // Wakes the writer if it is blocked in Monitor.Wait on an empty queue.
                Monitor.Pulse(_queue);
            }
        }

        protected virtual string CreateFilename()
        {
            // Gives year_month_day_Default.log for today, the shape that GetLogFileRegex and
            // DeleteIfTooOld read back.
            return string.Format("{0:yyyy_MM_dd}_{1}.log", DateTime.Now, LogName);
        }

        protected virtual string GetFailure(AppException appException)
        {
            // Called with exception as AppException, so any other exception type arrives here as
            // null.
            if (appException == null)
                return String.Empty;

            var failure = appException.GetFailure();
            return !string.IsNullOrEmpty(failure) ? failure : string.Empty;
        }

        /// <summary>
        /// Builds one entry as "timestamp | level | Task[id]: message"; for an exception it adds a
        /// header, the exception's ToString and its StackTrace, then ends with a newline.
        /// </summary>
        protected virtual string CreateLogText(LoggingLevel level, int taskId, Exception exception, string eventString, params object[] args)
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.Append(DateTime.Now.ToString(LogDatetimeFormat));
            stringBuilder.Append(" | ");
            stringBuilder.Append(level);
            stringBuilder.Append(" | ");
            stringBuilder.Append("Task[").Append(taskId).Append("]");
            stringBuilder.Append(": ");
            // A format error here (e.g. "{1}" with one arg) keeps the unformatted message text.
            string message;
            try
            {
                message = string.Format(eventString, args);
            }
            catch (FormatException)
            {
                message = eventString;
            }
            stringBuilder.Append(message);

            if (exception != null)
            {
                var failure = GetFailure(exception as AppException);
                // An AppException with an empty failure gets the plain "Exception: " header.
                if (exception is AppException && !string.IsNullOrEmpty(failure))
                {
                    stringBuilder.AppendLine("AppException with failure '");
                    stringBuilder.AppendLine(failure);
                    stringBuilder.AppendLine("': ");
                }
                else
                {
                    stringBuilder.AppendLine("Exception: ");
                }

                stringBuilder.Append(exception);
                stringBuilder.Append(exception.StackTrace);
            }

            stringBuilder.AppendLine();

            return stringBuilder.ToString();
        }

        private static Regex GetLogFileRegex()
        {
            // Matches a four-digit year, a month from 01 to 12 and a day from 01 to 31, separated
            // by underscores and followed by LogName; it is unanchored, so it can match anywhere
            // in a full path.
            var pattern = string.Format("{0}{1}.log", @"([0-9]{4})_((0[1-9])|(1[0-2]))_((0[1-9])|([1-2][0-9])|(3[01]))_",
                LogName);

            return new Regex(pattern);
        }

        private async Task RemoveOldLogfiles()
        {
            try
            {
                // Only the folder's top level is listed, not subfolders.
                var storageFiles = Directory.GetFiles(_tempDirectoryPath);
                var logFileRegex = GetLogFileRegex();
                var logFiles = storageFiles.Where(storageFile => logFileRegex.IsMatch(storageFile));
                foreach (var logFile in logFiles)
                {
                    await DeleteIfTooOld(logFile);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a parse error thrown in DeleteIfTooOld, ends the whole
                // cleanup pass and leaves the remaining files in place.
                WriteToDebug(string.Format("FileLoggingChannel: An exception of type {0} occured while deleting old logfiles", ex));
            }
        }

        private async Task DeleteIfTooOld(string storageFile)
        {
            // Takes the text after the last '/' as the file name, then reads the year, month and
            // day from its first three '_'-separated fields.
            var parts = storageFile.Split('/');
            if (parts.Length < 1)
                return;

            var fileName = parts[parts.Length - 1];
            var fileNameParts = fileName.Split('_');
            if(fileNameParts.Length < 3)
                return;

            var year = int.Parse(fileNameParts[0]);
            var month = int.Parse(fileNameParts[1]);
            var day = int.Parse(fileNameParts[2]);
            var createdDate = new DateTime(year, month, day);
            // createdDate is midnight of the named day; at noon two days later TotalDays is 2.5,
            // which is above LogMaxDayAge, so the file is deleted, while the previous day's file
            // at about 1.5 is kept.
            var days = (DateTime.Now - createdDate).TotalDays;
            if (days > LogMaxDayAge)
            {
                File.Delete(storageFile); /* Not awaitable */
                WriteToDebug(string.Format("FileLoggingChannel: Removed old log {0}.", storageFile));
            }
        }

        #endregion

        #region Background-Thread

        protected virtual async Task WriteLogThreadAsync()
        {
            WriteToDebug("FileLoggingChannel: Initialize logthread.");

            // Runs before the new file is named, so today's file is never old enough to be
            // removed.
            await RemoveOldLogfiles();

            Filename = CreateFilename();
            var logFilename = Path.Combine(_tempDirectoryPath, Filename);
            var logFile = new StorageFile(logFilename);
            WriteToDebug(string.Format("FileLoggingChannel: Initialize logfile \"{0}\"", logFile.Path));

            // The banner goes first; queued entries are not read until it has been written.
            await WriteStartLog(logFile);

            while (true)
            {
                var isLockTaken = false;
                Func<string> func = null;

                try
                {
                    Monitor.Enter(_queue, ref isLockTaken);
                    // Blocks until QueueLog pulses; Wait releases the lock while waiting and
                    // retakes it before Dequeue.
                    if (_queue.Count < 1)
                        Monitor.Wait(_queue);

                    func = _queue.Dequeue();
                }
                finally
                {
                    if (isLockTaken)
                        Monitor.Exit(_queue);
                }

                if (func == null)
                    continue;

                // Written outside the lock, so callers can keep enqueuing while the file append
                // runs.
                await WriteToLog(logFile, func);
            }
        }

        #endregion

        #region Write

        protected virtual async Task WriteStartLog(IStorageFile file)
        {
            await WriteToLog(file, () => {
                var stringBuilder = new StringBuilder();
                stringBuilder.AppendLine();
                stringBuilder.AppendLine("-----------------------------------------------------------------------------");
                stringBuilder.Append("Application start @ ");
                stringBuilder.AppendLine(DateTime.Now.ToString(LogDatetimeFormat));
                stringBuilder.AppendLine("-----------------------------------------------------------------------------");
                return stringBuilder.ToString();
            });
        }

        protected virtual async Task WriteToLog(IStorageFile file, Func<string> func)
        {
            string text;

            try
            {
                // A delegate that throws still produces text, built from the exception, so one bad
                // entry does not stop the loop.
                text = func();
            }
            catch (Exception exception)
            {
                var stringBuilder = new StringBuilder();
                stringBuilder.Append(DateTime.Now.ToString(LogDatetimeFormat));
                stringBuilder.Append("|");
                stringBuilder.Append("There was an error while trying to create the log message");
                stringBuilder.AppendLine(exception.ToString());
                stringBuilder.AppendLine(exception.Message);
                stringBuilder.Append(exception.StackTrace);

                text = stringBuilder.ToString();
            }

            try
            {
                // Opens, appends and closes the file for every entry; on a write failure the entry
                // goes only to WriteToDebug and is not written to the file.
                File.AppendAllText(file.Path, text);
            }
            catch (Exception exception)
            {
                WriteToDebug("There was an error while trying to write the logfile");
                WriteToDebug(exception.ToString());
                WriteToDebug(exception.Message);
                WriteToDebug(exception.StackTrace);
            }
        }

        #endregion

        #region Helpers

        protected virtual void WriteToDebug(string text)
        {
        }

        #endregion
    }
}
