// Stand-in for MvvmCross 3 (Android part): Cirrious.MvvmCross.Droid.Views: splash screen, view presenter (view model ->
// activity by the XxxViewModel/XxxView convention, the request carried by the Intent), lifetime monitor and the helpers
// an activity uses to get its view model, bind its layout and report its lifecycle.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Droid;
using Cirrious.CrossCore.Droid.Platform;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Droid.Platform;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;

namespace Cirrious.MvvmCross.Droid.Views
{
    /// <summary>
    /// Imitates the MvvmCross Android views: the presenter turns a view model request into an
    /// Intent for the matching activity, the activity's extension calls load that view model back
    /// from the Intent and report lifecycle events to the monitor, and the monitor tracks which
    /// activity is on top.
    /// </summary>
    public interface IMvxAndroidViewPresenter : IMvxViewPresenter { }

    public interface IMvxAndroidActivityLifetimeListener
    {
        void OnCreate(Activity activity);
        void OnStart(Activity activity);
        void OnRestart(Activity activity);
        void OnResume(Activity activity);
        void OnPause(Activity activity);
        void OnStop(Activity activity);
        void OnDestroy(Activity activity);
    }

    public interface IMvxAndroidView : IMvxView, IMvxBindingContextOwner
    {
        new IMvxViewModel ViewModel { get; set; }
        object DataContext { get; set; }
    }

    // Tracks the live activities and the top one (the last created or resumed that is not yet destroyed).
    public class MvxAndroidLifetimeMonitor : IMvxAndroidActivityLifetimeListener, IMvxAndroidCurrentTopActivity
    {
        private readonly List<Activity> _activities = new List<Activity>();

        public Activity Activity { get; private set; }

        internal IReadOnlyList<Activity> Activities => _activities.ToList();

        public virtual void OnCreate(Activity activity)
        {
            if (!_activities.Contains(activity)) _activities.Add(activity);
            Activity = activity;
        }

        public virtual void OnStart(Activity activity) { }
        public virtual void OnRestart(Activity activity) { }

        public virtual void OnResume(Activity activity)
        {
            Activity = activity;
        }

        public virtual void OnPause(Activity activity) { }
        public virtual void OnStop(Activity activity) { }

        public virtual void OnDestroy(Activity activity)
        {
            _activities.Remove(activity);
            if (Activity == activity) Activity = _activities.LastOrDefault();
        }
    }

    public abstract class MvxSplashScreenActivity : Activity
    {
        private readonly int _resourceId;
        private bool _started;

        protected MvxSplashScreenActivity(int resourceId)
        {
            _resourceId = resourceId;
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(_resourceId);
        }

        // Once shown, runs setup (queued on the UI thread, so the host sees the app busy until it is done) and starts the app.
        protected override void OnResume()
        {
            base.OnResume();
            if (_started) return;
            _started = true;
            new Handler(Looper.MainLooper).Post(() =>
            {
                MvxAndroidSetupSingleton.EnsureInitialized(this);
                Mvx.Resolve<IMvxAppStart>().Start();
            });
        }
    }

    public class MvxAndroidViewPresenter : IMvxAndroidViewPresenter
    {
        protected Activity Activity => Mvx.TryResolve<IMvxAndroidCurrentTopActivity>(out var top) ? top.Activity : null;

        // Starts the activity shown for the request's view model; the Intent carries the request.
        public virtual void Show(MvxViewModelRequest request)
        {
            var activity = Activity;
            var intent = MvxViewsContainer.CreateIntent(request);
            if (activity != null) activity.StartActivity(intent);
            else Mvx.Resolve<IMvxAndroidGlobals>().ApplicationContext.StartActivity(intent.AddFlags(ActivityFlags.NewTask));
        }

        public virtual void ChangePresentation(MvxPresentationHint hint)
        {
            if (hint is MvxClosePresentationHint close) Close(close.ViewModelToClose);
        }

        // Finishes the (topmost) live activity that shows this view model.
        public virtual void Close(IMvxViewModel viewModel)
        {
            // MvvmCross 3 finishes only the current top activity and logs a warning when that
            // activity shows another view model; this stub instead searches every live activity,
            // newest first.
            var activities = (Mvx.TryResolve<IMvxAndroidCurrentTopActivity>(out var top) ? top as MvxAndroidLifetimeMonitor : null)?.Activities ?? new Activity[0];
            var activity = activities.Reverse().FirstOrDefault(a => (a as IMvxView)?.ViewModel == viewModel && !a.IsFinishing);
            if (activity == null) MvxAndroidLog.Warn("Close: no activity shows view model {0}", viewModel?.GetType().Name);
            else activity.Finish();
        }
    }

