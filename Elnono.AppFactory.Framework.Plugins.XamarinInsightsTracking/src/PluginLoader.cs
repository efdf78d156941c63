/*
 * EnsureLoaded asks the MvvmCross plugin manager to load the platform adaptation registered for
 * this loader, using the shared static Instance.
 */
using Cirrious.CrossCore;
using Cirrious.CrossCore.Plugins;

using Elnono.AppFactory.Framework.Core.Analytics;

namespace Elnono.AppFactory.Framework.Plugins.XamarinInsightsTracking
{
	public class PluginLoader : IMvxPluginLoader
	{
		public static readonly PluginLoader Instance = new PluginLoader();

		public void EnsureLoaded()
		{
			var manager = Mvx.Resolve<IMvxPluginManager>();
			manager.EnsurePlatformAdaptionLoaded<PluginLoader>();
		}
	}
}
