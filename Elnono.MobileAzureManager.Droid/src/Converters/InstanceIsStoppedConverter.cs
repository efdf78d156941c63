/*
 * Maps a power status to true only when it is Stopped, so Stopping and every other status give
 * false.
 */
using System;
using Elnono.MobileAzureManager.Core.Models;
using Cirrious.CrossCore.Converters;

namespace Elnono.MobileAzureManager.Droid.Converters
{
  public class InstanceIsStoppedConverter : MvxValueConverter<PowerStatus, bool>
  {
    protected override bool Convert(PowerStatus value, Type targetType, object parameter,
      System.Globalization.CultureInfo culture)
    {
      return value == PowerStatus.Stopped;
    }
  }
}