    // View model type <-> activity type by the XxxViewModel/XxxView convention, and the requests the Intents refer to.
    internal static class MvxViewsContainer
    {
        public const string RequestExtra = "MvxLaunchData";
        private static readonly Dictionary<string, MvxViewModelRequest> Requests = new Dictionary<string, MvxViewModelRequest>();
        private static int _nextRequest;

        public static Assembly[] ViewAssemblies { get; set; } = new Assembly[0];

        private static IEnumerable<Type> Types(IEnumerable<Assembly> assemblies)
            => assemblies.SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } });

        public static Type GetViewType(Type viewModelType)
        {
            var name = viewModelType.Name.EndsWith("Model", StringComparison.Ordinal) ? viewModelType.Name.Substring(0, viewModelType.Name.Length - 5) : null;
            var views = Types(ViewAssemblies).Where(t => !t.IsAbstract && typeof(Activity).IsAssignableFrom(t) && typeof(IMvxView).IsAssignableFrom(t)).ToList();
            return views.FirstOrDefault(t => t.Name == name)
                ?? views.FirstOrDefault(t => t.GetProperty("ViewModel", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)?.PropertyType == viewModelType)
                ?? throw new InvalidOperationException("View type not found for " + viewModelType.FullName);
        }

        public static Type GetViewModelType(Type viewType)
        {
            var declared = viewType.GetProperty("ViewModel", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)?.PropertyType;
            if (declared != null && typeof(IMvxViewModel).IsAssignableFrom(declared) && !declared.IsInterface && !declared.IsAbstract) return declared;
            var name = viewType.Name + "Model";
            var app = Mvx.TryResolve<IMvxApplication>(out var a) ? a.GetType().Assembly : null;
            return Types(new[] { app, viewType.Assembly }.Where(x => x != null).Concat(AppDomain.CurrentDomain.GetAssemblies()).Distinct())
                       .FirstOrDefault(t => t.Name == name && !t.IsAbstract && typeof(IMvxViewModel).IsAssignableFrom(t))
                   ?? throw new InvalidOperationException("View model type not found for " + viewType.FullName);
        }

        public static Intent CreateIntent(MvxViewModelRequest request)
        {
            string key;
            lock (Requests)
            {
                key = (++_nextRequest).ToString();
                Requests[key] = request;
            }
            // The extra holds only a key into this process's request table, while MvvmCross
            // serializes the request itself into the MvxLaunchData extra.
            return new Intent(Mvx.Resolve<IMvxAndroidGlobals>().ApplicationContext, GetViewType(request.ViewModelType)).PutExtra(RequestExtra, key);
        }

        // The request an Intent carries, or a default request (no parameters) for the view's type.
        public static MvxViewModelRequest GetRequest(Intent intent, Type viewType)
        {
            var key = intent?.GetStringExtra(RequestExtra);
            lock (Requests)
                if (key != null && Requests.TryGetValue(key, out var request)) return request;
            return new MvxViewModelRequest(GetViewModelType(viewType), null, null, null);
        }
    }

    // What an activity implementing IMvxAndroidView calls from its lifecycle methods.
    public static class MvxAndroidViewExtensions
    {
        // Ensures setup, reports the creation and sets the view model loaded for the activity's Intent.
        public static void OnViewCreate(this IMvxAndroidView view, Bundle bundle)
        {
            var activity = (Activity)view;
            MvxAndroidSetupSingleton.EnsureInitialized(activity);
            view.OnLifetimeEvent((listener, a) => listener.OnCreate(a));
            if (view.ViewModel != null) return;
            var request = MvxViewsContainer.GetRequest(activity.Intent, view.GetType());
            // The saved state passed to Load is always null here, while MvvmCross passes the state
            // saved for the activity.
            view.ViewModel = new MvxDefaultViewModelLocator().Load(request.ViewModelType, new MvxBundle(request.ParameterValues), null);
        }

        public static void OnLifetimeEvent(this IMvxAndroidView view, Action<IMvxAndroidActivityLifetimeListener, Activity> report)
        {
            if (Mvx.TryResolve<IMvxAndroidActivityLifetimeListener>(out var listener)) report(listener, (Activity)view);
        }

        /// <summary>
        /// outState is ignored and the filled MvxBundle is dropped here, while MvvmCross writes the
        /// view model's saved state into outState.
        /// </summary>
        public static void OnViewSaveInstanceState(this IMvxAndroidView view, Bundle outState) => view.ViewModel?.SaveState(new MvxBundle());

        public static void OnViewDestroy(this IMvxAndroidView view)
        {
            view.OnLifetimeEvent((listener, a) => listener.OnDestroy(a));
            view.BindingContext?.ClearAllBindings();
        }
    }
}
