/*
 * Shows a single dash in place of a null or empty string; any other string, even whitespace,
 * passes through unchanged.
 */
using System;
using Cirrious.CrossCore.Converters;

namespace Elnono.MobileAzureManager.Droid.Converters
{
  public class StringNullOrEmtpyToDashConverter : MvxValueConverter<String, String>
  {
    protected override string Convert(string value, Type targetType, object parameter,
      System.Globalization.CultureInfo culture)
    {
      if (String.IsNullOrEmpty(value))
        return "-";

      return value;
    }
  }
}
