/*
 * Tracking service that records nothing: the event, count and exception methods have empty bodies,
 * enabling and disabling have no effect, and duration tracking hands back a DummyTrackTime whose
 * Stop and Dispose do nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Elnono.AppFactory.Framework.Core.Analytics
{
    public class FakeTrackingService : ITrackingService
    {
        public bool IsDisabled
        {
            // Reports tracking as enabled even though no data is recorded.
            get { return false; }
        }

        public void Initialize()
        {
        }

        public void TrackEvent(string message, IDictionary<string, string> data = null)
        {
        }

        public void TrackEvent(string message, string key, string value)
        {
        }

        public void TrackCount(string identifier, string key, int count, bool sendDuplicates = false)
        {
        }

        public void TrackCount(string identifier, IDictionary<string, int> data, bool sendDuplicates = false)
        {
        }

        public ITrackTime TrackDuration(string identifier, string key, string value)
        {
            // A new instance is returned on each call, so callers can stop or dispose it freely.
            return new DummyTrackTime();
        }

        public ITrackTime TrackDuration(string message, IDictionary<string, string> data = null)
        {
            return new DummyTrackTime();
        }

        public void TrackException(Exception ex, IDictionary data = null)
        {
        }

        public Task ShowOneTimeTrackingHint()
        {
            // Returns an already completed task, so awaiting it finishes at once.
            return Task.FromResult<Task>(null);
        }

        public void EnableTracking()
        {
        }

        public void DisableTracking()
        {
        }
    }
}
