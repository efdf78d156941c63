/*
 * Declares the analytics contract for tracking events, counts, durations and exceptions, with
 * switches to enable or disable tracking and a one-time hint.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Elnono.AppFactory.Framework.Core.Analytics
{
    /// <summary>
    /// Returned by both TrackDuration overloads; as an IDisposable it can be scoped in a using
    /// block, and Data carries string pairs.
    /// </summary>
    public interface ITrackTime : System.IDisposable
    {
        IDictionary<string, string> Data { get; }

        void Stop();
    }

    /// <summary>
    /// Defines a tracking service contract.
    /// </summary>
    public interface ITrackingService
    {
        bool IsDisabled { get; }
        
        void Initialize();

        void TrackEvent(string identifier, IDictionary<string, string> data = null);

        void TrackEvent(string identifier, string key, string value);

        /// <summary>
        /// sendDuplicates defaults to false in both TrackCount overloads.
        /// </summary>
        void TrackCount(string identifier, string key, int count, bool sendDuplicates = false);

        void TrackCount(string identifier, IDictionary<string, int> data, bool sendDuplicates = false);

        ITrackTime TrackDuration(string identifier, string key, string value);

        ITrackTime TrackDuration(string identifier, IDictionary<string, string> data = null);

        void TrackException(System.Exception ex, System.Collections.IDictionary data = null);

        Task ShowOneTimeTrackingHint();

        void EnableTracking();

        void DisableTracking();
    }
}
