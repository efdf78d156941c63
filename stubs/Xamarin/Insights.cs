// Stand-in for Xamarin.Insights: keeps its state in the process and writes every event to the Android log
// (tag "Insights"); nothing is sent anywhere.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Util;

namespace Xamarin
{
    public interface ITrackHandle
    {
        IDictionary<string, string> Data { get; }
        void Stop();
    }

    public static class Insights
    {
        public const string DebugModeKey = "debug";

        public enum Severity { Warning, Error, Critical }

        public static bool IsInitialized { get; private set; }
        public static bool DisableCollection { get; set; }

        // Raised at start when a crash report from an earlier run waits; this stand-in keeps none.
        public static event EventHandler<bool> HasPendingCrashReport;

        public static void Initialize(string apiKey, Context context)
        {
            IsInitialized = true;
            Record("Initialize", apiKey == DebugModeKey ? "debug mode" : "key set");
        }

        public static Task PurgePendingCrashReports() => Task.CompletedTask;

        public static void Identify(string uid) => Record("Identify", uid);

        public static void Track(string trackIdentifier, IDictionary<string, string> table = null) => Record("Track " + trackIdentifier, Format(table));

        public static ITrackHandle TrackTime(string identifier, IDictionary<string, string> table = null) => new TrackHandle(identifier, table);

        /// <summary>
        /// extraData never reaches the logged line here, while the Xamarin Insights library
        /// attaches it to the report it sends.
        /// </summary>
        public static void Report(Exception exception, IDictionary extraData = null, Severity warningLevel = Severity.Warning) =>
            Record("Report " + warningLevel, exception?.GetType().Name + ": " + exception?.Message);

        static string Format(IDictionary<string, string> table) => table == null ? "" : string.Join(", ", table.Select(p => p.Key + "=" + p.Value));

        static void Record(string what, string detail)
        {
            if (!DisableCollection) Log.Info("Insights", what + " " + detail);
        }

        sealed class TrackHandle : ITrackHandle
        {
            readonly string _identifier;
            readonly Stopwatch _watch = Stopwatch.StartNew();

            public TrackHandle(string identifier, IDictionary<string, string> data)
            {
                _identifier = identifier;
                Data = data ?? new Dictionary<string, string>();
            }

            public IDictionary<string, string> Data { get; }

            public void Stop()
            {
                if (!_watch.IsRunning) return;
                _watch.Stop();
                Record("TrackTime " + _identifier, _watch.ElapsedMilliseconds + " ms " + Format(Data));
            }
        }
    }
}
