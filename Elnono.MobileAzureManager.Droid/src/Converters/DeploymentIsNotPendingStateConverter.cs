using System;
using Cirrious.CrossCore.Converters;
using Elnono.MobileAzureManager.Core.Models;

namespace Elnono.MobileAzureManager.Droid.Converters
{
    // Only the settled states count as not pending (Running, Suspended, Stopped); transitions and Unknown are pending.
    public class DeploymentIsNotPendingStateConverter : MvxValueConverter<DeploymentStatus, bool>
    {
        protected override bool Convert(DeploymentStatus value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value == DeploymentStatus.Running || value == DeploymentStatus.Suspended || value == DeploymentStatus.Stopped;
        }
    }
}
