/*
 * Puts Xamarin Insights behind ITrackingService. Initialize starts Insights once, applies an
 * opt-out flag kept in Dalveno.Settings, and identifies the user by a GUID also kept there. Every
 * tracking call returns early with a log message while Insights reports it is not initialized.
 * TrackCount drops counts that have not changed, using a per-instance dictionary guarded by a
 * semaphore. ShowOneTimeTrackingHint shows a consent dialog once and records that in settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;


using Elnono.AppFactory.Framework.Core.Analytics;
using Elnono.AppFactory.Framework.Core.Resources;

using Elnono.AppFactory.Framework.Core.Diagnostics;

using Xamarin;
using Android.App;
using Android.OS;
using Elnono.AppFactory.Framework.Core;
using Cirrious.CrossCore;

namespace Elnono.AppFactory.Framework.Plugins.XamarinInsightsTracking
{
	public class XamarinTrackingService : ITrackingService
	{
		private const string UniqIdKey = "XamarinTrackingService_UniqId";
		private const string UniqOneTimeMessageKey = "XamarinTrackingService_UniqOneTmeMessage";
		/// <summary>
		/// ToggleTracking stores the value from bool.ToString under this key, and IsDisabled parses
		/// it back.
		/// </summary>
		private const string DisableTrackingKey = "XamarinTrackingService_TrackingKey";

		/// <summary>
		/// Each semaphore has a count of 1 and acts as an async lock. This one serializes
		/// TrackCount's access to the count dictionary.
		/// </summary>
		private readonly SemaphoreSlim _trackCountSemaphore = new SemaphoreSlim (1);
		private readonly SemaphoreSlim _showOneTimeMessageSemaphore = new SemaphoreSlim (1);
		/// <summary>
		/// This stays empty after the dialog is shown, so the next call takes the lock again, loads
		/// "true" from settings and caches it.
		/// </summary>
		private string _oneTimeTrackingShow;
		/// <summary>
		/// Keys are identifier and key joined together, and values are the last counts sent. The
		/// contents last only as long as this instance.
		/// </summary>
		private readonly Dictionary<string, int> _trackCountDictionary = new Dictionary<string, int> ();

		public bool IsDisabled {
			get {
				var disableValue = Dalveno.Settings.Load (DisableTrackingKey);

				bool disable;
				// A missing, empty or unparsable value means tracking is enabled. Only a stored
				// string that parses as true disables it.
				return !string.IsNullOrEmpty (disableValue) && bool.TryParse (disableValue, out disable) && disable;
			}
		}
		public void Initialize()
		{
			Dalveno.Logger.LogWarning ("XamarinTrackingService is initialized without API Key. Tracking is disabled.");
			// The empty key is replaced by Insights.DebugModeKey in the overload below.
			Initialize("");
		}

		public void Initialize(string apiKey)
		{
			try {
				// The early return makes repeat calls do nothing, so the crash handler is
				// subscribed only once.
				if (Insights.IsInitialized)
					return;

				// For startup crashes this handler blocks on Wait until the pending reports are
				// purged, so they are not sent.
				Insights.HasPendingCrashReport += (sender, isStartupCrash) =>
				{
					if(isStartupCrash)
					{
						Dalveno.Logger.LogVerbose("XamarinTrackingService > Purging pending crash reports.");
						Insights.PurgePendingCrashReports().Wait();
					}
				};

				// A null, empty or whitespace key falls back to the debug-mode key.
				Insights.Initialize(string.IsNullOrWhiteSpace(apiKey) ? Insights.DebugModeKey : apiKey, Application.Context);
				Dalveno.Logger.LogVerbose ("XamarinTrackingService > Finished initializing.");

				// The stored opt-out is applied right after initialization, before anything can be
				// tracked.
				if (IsDisabled) {
					Dalveno.Logger.LogVerbose ("XamarinTrackingService > Tracking is disabled");
					Insights.DisableCollection = true;
				} else {
					Dalveno.Logger.LogVerbose ("XamarinTrackingService > Tracking is enabled");
				}

				IdentifyUser();
			} catch (Exception ex) {
				// Setup failures are logged and swallowed. Insights.IsInitialized then decides
				// whether the tracking methods do anything.
				Dalveno.Logger.LogError (ex, "XamarinTrackingService: InitializeAsync");
			}
		}

		private static void IdentifyUser()
		{
			var uniqueId = GetUniqueId();
			if (uniqueId != null) {
				Insights.Identify (uniqueId);
			}
		}

		/// <summary>
		/// The first call creates a GUID and saves it. Later calls return the saved value, so the
		/// identity stays the same across launches.
		/// </summary>
		private static string GetUniqueId ()
		{
			var uniqueId = Dalveno.Settings.Load(UniqIdKey);
			if (!string.IsNullOrEmpty (uniqueId))
				return uniqueId;

			var guid = Guid.NewGuid ();
			uniqueId = guid.ToString ();
			Dalveno.Settings.Save (UniqIdKey, guid.ToString ());
			return uniqueId;
		}

		public void TrackEvent(string identifier, IDictionary<string,string> data = null)
		{
			if (!Insights.IsInitialized) {
				Dalveno.Logger.LogInformation ("XamarinTrackingService: TrackAsync => Service was not initialized!");
				return;
			}

			Insights.Track (identifier, data);
		}

		public void TrackEvent(string identifier, string key, string value)
		{
			TrackEvent (identifier, new Dictionary<string, string> () { { key, value } });
		}

		public ITrackTime TrackDuration(string identifier, string key, string value)
		{
			return TrackDuration (identifier, new Dictionary<string, string> () { { key, value } });
		}

		public ITrackTime TrackDuration(string identifier, IDictionary<string, string> data = null)
		{
			if (!Insights.IsInitialized) {
				Dalveno.Logger.LogInformation ("XamarinTrackingService: TrackTimeAsync => Service was not initialized!");
				// Returns a DummyTrackTime instead of null, so callers always get an ITrackTime
				// back.
				return new DummyTrackTime();
			}

			return new XamarinTrackTime (Insights.TrackTime (identifier, data));
		}

		public void TrackException(Exception ex, System.Collections.IDictionary data = null)
		{
			if (!Insights.IsInitialized) {
				Dalveno.Logger.LogInformation ("XamarinTrackingService: Report => Service was not initialized!");
				return;
			}

			// Every report is sent with Warning severity.
			Insights.Report (ex, data, Insights.Severity.Warning);
		}

		/// <summary>
		/// Double-checked: when the field is already set, the lock is skipped. Inside the lock the
		/// setting is reloaded, so a caller that waited sees the "true" saved by the first caller
		/// and does not show the dialog again. The flag is saved only after ShowAsync completes, so
		/// if the dialog throws, nothing is saved and the hint shows again next time.
		/// </summary>
		public async Task ShowOneTimeTrackingHint()
		{
			Dalveno.Logger.LogVerbose("XamarinTrackingService: ShowOneTimeTrackingHint > Start");

			if (string.IsNullOrEmpty (_oneTimeTrackingShow)) {
				Dalveno.Logger.LogVerbose("XamarinTrackingService: ShowOneTimeTrackingHint - _oneTimeTrackingShow not set first chance");

				try {
					await _showOneTimeMessageSemaphore.WaitAsync();
					_oneTimeTrackingShow = Dalveno.Settings.Load (UniqOneTimeMessageKey);

					// check again, since a previous thread could have set the one time tracking message in the meantime
					if (string.IsNullOrEmpty (_oneTimeTrackingShow)) {
						var title = CoreStrings.UserMessage_Tracking_Title;
						var message = CoreStrings.UserMessage_Tracking_Message;


						Dalveno.Logger.LogInformation ("XamarinTrackingService: ShowOneTimeTrackingHint - Show user msg");
						await Dalveno.MessageDialog.ShowAsync (title, message);
						Dalveno.Settings.Save (UniqOneTimeMessageKey, "true");
					} else {
						Dalveno.Logger.LogVerbose ("XamarinTrackingService: ShowOneTimeTrackingHint - UniqeOneTimeMessageKey loaded from settings into _oneTimeTrackingShow");
					}
				} catch (Exception ex) {
					Dalveno.Logger.LogCritical (ex, "XamarinTrackingService: ShowOneTimeTrackingHint > Error while showing user hint");
				} finally {
					_showOneTimeMessageSemaphore.Release ();
				}
			}
		}

		public void EnableTracking ()
		{
			ToggleTracking (false);
		}

		public void DisableTracking ()
		{
			ToggleTracking (true);
		}

		/// <summary>
		/// When disable is true, the user is opted out. If Insights is not initialized, neither
		/// Insights nor the setting changes.
		/// </summary>
		private void ToggleTracking (bool disable)
		{
			if (!Insights.IsInitialized) {
				Dalveno.Logger.LogInformation ("XamarinTrackingService: ToggleTracking => Service was not initialized!");
				return;
			}
				
			Insights.DisableCollection = disable;
			Dalveno.Settings.Save(DisableTrackingKey, disable.ToString());
		}

		public void TrackCount(string identifier, string key, int count, bool sendDuplicates = false)
		{
			TrackCount (identifier, new Dictionary<string, int> () { { key, count } }, sendDuplicates);
		}

		/// <summary>
		/// Being async void, this returns to the caller at the semaphore wait, and the caller
		/// cannot observe when it finishes.
		/// </summary>
		public async void TrackCount(string identifier, IDictionary<string, int> data, bool sendDuplicates = false)
		{
			if (!Insights.IsInitialized) {
				Dalveno.Logger.LogInformation ("XamarinTrackingService: TrackCount => Service was not initialized!");
				return;
			}

			await _trackCountSemaphore.WaitAsync();

			try {
				// The duplicate path sends every entry and leaves the dictionary unchanged, so
				// later filtered calls still compare against the last filtered count.
				if (sendDuplicates) {
					Insights.Track (identifier, data.ToDictionary (p => p.Key, p => p.Value.ToString ()));
				} else {
					// Example: TrackCount("screen","views",3) first sends {views:"3"}. A repeat
					// with 3 sends nothing, and a call with 4 sends {views:"4"}.
					var countChanges = data.Where (d => HasCountChanged (identifier, d.Key, d.Value))
											.ToDictionary (d => d.Key, d => d.Value.ToString());

					if (countChanges.Count > 0)
						Insights.Track (identifier, countChanges);
				}

			} finally {
				_trackCountSemaphore.Release ();
			}
		}

		private bool HasCountChanged (string identifier, string key, int count)
		{
			// Entries with an empty identifier or key are never sent on the filtered path.
			if (string.IsNullOrEmpty (identifier) || string.IsNullOrEmpty (key))
				return false;

			var identifierKeyCombination = identifier + key;

			int lastCount;
			if (_trackCountDictionary.TryGetValue (identifierKeyCombination, out lastCount) && lastCount == count) {
				Dalveno.Logger.LogVerbose ("XamarinTrackingService: HasCountChanged => Count did not change for combined key '{0}'!", identifierKeyCombination);
				return false;
			}

			_trackCountDictionary [identifierKeyCombination] = count;
			return true;
		}
	}

	/// <summary>
	/// Wraps an Insights ITrackHandle as an ITrackTime. Dispose calls Stop, so a using block times
	/// its body.
	/// </summary>
	public class XamarinTrackTime : ITrackTime
	{
		private readonly ITrackHandle _trackHandle = null;

		public IDictionary<string, string> Data
		{
			get
			{
				return _trackHandle != null ? _trackHandle.Data : null;
			}
		}
		public XamarinTrackTime (ITrackHandle trackHandle)
		{
			_trackHandle = trackHandle;
		}

		public void Dispose ()
		{
			Stop ();
		}

		public void Stop ()
		{
			_trackHandle.Stop ();
		}
	}
}
