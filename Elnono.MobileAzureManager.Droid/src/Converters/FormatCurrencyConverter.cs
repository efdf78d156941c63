/*
 * Formats a price as currency with three decimals, using German culture when the current language
 * is German and US English otherwise.
 */
using Cirrious.CrossCore.Converters;
using System;
using System.Globalization;

namespace Elnono.MobileAzureManager.Droid.Converters
{
	public class FormatCurrencyConverter : MvxValueConverter<double, string>
	{
		protected override string Convert(double price, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// The binding's culture argument is ignored; in US English 1.5 becomes "$1.500".
			CultureInfo cultureInfo = new CultureInfo(CultureInfo.CurrentCulture.TwoLetterISOLanguageName == "de" ? "de" : "en-us");

			return price.ToString("C3", cultureInfo);
		}
	}
}
