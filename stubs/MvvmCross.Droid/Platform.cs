// Stand-in for MvvmCross 3 (Android part): Cirrious.CrossCore.Droid(.Platform/.Views) and Cirrious.MvvmCross.Droid.Platform:
// the Android setup with its start order, the setup singleton found by reflection, the UI-thread dispatcher, MvxAndroidTask.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Cirrious.CrossCore.Droid;
using Cirrious.CrossCore.Droid.Platform;
using Cirrious.CrossCore.Platform;
using Cirrious.CrossCore.Plugins;
using Cirrious.MvvmCross.Binding;
using Cirrious.MvvmCross.Binding.Bindings.Target.Construction;
using Cirrious.MvvmCross.Binding.Droid;
using Cirrious.MvvmCross.Binding.Droid.Views;
using Cirrious.MvvmCross.Droid.Views;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;

namespace Cirrious.CrossCore.Droid
{
    public interface IMvxAndroidGlobals
    {
        Context ApplicationContext { get; }
    }
}

namespace Cirrious.CrossCore.Droid.Platform
{
    public interface IMvxAndroidCurrentTopActivity
    {
        Activity Activity { get; }
    }
}

namespace Cirrious.CrossCore.Droid.Views
{
    // Placeholder: the namespace is imported but none of its types is used.
    public static class MvxCrossCoreDroidViewsNamespace { }
}

namespace Cirrious.MvvmCross.Droid.Platform
{
    public abstract class MvxAndroidSetup
    {
        private sealed class Globals : IMvxAndroidGlobals
        {
            public Context ApplicationContext { get; set; }
        }

        private sealed class LogTrace : IMvxTrace
        {
            public void Trace(MvxTraceLevel level, string tag, string message, params object[] args)
                => Android.Util.Log.Info(tag, args == null || args.Length == 0 ? message : string.Format(message, args));
        }

        protected MvxAndroidSetup(Context applicationContext)
        {
            ApplicationContext = applicationContext;
        }

        protected Context ApplicationContext { get; }

        // The start order the app relies on: trace, dispatcher, globals, platform services (the app's logger, which the
        // plug-ins use), plugins, lifetime monitor, presenter + view dispatcher, bindings, then the app (its converters too).
        public virtual void Initialize()
        {
            Mvx.RegisterSingleton<IMvxTrace>(CreateDebugTrace());
            var dispatcher = new MvxAndroidMainThreadDispatcher();
            Mvx.RegisterSingleton<IMvxAndroidGlobals>(new Globals { ApplicationContext = ApplicationContext });
            InitializePlatformServices();
            var pluginManager = new MvxPluginManager(GetPluginConfiguration);
            Mvx.RegisterSingleton<IMvxPluginManager>(pluginManager);
            LoadPlugins(pluginManager);
            var monitor = CreateLifetimeMonitor();
            Mvx.RegisterSingleton<IMvxAndroidCurrentTopActivity>(monitor);
            Mvx.RegisterSingleton<IMvxAndroidActivityLifetimeListener>(monitor);
            var presenter = CreateViewPresenter();
            Mvx.RegisterSingleton(presenter);
            Mvx.RegisterSingleton<IMvxViewPresenter>(presenter);
            Mvx.RegisterSingleton<IMvxViewDispatcher>(new MvxViewDispatcher(dispatcher, presenter));
            MvxViewsContainer.ViewAssemblies = new[] { GetType().Assembly };
            MvxAndroidBindingBuilder.RegisterDefaults(MvxBindingSetup.TargetFactories);
            FillTargetFactories(MvxBindingSetup.TargetFactories);
            MvxAndroidBindingBuilder.ViewNamespaceAbbreviations = ViewNamespaceAbbreviations;
            MvxAndroidBindingBuilder.ViewAssemblies = AndroidViewAssemblies;
            var app = CreateApp();
            Mvx.RegisterSingleton(app);
            foreach (var assembly in new[] { GetType().Assembly, app.GetType().Assembly }.Distinct()) MvxBindingSetup.Converters.Fill(assembly);
            app.Initialize();
        }

