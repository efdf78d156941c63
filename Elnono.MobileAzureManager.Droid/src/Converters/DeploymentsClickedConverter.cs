/*
 * Makes a per-item command that runs the cloud services view model's start/stop toggle for the
 * bound deployment.
 */
using System;
using System.Windows.Input;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Converters;
using Cirrious.CrossCore.Droid.Platform;
using Cirrious.MvvmCross.ViewModels;
using Elnono.AppFactory.Framework.Mvvm;
using Elnono.MobileAzureManager.Core.Models;
using Elnono.MobileAzureManager.Droid.Views;

namespace Elnono.MobileAzureManager.Droid.Converters
{
	public class DeploymentsClickedConverter : MvxValueConverter<Deployment, ICommand>
	{
		protected override ICommand Convert(Deployment value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Gives null when the top activity is not a CloudServicesView, has no view model, or
			// its toggle command is not an InvokerCommandAsync of Deployment.
			CloudServicesView view = Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity as CloudServicesView;
			if (view == null)
				return null;

			var viewModel = view.ViewModel;
			if (viewModel == null)
				return null;

			var command = viewModel.ToggleStartStopCommand as InvokerCommandAsync<Deployment>;
			if (command == null)
				return null;

			// Captures the bound deployment, so each list item's command toggles its own
			// deployment.
			return new MvxCommand(() => { command.Execute(value); });
		}
	}
}
