/*
 * A binding converter that reads the bound string as a dotted property path and resolves it on the
 * view model of the current top activity when that activity is a MamActivity, giving null
 * otherwise.
 */
using Cirrious.CrossCore;
using Cirrious.CrossCore.Converters;
using Cirrious.CrossCore.Droid.Platform;
using Elnono.MobileAzureManager.Core.Droid.Common;
using Elnono.MobileAzureManager.Core.ViewModels;
using Elnono.MobileAzureManager.Droid.Activities;
using System;
using System.Linq;
using System.Reflection;

namespace Elnono.MobileAzureManager.Droid.Converters
{
    /// <summary>
    /// <para>Bind value from parent view model like:</para>
    /// <para>'{"Path": "BindOnParentViewModelConverter"}' </para>
    /// </summary>
    public class BindOnParentViewModelConverter : MvxValueConverter
    {
		public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
			MamViewModel viewModel = GetCurrentViewModel();
			string property = value as string;

			if (property == null || viewModel == null)
			{
				return null;
			}

			return GetPropValue(viewModel, property);
		}

		/// <summary>
		/// Gives null when the top activity is not a MamActivity; the view model itself may also be
		/// null, and Convert checks for that.
		/// </summary>
		private static MamViewModel GetCurrentViewModel()
		{
			MamActivity activity = Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity as MamActivity;
			if (activity != null)
			{
				return activity.ViewModel;
			}
			return null;
		}

		/// <summary>
		/// For "Account.Name" it reads Account on the view model, then Name on that value; a null
		/// along the way or an unknown property name ends the walk with null.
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
