/*
 * Maps a count to true when it is one or more; zero and any negative number give false.
 */
using System;
using Cirrious.CrossCore.Converters;

namespace Elnono.MobileAzureManager.Droid
{
  public class ZeroToFalseConverter : MvxValueConverter<int, bool>
  {
    protected override bool Convert(int value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value >= 1)
        return true;

      return false;
    }
  }
}
