/*
 * Two converters tell whether a power status is settled or in transition. The first is true only
 * for Started and Stopped. The second inverts it, so Starting, Stopping or any other value gives
 * true, and it logs each result.
 */
using System;
using Elnono.AppFactory.Framework.Core;
using Elnono.MobileAzureManager.Core.Models;
using Cirrious.CrossCore.Converters;

namespace Elnono.MobileAzureManager.Droid.Converters
{
  public class InstanceIsNotPendingStateConverter : MvxValueConverter<PowerStatus, bool>
  {
    protected override bool Convert(PowerStatus value, Type targetType, object parameter,
      System.Globalization.CultureInfo culture)
    {
      if (value == PowerStatus.Started || value == PowerStatus.Stopped)
        return true;

      return false;
    }
  }

  public class InstanceIsPendingStateConverter : InstanceIsNotPendingStateConverter
  {
    protected override bool Convert(PowerStatus value, Type targetType, object parameter,
      System.Globalization.CultureInfo culture)
    {
      // Reuses the base test so the two converters always stay exact opposites.
      var result = !base.Convert(value, targetType, parameter, culture);
      Dalveno.Logger.LogVerbose(
        "InstanceIsPendingStateConverter: Convert - return {0} for {1}",
        result,
        value);

      return result;
    }
  }
}
