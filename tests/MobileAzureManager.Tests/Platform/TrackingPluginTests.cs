/*
 * Loads the tracking plugin through an MvvmCross plugin manager and checks that it registers
 * itself as ITrackingService and that an opt-out carries over to a new tracker.
 */
using Cirrious.CrossCore;
using Cirrious.CrossCore.Plugins;
using Elnono.AppFactory.Framework.Core.Analytics;
using Elnono.AppFactory.Framework.Core.Provider;
using Elnono.AppFactory.Framework.Plugins.XamarinInsightsTracking;
using MobileAzureManager.Tests.Core;
using Xunit;

namespace MobileAzureManager.Tests.Platform
{
    [Collection("Mvx")]
    public class TrackingPluginTests
    {
        [Fact]
        public void LoadedPlugin_IsTheTracker_AndKeepsTheUsersOptOut()
        {
            CoreServices.Register();
            Mvx.RegisterSingleton<ISettingsProvider>(new MemorySettings());
            // Every plugin gets the same configuration with a fixed API key.
            var manager = new MvxPluginManager(plugin => new XamarinInsightsTrackingConfiguration { ApiKey = "key" });
            Mvx.RegisterSingleton<IMvxPluginManager>(manager);

            manager.EnsurePluginLoaded<PluginLoader>();
            var tracker = Mvx.Resolve<ITrackingService>();
            tracker.DisableTracking();

            Assert.IsType<XamarinTrackingService>(tracker);
            // A new instance still reports disabled, so the opt-out outlives the tracker that set
            // it.
            Assert.True(new XamarinTrackingService().IsDisabled);
        }
    }
}