        protected abstract IMvxApplication CreateApp();

        public virtual void LoadPlugins(IMvxPluginManager pluginManager) { }

        protected virtual IMvxPluginConfiguration GetPluginConfiguration(Type plugin) => null;

        protected virtual void InitializePlatformServices() { }

        protected virtual MvxAndroidLifetimeMonitor CreateLifetimeMonitor() => new MvxAndroidLifetimeMonitor();

        protected virtual IMvxAndroidViewPresenter CreateViewPresenter() => new MvxAndroidViewPresenter();

        protected virtual IMvxTrace CreateDebugTrace() => new LogTrace();

        protected virtual IDictionary<string, string> ViewNamespaceAbbreviations
            => new Dictionary<string, string> { ["Mvx"] = typeof(MvxListView).Namespace };

        protected virtual void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry) { }

        protected virtual IList<Assembly> AndroidViewAssemblies
            => new List<Assembly> { typeof(Android.Views.View).Assembly, typeof(MvxListView).Assembly, GetType().Assembly };
    }

    // Runs the app's Setup (the type named "Setup" deriving MvxAndroidSetup, ctor(Context)) once per application.
    internal static class MvxAndroidSetupSingleton
    {
        private static readonly object Gate = new object();
        private static Context _initializedFor;

        public static void EnsureInitialized(Context context)
        {
            var applicationContext = context.ApplicationContext ?? context;
            lock (Gate)
            {
                if (ReferenceEquals(_initializedFor, applicationContext)) return;
                var setupType = new[] { context.GetType().Assembly }.Concat(AppDomain.CurrentDomain.GetAssemblies())
                    .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
                    .FirstOrDefault(t => t.Name == "Setup" && !t.IsAbstract && typeof(MvxAndroidSetup).IsAssignableFrom(t))
                    ?? throw new InvalidOperationException("No Setup class deriving MvxAndroidSetup found");
                var setup = (MvxAndroidSetup)Activator.CreateInstance(setupType, applicationContext);
                setup.Initialize();
                _initializedFor = applicationContext;
            }
        }
    }

    // Runs actions on the Android UI thread: inline when already there, else posted (errors of posted actions are traced).
    internal sealed class MvxAndroidMainThreadDispatcher : MvxMainThreadDispatcher
    {
        private static readonly Handler UiHandler = new Handler(Looper.MainLooper);

        public override bool RequestMainThreadAction(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread) action();
            else UiHandler.Post(() =>
            {
                try { action(); }
                catch (Exception e) { MvxAndroidLog.Warn("Exception in main thread action: {0}", e); }
            });
            return true;
        }
    }

    internal static class MvxAndroidLog
    {
        public static void Warn(string message, params object[] args)
        {
            if (Mvx.TryResolve<IMvxTrace>(out var trace)) trace.Trace(MvxTraceLevel.Warning, "mvx", message, args);
            else Android.Util.Log.Warn("mvx", string.Format(message, args));
        }
    }

    // Starts activities from the current top activity (or the application context when none is shown).
    public class MvxAndroidTask
    {
        protected void StartActivity(Intent intent)
        {
            // MvvmCross's MvxAndroidTask resolves the top activity and, when none is shown, only
            // traces a warning and drops the intent. This stub instead starts the intent from the
            // application context with the NewTask flag added. It also tolerates a top-activity
            // service that was never registered, where a plain Resolve would fail.
            var activity = Mvx.TryResolve<IMvxAndroidCurrentTopActivity>(out var top) ? top.Activity : null;
            if (activity != null) activity.StartActivity(intent);
            else Mvx.Resolve<IMvxAndroidGlobals>().ApplicationContext.StartActivity(intent.AddFlags(ActivityFlags.NewTask));
        }
    }
}
