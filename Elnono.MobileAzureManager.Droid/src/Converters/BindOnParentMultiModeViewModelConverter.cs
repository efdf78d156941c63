/*
 * A binding converter that reads the bound string as a dotted property path and follows it on the
 * view model of the current top activity, but only when that activity is a MultiModeViewActivity.
 */
using Cirrious.CrossCore;
using Cirrious.CrossCore.Converters;
using Cirrious.CrossCore.Droid.Platform;
using System;
using System.Linq;
using Elnono.MobileAzureManager.Droid.Activities;
using Elnono.MobileAzureManager.Core.ViewModels;
using System.Reflection;

namespace Elnono.MobileAzureManager.Droid.Converters
{
    /// <summary>
    /// <para>Bind value from parent view model like:</para>
    /// <para>'{"Path": "BindOnParentMultiModeViewModelConverter"}' </para>
    /// </summary>
    public class BindOnParentMultiModeViewModelConverter : MvxValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
			string property = value as string;

			// Returns null when the top activity is of another type or the bound value is not a
			// string.
			MultiModeViewActivity activity = Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity as MultiModeViewActivity;
			if (activity != null && property != null)
				return GetPropValue(activity.ViewModel, property);

            return null;
        }

		/// <summary>
		/// Walks the path one segment at a time; for "A.B" it reads A on the object, then B on the
		/// result, giving null as soon as a value is null or a segment names no property.
		/// </summary>
		private static object GetPropValue(object obj, string name)
		{
			foreach (var part in name.Split('.'))
			{
				if (obj == null) { return null; }

				Type type = obj.GetType();
				PropertyInfo info = type.GetProperty(part);
				if (info == null) { return null; }

				obj = info.GetValue(obj, null);
			}
			return obj;
		}
    }
}
