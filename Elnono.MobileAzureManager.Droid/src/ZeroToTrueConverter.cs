/*
 * Reverse of the count test: zero or any negative number gives true, one or more gives false.
 */
using System;
using Cirrious.CrossCore.Converters;

namespace Elnono.MobileAzureManager.Droid
{
  public class ZeroToTrueConverter : MvxValueConverter<int, bool>
  {
    protected override bool Convert(int value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value >= 1)
        return false;

      return true;
    }
  }
}
