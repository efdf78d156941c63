/*
 * Event data naming the activity whose lifecycle event was raised.
 */
using System;
using Android.App;

namespace Elnono.MobileAzureManager.Core.Droid.LifeTimeMonitoring
{
    public class ActivityEventArgs : EventArgs
    {
        public ActivityEventArgs(Activity activity)
        {
            Activity = activity;
        }

        public Activity Activity { get; private set; }
    }
}
