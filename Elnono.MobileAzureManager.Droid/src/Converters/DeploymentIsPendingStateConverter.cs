/*
 * Returns the opposite of the base not-pending converter for a deployment status and logs each
 * result at verbose level.
 */
using Elnono.MobileAzureManager.Core.Models;
using System;
using Elnono.AppFactory.Framework.Core;
using Cirrious.CrossCore.Converters;

namespace Elnono.MobileAzureManager.Droid.Converters
{
    public class DeploymentIsPendingStateConverter : DeploymentIsNotPendingStateConverter
    {
        protected override bool Convert(DeploymentStatus value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Whatever the base treats as not pending becomes false here, and the reverse.
            bool result = !base.Convert(value, targetType, parameter, culture);

            Dalveno.Logger.LogVerbose("DeploymentIsPendingStateConverter: Convert - return {0} for {1}", result, value);
            return result;
        }
    }
}
