/*
 * Launcher activity that shows the activity_main layout while MvvmCross setup runs. NoHistory
 * keeps it off the back stack, and the constructor starts the app startup time measurement.
 */
#pragma warning disable 1591

namespace Elnono.MobileAzureManager.Droid
{
    using Android.App;
    using Android.Content.PM;

    using Cirrious.MvvmCross.Droid.Views;

    using Elnono.MobileAzureManager.Core.Analytics;

    [Activity(Label = "@string/Global_AppName", MainLauncher = true, Icon = "@drawable/ic_launcher", Theme = "@style/Theme.Splash", NoHistory = true, ScreenOrientation = ScreenOrientation.Portrait)]
    public class SplashScreen : MvxSplashScreenActivity
    {
        public SplashScreen()
            : base(Resource.Layout.activity_main)
        {
            //to measure app startup time
            TrackingHelper.StartAppStartupMeasurement();
        }
    }
}
