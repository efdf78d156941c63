/*
 * AppCompat activity that takes part in MvvmCross binding. A binding context made in the
 * constructor holds the view model as its data context, and layouts are inflated through it so
 * their bindings attach. Each lifecycle step is passed on to MvvmCross's view extension methods.
 * Starting steps notify listeners after the base call and stopping steps before it, so listeners
 * see the activity while it is live.
 */
using Android.OS;
using Android.Support.V7.App;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Cirrious.MvvmCross.Droid.Views;
using Cirrious.MvvmCross.ViewModels;

namespace Elnono.MobileAzureManager.Core.Droid.Activities
{
    /// <summary>
    /// AppCompat activity bound to a view model: the view model comes from the request the Intent
    /// carries (or a default request for this view), the layout is inflated with bindings to it,
    /// and the lifecycle is reported to the lifetime monitor.
    /// </summary>
    public class MvxActionBarActivity : AppCompatActivity, IMvxAndroidView
    {
        protected MvxActionBarActivity()
        {
            // Made here so DataContext, ViewModel and SetContentView work from the first lifecycle
            // call on.
            BindingContext = new MvxAndroidBindingContext(this, LayoutInflater);
        }

        public object DataContext
        {
            get { return BindingContext.DataContext; }
            set { BindingContext.DataContext = value; }
        }

        public IMvxViewModel ViewModel
        {
            // Null when the data context is not an IMvxViewModel.
            get { return DataContext as IMvxViewModel; }
            set
            {
                DataContext = value;
                // Runs after the data context has changed, so an override already sees the new
                // view model.
                OnViewModelSet();
            }
        }

        public IMvxAndroidBindingContext BindingContext { get; set; }

        IMvxBindingContext IMvxBindingContextOwner.BindingContext
        {
            get { return BindingContext; }
            // Assigning a context that is not an IMvxAndroidBindingContext throws
            // InvalidCastException.
            set { BindingContext = (IMvxAndroidBindingContext)value; }
        }

        protected virtual void OnViewModelSet()
        {
        }

        public override void SetContentView(int layoutResId)
        {
            // The layout is inflated with no parent and its bindings attached, then set through
            // SetContentView(View).
            SetContentView(BindingContext.BindingInflate(layoutResId, null));
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            this.OnViewCreate(bundle);
        }

        protected override void OnStart()
        {
            base.OnStart();
            this.OnLifetimeEvent((listener, activity) => listener.OnStart(activity));
        }

        protected override void OnRestart()
        {
            base.OnRestart();
            this.OnLifetimeEvent((listener, activity) => listener.OnRestart(activity));
        }

        protected override void OnResume()
        {
            base.OnResume();
            this.OnLifetimeEvent((listener, activity) => listener.OnResume(activity));
        }

        protected override void OnPause()
        {
            this.OnLifetimeEvent((listener, activity) => listener.OnPause(activity));
            base.OnPause();
        }

        protected override void OnStop()
        {
            this.OnLifetimeEvent((listener, activity) => listener.OnStop(activity));
            base.OnStop();
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            // The view's state goes into outState before the base class saves its own.
            this.OnViewSaveInstanceState(outState);
            base.OnSaveInstanceState(outState);
        }

        protected override void OnDestroy()
        {
            this.OnViewDestroy();
            base.OnDestroy();
        }
    }
}
