using Cirrious.CrossCore.Converters;
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Views;
using System.Collections;
using Cirrious.MvvmCross.Binding;
using Cirrious.MvvmCross.Binding.ExtensionMethods;

namespace Elnono.MobileAzureManager.Droid.Converters
{
    /// <summary>
    /// Converts an empty or null enumeration to ViewStates.Gone, otherwise to ViewStates.Visible.
    /// If a parameter with true is passed, the result is inverted.
    /// </summary>
    public class EnumerableNullOrEmptyToBoolConverter : MvxValueConverter<IEnumerable, ViewStates>
    {
		/// <summary>
		/// Only a boxed bool true inverts the result; a string "true" or any other parameter keeps
		/// the normal mapping.
		/// </summary>
		protected override ViewStates Convert(IEnumerable value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
			bool inverted = parameter is bool && (bool)parameter;
			if (inverted)
			{
				// Null and empty are handled alike, so an unset list shows the same state as an
				// empty one.
				if (value == null || value.Count() < 1)
				{
					return ViewStates.Visible;
				}
				else
				{
					return ViewStates.Gone;
				}
			}
			else
			{
				if (value != null && value.Count() >= 1)
				{
					return ViewStates.Visible;
				}
				return ViewStates.Gone;
			}
        }
    }
}
