using System;
using Android.App;
using Android.OS;
using Android.Webkit;
using Elnono.MobileAzureManager.Droid.Activities;
using Elnono.MobileAzureManager.Droid.Http;

namespace Elnono.MobileAzureManager.Droid.Views
{
    // The sign-in screen of AddSubscriptionViewModel: a web view on the sign-in page whose client hands the download of
    // the publish settings to the view model, which imports them and closes the screen.
    [Activity]
    public class AddSubscriptionView : MamActivity
    {
        // The page that signs in and offers the publish settings; env MAM_SIGNIN_URL points it at another host.
        static string SignInUrl
        {
            get { return Environment.GetEnvironmentVariable("MAM_SIGNIN_URL") ?? "https://manage.windowsazure.com/publishsettings"; }
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.AddSubscriptionView);

            var webView = FindView<WebView>(Resource.Id.addSubscriptionWebView);
            webView.Settings.JavaScriptEnabled = true;
            webView.SetWebViewClient(new CustomWebViewClient(this));
            webView.LoadUrl(SignInUrl);
        }
    }
}
