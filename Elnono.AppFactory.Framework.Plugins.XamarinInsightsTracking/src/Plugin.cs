/*
 * Registers the analytics plugin with MvvmCross. Configure stores the API key from an
 * XamarinInsightsTrackingConfiguration. Load then creates and initializes an
 * XamarinTrackingService and registers it as the ITrackingService singleton, so Configure must run
 * before Load.
 */
using Cirrious.CrossCore;
using Cirrious.CrossCore.Plugins;

using Elnono.AppFactory.Framework.Core.Analytics;

namespace Elnono.AppFactory.Framework.Plugins.XamarinInsightsTracking
{
	public class Plugin : IMvxPlugin, IMvxConfigurablePlugin
	{
		public void Configure(IMvxPluginConfiguration configuration)
		{
			if (configuration == null)
				return;

			var config = (XamarinInsightsTrackingConfiguration) configuration;
			_apiKey = config.ApiKey;
		}

		public void Load()
		{
			var trackingService = new XamarinTrackingService();
			trackingService.Initialize(_apiKey);

			Mvx.RegisterSingleton<ITrackingService>(trackingService);
		}

		/// <summary>
		/// If Configure gets null, the key stays empty, and Initialize then uses
		/// Insights.DebugModeKey.
		/// </summary>
		private string _apiKey = "";
	}

	public class XamarinInsightsTrackingConfiguration : IMvxPluginConfiguration
	{
		public string ApiKey { get; set; }
	}
}
