/*
 * Formats a list of virtual machines as "active/total", where active counts machines that are
 * running or starting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Converters;
using Cirrious.CrossCore.Droid.Platform;
using Elnono.MobileAzureManager.Core.Models;
using Elnono.MobileAzureManager.Droid.Activities;
using Elnono.MobileAzureManager.Core.ViewModels;

namespace Elnono.MobileAzureManager.Droid.Converters
{
	public class DeploymentInstancesRunningFromTotalConverter : MvxValueConverter<IList<VirtualMachine>, string>
	{
		protected override string Convert(IList<VirtualMachine> value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{

			// A null or empty list shows "-" rather than "0/0".
			if (value == null || value.Count <= 0)
			{
				return "-";
			}

			// Starting machines count as running; three machines that are Running, Starting and
			// Stopped give "2/3".
			int instancesRunning = value.Count(machine => machine.PowerStatus == PowerStatus.Running || machine.PowerStatus == PowerStatus.Starting);
			return string.Format("{0}/{1}", instancesRunning, value.Count);
		}
	}
}
