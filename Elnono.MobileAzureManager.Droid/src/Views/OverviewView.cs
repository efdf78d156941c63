/*
 * Drives the overview screen: an activity that shows a usage list, a no-connection panel and a
 * side drawer, and binds them to OverviewViewModel. It can also be opened by a file intent that
 * points at a .publishsettings file. OnCreate looks up the views. OnPostCreate then builds the
 * drawer toggle, applies the bindings and, when the activity was started with intent data, reads
 * that file and publishes its text through the messenger. The drawer toggle exists only between
 * OnPostCreate and OnDestroy, so menu handling depends on that order.
 */
using System.Collections.ObjectModel;
using Android.App;
using Android.Content;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.Views;
using Cirrious.MvvmCross.Plugins.Messenger;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Core.Diagnostics;
using Elnono.AppFactory.Framework.Droid.Extensions;
using Elnono.AppFactory.Framework.Mvvm;
using Elnono.MobileAzureManager.Core;
using Elnono.MobileAzureManager.Core.Analytics;
using Elnono.MobileAzureManager.Core.Messages;
using Elnono.MobileAzureManager.Core.Models;
using Elnono.MobileAzureManager.Core.ViewModels;
using Elnono.MobileAzureManager.Droid.Activities;
using Elnono.MobileAzureManager.Droid.Common;
using Java.IO;
using Android.Runtime;

namespace Elnono.MobileAzureManager.Droid.Views
{
    /// <summary>
    /// Makes the activity a target for VIEW intents on file-scheme URIs with any host and MIME type
    /// whose path matches the publishsettings pattern; such a launch fills Intent.Data, which
    /// OnPostCreate checks.
    /// </summary>
    [Activity]
    [IntentFilter(new[] { Intent.ActionView }, Icon = "@drawable/ic_launcher", Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataScheme = ContentResolver.SchemeFile, DataHost = "*", DataMimeType = "*/*", DataPathPattern = ".*\\\\.publishsettings")]
    public class OverviewView : MamActivity
    {
        // Created in OnPostCreate and set to null in OnDestroy; OnOptionsItemSelected dereferences
        // it, so it relies on OnPostCreate having run first.
        private ActionBarDrawerToggle _drawerToggle;
        private MvxListView _usageListView;
        private View _noConnectionView;
        private DrawerLayout _sidebar;

        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.OverviewView);
            _usageListView = FindViewById<MvxListView>(Resource.Id.usageLayout);
            _noConnectionView = FindViewById(Resource.Id.noConnectionLayout);
            // The drawer is kept because OnPostCreate hands it to the toggle.
            _sidebar = FindView<DrawerLayout>(Resource.Id.left_drawer);

            var sideBarMainLayout = FindViewById<LinearLayout>(Resource.Id.SideBarMainLayout);
            // A clickable layout with a no-op listener consumes taps, so touches inside the open
            // sidebar do not fall through to the views behind it.
            if (sideBarMainLayout != null)
                sideBarMainLayout.SetOnClickListener(new EmptyOnClickListener());

            // Reaching this screen marks the end of the startup timing.
            TrackingHelper.StopAppStartupMeasurement();
        }

        // Left empty: this screen inflates no menu items of its own, and only the drawer toggle
        // handles the home button.
        protected override void CreateCustomMenu(IMenu menu)
        {
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Only items the drawer toggle recognises are handled; any other item returns false
            // without reaching the base handler.
            if (_drawerToggle.OnOptionsItemSelected(item))
            {
                return true;
            }

            return false;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Setting this to null releases references to Views, e.g. the close button
            _drawerToggle = null;
        }

        protected override void OnPostCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnPostCreate(savedInstanceState);

            // The home button must be shown for the toggle to draw its drawer indicator there.
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);

            _drawerToggle = new ActionBarDrawerToggle(this, _sidebar, Resource.String.NavigationMenuOpenedDesc, Resource.String.NavigationMenuClosedDesc);
            // SyncState matches the indicator to the drawer's open or closed state, which is
            // restored after OnCreate; that is why the toggle is built here and not in OnCreate.
            _drawerToggle.SyncState();

            CreateBindings();

            // Data is only present when the activity was launched through the file intent filter.
            if (Intent.Data != null)
            {
                ImportPublishSettings();
            }
        }

        private void CreateBindings()
        {
            var set = this.CreateBindingSet<OverviewView, OverviewViewModel>();

            // Shows the panel when the view model reports no connection and sets it to Gone
            // otherwise, so it takes no layout space.
            set.BindTrigger(vm => vm.NoConnectionToAzureAvailable, (bool hasNoConnection) =>
            {
                if (_noConnectionView != null)
                    _noConnectionView.Visibility = hasNoConnection ? ViewStates.Visible : ViewStates.Gone;
            }, true);

            // The collection itself is ignored; any new Subscriptions value just expands the list
            // again.
            set.BindTrigger(vm => vm.Subscriptions, (ObservableCollection<Subscription> subscriptions) =>
            {
                if (_usageListView != null)
                    _usageListView.Expand();
            }, true);

            set.Apply();
        }

        private void ImportPublishSettings()
        {
            Dalveno.Logger.LogVerbose("Importing publishsettings...");

            string fileContents;
            // Only IO and access errors are caught. In those cases the method logs and returns
            // with the status unchanged and nothing published. Other exceptions propagate.
            try
            {
                fileContents = System.IO.File.ReadAllText(Intent.Data.Path);
            }
            catch (System.Exception exception) when (exception is System.IO.IOException || exception is System.UnauthorizedAccessException)
            {
                Dalveno.Logger.LogVerbose("Publishsettings file could not be read.");
                return;
            }

            // Loading is set before publishing, so the screen shows progress while a subscriber
            // handles the certificate message. That message carries an empty first value and the
            // file text.
            ViewModel.Status = ViewModelStatus.Loading;
            var messenger = Mvx.Resolve<IMvxMessenger>();
            messenger.Publish(new OpenedWithNewCertificateMessage(string.Empty, fileContents));
        }
    }

    /// <summary>
    /// Derives from Java.Lang.Object so Android can hold it as a native click listener.
    /// </summary>
    public class EmptyOnClickListener : Java.Lang.Object, Android.Views.View.IOnClickListener
    {
        public void OnClick(View v)
        {
            // do nothing, this is used to implement a "catch all clicked items"-behavior for layouts as described here: http://stackoverflow.com/questions/7418302/android-clickable-layout
        }
    }
}
