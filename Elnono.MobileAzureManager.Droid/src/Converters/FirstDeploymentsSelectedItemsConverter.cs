/*
 * Gives the selected deployments of the first group in a grouped selectable collection, or null
 * when there are no groups.
 */
using Cirrious.CrossCore.Converters;
using Cirrious.MvvmCross.Binding.ExtensionMethods;
using Elnono.AppFactory.Framework.Mvvm;
using Elnono.MobileAzureManager.Core.Models;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Elnono.MobileAzureManager.Droid.Converters
{
	public class FirstDeploymentsSelectedItemsConverter : MvxValueConverter<SelectableGroupCollection<string, Deployment>, ObservableCollection<Deployment>>
	{

		protected override ObservableCollection<Deployment> Convert(SelectableGroupCollection<string, Deployment> value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null || value.Count < 1)
				return null;

			// Only group 0 is read; selections in later groups are ignored.
			return value[0].SelectedItems;
		}
	}
}
