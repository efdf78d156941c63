/*
 * Turns a VirtualMachineGrouping value into its localized label from CoreStrings so MvvmCross
 * bindings can show groupings as text. The public one-argument overload sends callers outside
 * bindings through the same switch.
 */
using System;
using Cirrious.CrossCore.Converters;
using Elnono.MobileAzureManager.Core.Models;
using Elnono.MobileAzureManager.Core.Resources;

namespace Elnono.MobileAzureManager.Droid.Converters
{
    public class GroupedByToStringConverter : MvxValueConverter<VirtualMachineGrouping, string>
    {
	    protected override string Convert(VirtualMachineGrouping value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
	    {
		    switch (value)
		    {
				case VirtualMachineGrouping.Default:
					return CoreStrings.Enum_VirtualMachineGrouping_Default;
				case VirtualMachineGrouping.Location:
					return CoreStrings.Enum_VirtualMachineGrouping_Location;
				case VirtualMachineGrouping.Status:
					return CoreStrings.Enum_VirtualMachineGrouping_Status;
				case VirtualMachineGrouping.CloudServices:
					return CoreStrings.Enum_VirtualMachineGrouping_CloudServices;
				case VirtualMachineGrouping.Subscription:
					return CoreStrings.Enum_VirtualMachineGrouping_Subscription;
				case VirtualMachineGrouping.Custom:
					return CoreStrings.Enum_VirtualMachineGrouping_Custom;
				// Reached by any value outside the six named members, such as an integer cast to
				// the enum, so each new grouping needs a case here.
				default:
					throw new ArgumentOutOfRangeException("value");
		    }
	    }

		/// <summary>
		/// Shortcut for code outside bindings; uses the current culture and shares the throw on
		/// unknown groupings.
		/// </summary>
		public string Convert(VirtualMachineGrouping value)
		{
			// The switch never reads the target type, parameter or culture passed here, so only
			// value picks the returned string.
			return Convert(value, typeof (string), null, System.Globalization.CultureInfo.CurrentCulture);
		}
    }
}
