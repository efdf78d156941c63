using System;
using static Elnono.AppFactory.Framework.Core.Dalveno;

namespace Elnono.MobileAzureManager.Core.Analytics
{
    /// <summary>
    /// Provides tracking event related helper methods.
    /// </summary>
    public static class TrackingHelper
    {
        #region Fields

        /// <summary>
        /// Start time of app startup measurement.
        /// </summary>
        private static DateTime? _startTime;

        #endregion

        #region Methods

        /// <summary>
        /// Gets the time tracking range for the values of app startup.
        /// </summary>
        /// <param name="startupDuration">Start up duration.</param>
        /// <returns>Time range for app startup measurement.</returns>
        public static string GetAppStartupTimeRange(TimeSpan startupDuration)
        {
            // Lower bounds are inclusive and upper bounds exclusive, so exactly 1.0 s falls into
            // "1 to 3 seconds" and 7.0 s into "More than 7 seconds".
            double seconds = startupDuration.TotalSeconds;
            if (seconds < 1.0)
                return "Less than 1 second";
            if (seconds < 3.0)
                return "1 to 3 seconds";
            if (seconds < 5.0)
                return "3 to 5 seconds";
            if (seconds < 7.0)
                return "5 to 7 seconds";
            // Every non-negative or negative finite value has matched by here; only NaN fails all
            // comparisons and reaches "Invalid".
            if (seconds >= 7.0)
                return "More than 7 seconds";
            return "Invalid";
        }

        /// <summary>
        /// Starts the measurement of the app startup.
        /// </summary>
        public static void StartAppStartupMeasurement()
        {
            // remember start time of app start up measurement
            _startTime = DateTime.Now;
        }

        /// <summary>
        /// Stops the measurement of the app startup and logs the duration of the app startup.
        /// </summary>
        public static void StopAppStartupMeasurement()
        {
            // Without a prior StartAppStartupMeasurement call, or after a stop, nothing is
            // tracked, so repeated stops record only one event.
            if (_startTime == null)
                return;

            // calculate duration of app startup
            TimeSpan startupDuration = DateTime.Now - _startTime.Value;
            // The range string, not the exact duration, goes to the tracker so events group into a
            // few buckets; the exact seconds go only to the log.
            string rangeString = GetAppStartupTimeRange(startupDuration);

            // track app startup event
            Tracker.TrackEvent(
                "AppStartupTime",
                Platform.Name,
                rangeString
            );

            // log app startup time
            Logger.LogInformation("App startup time was: {0} seconds", startupDuration.TotalSeconds);

            // reset start time and wait for next app start
            _startTime = null;
        }

        /// <summary>
        /// Tracks the navigation between two view models.
        /// </summary>
        /// <param name="sourceViewModelType">Source view model type.</param>
        /// <param name="targetViewModelType">Target view model type.</param>
        public static void TrackViewModelNavigation(Type sourceViewModelType, Type targetViewModelType)
        {
            // get name like 'Database' from 'DatabaseViewModel'
            string category = sourceViewModelType.Name.Replace("ViewModel", "");

            // get name like 'Database' from 'DatabaseViewModel'
            string destination = string.Format("> {0}", targetViewModelType.Name.Replace("ViewModel", ""));

            // track view model navigation event
            Tracker.TrackEvent(
                "ViewModelNavigation",
                category,
                destination
            );
        }

        /// <summary>
        /// Tracks the close event of a view model.
        /// </summary>
        /// <param name="viewModelType">View model type.</param>
        public static void TrackViewModelClose(Type viewModelType)
        {
            // track view model close event
            Tracker.TrackEvent(
                "ViewModelClosed",
                "View Model",
                // get name like 'Overview' from 'OverviewViewModel'
                viewModelType.Name.Replace("ViewModel", "")
            );
        }

        #endregion
    }
}
