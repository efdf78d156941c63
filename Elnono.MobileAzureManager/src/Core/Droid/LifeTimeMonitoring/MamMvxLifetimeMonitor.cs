using System;
using Android.App;
using Cirrious.MvvmCross.Droid.Views;

namespace Elnono.MobileAzureManager.Core.Droid.LifeTimeMonitoring
{
    /// <summary>
    /// MvvmCross's lifetime monitor that also tells the app's presenter when an activity is created or
    /// destroyed.
    /// </summary>
    public class MamMvxLifetimeMonitor : MvxAndroidLifetimeMonitor, ILifeTimeChanged
    {
        public event EventHandler<ActivityEventArgs> OnActivityCreated;
        public event EventHandler<ActivityEventArgs> OnActivityDestroyed;

        public override void OnCreate(Activity activity)
        {
            base.OnCreate(activity);
            OnActivityCreated?.Invoke(this, new ActivityEventArgs(activity));
        }

        public override void OnDestroy(Activity activity)
        {
            base.OnDestroy(activity);
            OnActivityDestroyed?.Invoke(this, new ActivityEventArgs(activity));
        }
    }
}
