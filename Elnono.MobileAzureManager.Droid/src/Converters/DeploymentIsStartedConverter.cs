/*
 * Turns a deployment status into true only when it is Running.
 */
using System;
using Cirrious.CrossCore.Converters;
using Elnono.MobileAzureManager.Core.Models;

namespace Elnono.MobileAzureManager.Droid.Converters
{
	public class DeploymentIsStartedConverter : MvxValueConverter<DeploymentStatus, bool>
	{
		protected override bool Convert(DeploymentStatus value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
            // Starting and every other status give false.
            return value == DeploymentStatus.Running;
		}
	}
}
