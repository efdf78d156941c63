/*
 * Base activity for the app's screens. It fixes the orientation to portrait and builds a
 * fullscreen loading dialog that follows the current view model's Status. It opens the in-app
 * billing connection on resume and closes it on stop, and creates an EventManager on each start
 * that is disposed on stop. Every resume after the first rebuilds the view model in the background
 * and rebinds it on the UI thread. Both the Home (up) button and the back key run the view model's
 * CloseCommand.
 */
namespace Elnono.MobileAzureManager.Droid.Activities
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Threading.Tasks;

    using Android.App;
    using Android.Content;
    using Android.Content.PM;
    using Android.OS;
    using Android.Support.V7.App;
    using Android.Support.V7.Widget;
    using Android.Views;

    using Cirrious.CrossCore;
    using Cirrious.CrossCore.Core;
    using Cirrious.MvvmCross.ViewModels;

    using Elnono.AppFactory.Framework.Core;
    using Elnono.AppFactory.Framework.Core.Diagnostics;
    using Elnono.AppFactory.Framework.Mvvm;
    using Elnono.MobileAzureManager.Core.Analytics;
    using Elnono.MobileAzureManager.Core.Droid.Activities;
    using Elnono.MobileAzureManager.Core.Droid.Common;
    using Elnono.MobileAzureManager.Core.Droid.Provider;
    using Elnono.MobileAzureManager.Core.Services;
    using Elnono.MobileAzureManager.Core.ViewModels;

    /// <summary>
    /// Base Activity class inherited by all App Activities.
    /// </summary>
    public class MamActivity : Core.Droid.Activities.MvxActionBarActivity, ICanPurchase
    {
        /// <summary>
        /// Used only by RecreateViewModel, to build a new instance of the current view model's
        /// type.
        /// </summary>
        private readonly IMvxViewModelLocator _locator = new MvxDefaultViewModelLocator();

        /// <summary>
        /// Created in OnCreate and set to null in OnDestroy; ShowFullscreenLoadingForStatus checks
        /// for null, so status changes that arrive outside that window do nothing.
        /// </summary>
        private Dialog _fullscreenLoading;
        /// <summary>
        /// The view model whose PropertyChanged is subscribed. It is kept apart from ViewModel so
        /// the handler can be removed from the old instance when a new one is set or the activity
        /// is destroyed.
        /// </summary>
        private MamViewModel _currentViewModel;
        private IInAppBillingProvider _inAppBillingProvider;

        /// <summary>
        /// Set in OnCreate and cleared by the first OnResume. The resume that follows creation
        /// therefore does not rebuild the view model that creation has just produced.
        /// </summary>
        private bool _new;

        #region Properties

        public Activity MyActivity
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Typed view of the base view model. The getter returns null when the base value is not a
        /// MamViewModel.
        /// </summary>
        public new MamViewModel ViewModel
        {
            get { return base.ViewModel as MamViewModel; }
            set { base.ViewModel = value; }
        }

        protected EventManager Events { get; set; }

        /// <summary>
        /// Raised after base handling for every activity result, so other objects can receive
        /// results without subclassing the activity.
        /// </summary>
        public event EventHandler<OnActivityResultEventArgs> OnActivityResultReceived;

        #endregion

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (OnActivityResultReceived != null)
            {
                OnActivityResultReceived(this, new OnActivityResultEventArgs(requestCode, resultCode, data));
            }
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            _inAppBillingProvider = Mvx.Resolve<IInAppBillingProvider>();
            RequestedOrientation = ScreenOrientation.Portrait;

            _fullscreenLoading = new Dialog(this, Resource.Style.FullscreenLoadingIndicator);
            // The user can never cancel the dialog. It is dismissed only through
            // ShowFullscreenLoadingForStatus or the failure path in OnResume.
            _fullscreenLoading.SetCancelable(false);
            _fullscreenLoading.SetCanceledOnTouchOutside(false);
            var view = LayoutInflater.Inflate(Resource.Layout.FullscreenLoading, null);
            _fullscreenLoading.SetContentView(view);
            // If the view model was set during base.OnCreate, the status check ran while the
            // dialog was still null and did nothing, so it runs again now that the dialog exists.
            ShowFullscreenLoadingForStatus();
            _new = true;
        }

        protected override void OnStart()
        {
            base.OnStart();
            // A new manager is needed on every start because OnStop disposes the previous one.
            Events = new EventManager();
        }

        protected override void OnStop()
        {
            base.OnStop();
            // Paired with the connection opened in OnResume. The call is not awaited, so OnStop
            // returns before the connection is closed.
            NotifyPurchaseServiceAboutStop();
            
            if (Events != null)
            {
                Events.Dispose();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            NotifyPurchaseServiceAboutResume();

            if (_new)
            {
                _new = false;
            }
            else
            {
                // Covers the screen before the background rebuild starts.
                _fullscreenLoading.Show();
                // The continuation runs only when the rebuild throws, on the context captured in
                // OnResume. It logs the exception and dismisses the dialog so the screen is not
                // left blocked. On success, dismissing the dialog is left to the status handling.
                Task.Run(() => RecreateViewModel()).ContinueWith(t =>
                    {
                        Dalveno.Logger.LogCritical("{0}: RecreateViewModel failed: {1}", GetType(), t.Exception);
                        if (_fullscreenLoading != null)
                        {
                            _fullscreenLoading.Dismiss();
                        }
                    }, CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        /// <summary>
        /// Fire-and-forget: OnResume continues without waiting for the billing connection to open.
        /// </summary>
        private async void NotifyPurchaseServiceAboutResume()
        {
            if (_inAppBillingProvider != null)
            {
                await _inAppBillingProvider.OpenConnectionAsync(this);
            }
        }

        private void RecreateViewModel()
        {
            Dalveno.Logger.LogVerbose("{0}: RecreateViewModel", GetType());
            // This method runs on a thread-pool thread, so all UI work goes through RunOnUiThread.
            RunOnUiThread(() => _fullscreenLoading.Show());
            var parameters = ViewModel.GetBundleParameter();
            // The first two bundle parameters become the parameter values and the saved state for
            // Load; missing entries are null. For example, a one-element array gives
            // (parameters[0], null), and an empty array gives (null, null).
            IMvxViewModel newVm = _locator.Load(ViewModel.GetType(), parameters.Length > 0 ? parameters[0] : null, parameters.Length > 1 ? parameters[1] : null);

            RunOnUiThread(() =>
                {
                    // The base property, the DataContext and the binding context are all updated
                    // so existing bindings point to the new instance.
                    base.ViewModel = newVm;
                    DataContext = ViewModel;
                    BindingContext.DataContext = DataContext;
                });
        }

        private async void NotifyPurchaseServiceAboutStop()
        {
            if (_inAppBillingProvider != null)
            {
                await _inAppBillingProvider.CloseConnectionAsync(this);
            }
        }

        protected override void OnPostCreate(Bundle savedInstanceState)
        {
            base.OnPostCreate(savedInstanceState);

            // Get the materialToolbar from the Views and attach it to the view
            var toolbar = FindViewById<Toolbar>(Resource.Id.materialToolbar);
            // Layouts without a materialToolbar keep the default action bar and get no up button.
            if (toolbar != null)
            {
                SetSupportActionBar(toolbar);
                // The up arrow's clicks arrive as Android.Resource.Id.Home in
                // OnOptionsItemSelected.
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            var itemId = item.ItemId;
            if (itemId == Android.Resource.Id.Home)
            {
                ViewModel.CloseCommand.Execute(null);
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public override void OnBackPressed()
        {
            // Base is not called, so leaving the screen depends entirely on what CloseCommand
            // does.
            ViewModel.CloseCommand.Execute(null);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // Subclasses override CreateCustomMenu to supply their own menu; by default the main
            // menu is inflated.
            this.CreateCustomMenu(menu);
            return base.OnCreateOptionsMenu(menu);
        }

        protected virtual void CreateCustomMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.main, menu);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Unsubscribe PropertyChanged
            if (_currentViewModel != null)
            {
                _currentViewModel.PropertyChanged -= OnViewModelStatusChanged;
            }

            // Setting the field to null makes later status callbacks return early instead of
            // touching a disposed dialog.
            _fullscreenLoading.Dispose();
            _fullscreenLoading = null;
        }

        protected override void OnViewModelSet()
        {
            // Unsubscribe PropertyChanged
            if (_currentViewModel != null)
            {
                // Detaches from the previous view model before switching, so a replaced instance
                // no longer drives the dialog.
                _currentViewModel.PropertyChanged -= OnViewModelStatusChanged;
            }

            _currentViewModel = this.ViewModel;

            // Subscribe PropertyChanged
            if (_currentViewModel != null)
            {
                _currentViewModel.PropertyChanged += OnViewModelStatusChanged;
            }

            // Brings the dialog in line with the new view model's current status right away.
            this.ShowFullscreenLoadingForStatus();
        }

        private void OnViewModelStatusChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only Status changes affect the dialog; all other property changes are ignored.
            if (e.PropertyName != "Status")
            {
                return;
            }

            this.ShowFullscreenLoadingForStatus();
        }

        private void ShowFullscreenLoadingForStatus()
        {
            if (_fullscreenLoading == null)
            {
                return;
            }

            // A missing view model counts as loading. For example, Status InitializeStarted shows
            // the dialog, while any status other than the two "Started" values dismisses it.
            if (_currentViewModel == null || _currentViewModel.Status == ViewModelStatus.InitializeStarted || _currentViewModel.Status == ViewModelStatus.RefreshStarted)
            {
                _fullscreenLoading.Show();
            }
            else
            {
                _fullscreenLoading.Dismiss();
            }
        }

        /// <summary>
        /// Unlike FindViewById, this never returns null. It logs the missing id and type, then
        /// throws NotFoundException.
        /// </summary>
        protected TView FindView<TView>(int resourceId)where TView : View
        {
            var view = FindViewById<TView>(resourceId);
            if (view == null)
            {
                Dalveno.Logger.LogCritical("{0}: Resource with id '{1}' of type '{2}' could not be found.", GetType().Name, resourceId, typeof(TView).Name);
                throw new global::Android.Content.Res.Resources.NotFoundException(string.Format("Cannot find view of type '{0}' with resource ID '{1}'", typeof(TView).Name, resourceId));
            }

            return view;
        }
    }
}
