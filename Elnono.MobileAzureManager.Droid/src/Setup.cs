/*
 * MvvmCross startup for the Android app. It creates the shared App, loads the messenger and
 * insights tracking plugins and gives the tracking plugin its configuration. It then registers the
 * Android service implementations in the IoC container. It also supplies a custom lifetime monitor
 * and view presenter, registering each as a singleton so other code resolves the same instance
 * MvvmCross uses. Finally, it extends layout inflation with a "cc" namespace abbreviation, four
 * custom binding targets and extra assemblies to search for view types.
 */
#pragma warning disable 1591

namespace Elnono.MobileAzureManager.Droid
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    using Android.Content;

    using Cirrious.CrossCore.Plugins;
    using Cirrious.MvvmCross.Binding.Bindings.Target.Construction;
    using Cirrious.MvvmCross.Binding.Droid.Target;
    using Cirrious.MvvmCross.Droid.Platform;
    using Cirrious.MvvmCross.Plugins.Messenger;
    using Cirrious.MvvmCross.ViewModels;

    using Elnono.AppFactory.Framework.Core;
    using Elnono.AppFactory.Framework.Core.Services;
    using Elnono.AppFactory.Framework.Plugins.XamarinInsightsTracking;
    using Elnono.MobileAzureManager.Core;
    using Elnono.MobileAzureManager.Droid.Bindings;

    public class Setup : MvxAndroidSetup
    {
        public Setup(Context applicationContext)
            : base(applicationContext)
        {
        }

        protected override IMvxApplication CreateApp()
        {
            return new App();
        }

        public override void LoadPlugins(IMvxPluginManager pluginManager)
        {
            base.LoadPlugins(pluginManager);
            // Makes sure both plugins are loaded in addition to those the base setup loads.
            pluginManager.EnsurePluginLoaded<Cirrious.MvvmCross.Plugins.Messenger.PluginLoader>();
            pluginManager.EnsurePluginLoaded<AppFactory.Framework.Plugins.XamarinInsightsTracking.PluginLoader>();
        }

        protected override IMvxPluginConfiguration GetPluginConfiguration(Type plugin)
        {
            // Only the insights tracking plugin gets a custom configuration; every other plugin
            // gets the base configuration.
            if (plugin == typeof(AppFactory.Framework.Plugins.XamarinInsightsTracking.Plugin))
            {
                return new XamarinInsightsTrackingConfiguration
                {
                    ApiKey = "YOUR_XAMARIN_INSIGHTS_API_KEY"
                };
            }

            return base.GetPluginConfiguration(plugin);
        }

        protected override void InitializePlatformServices()
        {
            // The logging service is registered first, with threshold Info, before the version is
            // logged and before the base platform initialization runs.
            Cirrious.CrossCore.Mvx.RegisterSingleton(typeof(Elnono.AppFactory.Framework.Core.Diagnostics.ILoggingService), new Services.MamLoggingService(Elnono.AppFactory.Framework.Core.Diagnostics.LoggingLevel.Info));

            try
            {
                // Reads this app's own package info with no extra flags. A failure is logged as an
                // error and startup continues.
                var pInfo = Android.App.Application.Context.PackageManager.GetPackageInfo(Android.App.Application.Context.PackageName, 0);
                Dalveno.Logger.LogInformation("Current App version is {0} (Android)", pInfo.VersionName);
            }
            catch (Exception e)
            {
                Dalveno.Logger.LogError(e, "Current App version is 'unknown' (Android) duo to exception retrieving version information.");
            }

            // Runs after the logging setup, and before the registrations below.
            base.InitializePlatformServices();

            // Each lazy singleton is constructed on first resolve and that same instance is
            // returned afterwards.
            Cirrious.CrossCore.Mvx.LazyConstructAndRegisterSingleton<AppFactory.Framework.Core.Services.IPlatformService, AppFactory.Framework.Droid.Services.DroidPlatformService>();
            Cirrious.CrossCore.Mvx.LazyConstructAndRegisterSingleton<Core.Services.ICachingService, Core.Services.CachingService>();
            Cirrious.CrossCore.Mvx.LazyConstructAndRegisterSingleton<Core.Services.IExtendedPurchaseService, Services.ExtendedPurchaseService>();
            Cirrious.CrossCore.Mvx.LazyConstructAndRegisterSingleton<Core.Services.IPublishSettingsService, PublishSettingsService>();
            Cirrious.CrossCore.Mvx.LazyConstructAndRegisterSingleton<Core.Services.IErrorLogSendService, Core.Droid.Services.DroidErrorLogSendService>();
            Cirrious.CrossCore.Mvx.LazyConstructAndRegisterSingleton<Core.Services.IVoucherService, Core.Services.VoucherService>();
            Cirrious.CrossCore.Mvx.LazyConstructAndRegisterSingleton<Core.Services.IWebAppsManager, Core.Services.WebAppsManager>();
            Cirrious.CrossCore.Mvx.LazyConstructAndRegisterSingleton<Core.Services.ISubscriptionManager, Core.Services.SubscriptionManager>();
            Cirrious.CrossCore.Mvx.LazyConstructAndRegisterSingleton<Core.Services.IQuickAccessService, Core.Droid.Services.DroidQuickAccessService>();
            
            Cirrious.CrossCore.Mvx.LazyConstructAndRegisterSingleton<Core.RestApi.IRestClient, Core.Droid.RestApi.DroidRestClient>();
            Cirrious.CrossCore.Mvx.LazyConstructAndRegisterSingleton<Core.Providers.ICloudDataProvider, AzureRestApiDataProvider>();
            Cirrious.CrossCore.Mvx.LazyConstructAndRegisterSingleton<Core.Providers.ILocalStorageProvider, MamLocalStorageProvider>();
            Cirrious.CrossCore.Mvx.LazyConstructAndRegisterSingleton<Core.Droid.Provider.IInAppBillingProvider, Core.Droid.Provider.InAppBillingProvider>();

            Cirrious.CrossCore.Mvx.LazyConstructAndRegisterSingleton<Core.Droid.Services.ICipherStorageService, Core.Droid.Services.DroidCipherStorageService>();

            Cirrious.CrossCore.Mvx.LazyConstructAndRegisterSingleton<AppFactory.Framework.Core.ErrorHandling.IExceptionHandler, MamExceptionHandler>();

            Cirrious.CrossCore.Mvx.LazyConstructAndRegisterSingleton<IMessageDialogService, Core.Droid.Services.DroidExtendedMessageDialogService>();
            Cirrious.CrossCore.Mvx.LazyConstructAndRegisterSingleton<AppFactory.Framework.Core.Provider.IResourcesProvider, AppFactory.Framework.Droid.Providers.DroidResourcesProvider>();
            Cirrious.CrossCore.Mvx.LazyConstructAndRegisterSingleton<AppFactory.Framework.Core.Security.ICertificateManager, Core.Droid.Security.DroidCertificateManager>();
            // RegisterType gives every resolve a new instance, unlike the lazy singletons around
            // it; the same applies to IMamDialog below.
            Cirrious.CrossCore.Mvx.RegisterType<AppFactory.Framework.Core.Http.IHttpClient, Core.Droid.Http.XmlDroidHttpClient>();
            Cirrious.CrossCore.Mvx.LazyConstructAndRegisterSingleton<AppFactory.Framework.Core.Provider.ISettingsProvider, Core.Droid.Provider.MamDroidSettingsProvider>();
            
            Cirrious.CrossCore.Mvx.RegisterType<Core.Droid.Common.IMamDialog, Controls.MamDialog>();
            Cirrious.CrossCore.Mvx.LazyConstructAndRegisterSingleton<Core.AzureApi.IAzureServiceClient, Core.AzureApi.AzureServiceClient>();
        }

        protected override Cirrious.MvvmCross.Droid.Views.MvxAndroidLifetimeMonitor CreateLifetimeMonitor()
        {
            var monitor = new Core.Droid.LifeTimeMonitoring.MamMvxLifetimeMonitor();
            // The same monitor object is returned to MvvmCross and also made resolvable as
            // ILifeTimeChanged.
            Cirrious.CrossCore.Mvx.RegisterSingleton<Core.Droid.LifeTimeMonitoring.ILifeTimeChanged>(monitor);
            return monitor;
        }

        protected override Cirrious.MvvmCross.Droid.Views.IMvxAndroidViewPresenter CreateViewPresenter()
        {
            var mamPresenter = new Core.Droid.Presenter.MamDroidViewPresenter();
            // The generic argument is inferred, so the presenter is registered under its concrete
            // MamDroidViewPresenter type.
            Cirrious.CrossCore.Mvx.RegisterSingleton(mamPresenter);
            return mamPresenter;
        }

        protected override Cirrious.CrossCore.Platform.IMvxTrace CreateDebugTrace()
        {
            return new DebugTrace();
        }

        protected override IDictionary<string, string> ViewNamespaceAbbreviations
        {
            get
            {
                // Adds to the base dictionary rather than replacing it, so the default
                // abbreviations keep working.
                var baseAbbrevations = base.ViewNamespaceAbbreviations;
                // Lets layout XML refer to controls in the Controls namespace through the "cc"
                // prefix.
                baseAbbrevations["cc"] = "Elnono.MobileAzureManager.Droid.Controls";
                return baseAbbrevations;
            }
        }

        protected override void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
        {
            // Each factory binds a named target property on the given view type to its custom
            // binding class. For example, "TextColor" on a TextView is handled by
            // TextViewTextColorBinding.
            registry.RegisterFactory(new MvxCustomBindingFactory<Android.Widget.TextView>("TextColor", view => new TextViewTextColorBinding(view)));
            registry.RegisterFactory(new MvxCustomBindingFactory<Android.Views.View>("BackgroundColor", view => new ViewBackgroundColorBinding(view)));
            registry.RegisterFactory(new MvxCustomBindingFactory<Android.Support.V7.Widget.SwitchCompat>("Checked", view => new SwitchCompatTargetBinding(view)));
            registry.RegisterFactory(new MvxCustomBindingFactory<Controls.MamSwitchV2>("CheckedSilent", view => new MamSwitchV2TargetBinding(view)));
        }

        protected override IList<Assembly> AndroidViewAssemblies
        {
            get
            {
                // The base list is extended in place so that views from the libraries below can be
                // inflated from binding layouts.
                var baseAssemblies = base.AndroidViewAssemblies;
                baseAssemblies.Add(typeof(Android.Support.V7.Widget.Toolbar).Assembly); // Android.Support.v7.appcompat.dll
                baseAssemblies.Add(typeof(Android.Support.V7.Widget.CardView).Assembly); // Xamarin.Android.Support.v7.CardView.dll
                baseAssemblies.Add(typeof(Controls.BindableSwipeRefreshLayout).Assembly);
                baseAssemblies.Add(typeof(Android.Support.V4.Widget.SwipeRefreshLayout).Assembly);
                baseAssemblies.Add(typeof(com.refractored.fab.FloatingActionButton).Assembly);

                return baseAssemblies;
            }
        }
    }
}
