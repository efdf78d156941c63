/*
 * Gives the selected items of the first entry in a bound list, but only when that entry is a group
 * of virtual machines keyed by string; otherwise null.
 */
using Cirrious.CrossCore.Converters;
using Cirrious.MvvmCross.Binding.ExtensionMethods;
using Elnono.AppFactory.Framework.Mvvm;
using Elnono.MobileAzureManager.Core.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Elnono.MobileAzureManager.Droid.Converters
{
	public class FirstGroupSelectedItemsConverter : MvxValueConverter
	{
		public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var collection = value as IList;
			if (collection == null || collection.Count < 1)
				return null;

			// A first entry of any other type, such as a deployment group, gives null rather than
			// throwing.
			var group = collection.ElementAt(0) as SelectableGroupCollection<string, VirtualMachine>.Group;
			if (group == null)
				return null;

			return group.SelectedItems;
		}
	}
}
