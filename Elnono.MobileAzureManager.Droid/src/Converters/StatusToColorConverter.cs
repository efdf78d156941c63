/*
 * Turns a bound status value into an Android colour resource id for a tile, as an MvvmCross value
 * converter. Convert tests the value's runtime type against each known status enum in turn, then
 * bool, and maps it through a switch. Enum members that are not listed fall back to
 * TileBackground. Null also gives TileBackground, while a value of any other type is logged and
 * gives null. ConvertBack always throws.
 */
using Android.Graphics;
using Elnono.MobileAzureManager.Core.Models;
using Cirrious.CrossCore.Converters;
using System;
using System.Globalization;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Core.Diagnostics;

namespace Elnono.MobileAzureManager.Droid.Converters
{
	/// <summary>
	/// Maps state values of several model types to a tile colour resource id.
	/// </summary>
	public class StatusToColorConverter : IMvxValueConverter
	{
		/// <summary>
		/// Every mapped case returns an int id from Resource.Color boxed as object, not an Android
		/// Color value.
		/// </summary>
		public object Convert (object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Null is checked first, so a missing status shows the neutral background and the
			// GetType call in the log line below is never reached with null.
			if (value == null)
				return Resource.Color.TileBackground;

			// These is tests match only the exact boxed enum type, so a plain int such as 0
			// matches none of them and ends in the null path.
			if (value is InstanceStatus) {
				var status = (InstanceStatus)value;
				switch (status) {
					case InstanceStatus.Running:
						return Resource.Color.TileGreen;
					case InstanceStatus.Stopping:
					// Stopping, Terminated and Deleted share the neutral colour used for unknown
					// states.
					case InstanceStatus.Terminated:
					case InstanceStatus.Deleted:
						return Resource.Color.TileBackground;
					case InstanceStatus.Disabled:
						return Resource.Color.TileOrange;

					default:
						return Resource.Color.TileBackground;
				}
			}

			if (value is PowerStatus) {
				var status = (PowerStatus)value;
				switch (status) {
					case PowerStatus.Stopped:
						return Resource.Color.TileRed;
					case PowerStatus.Running:
						return Resource.Color.TileGreen;
					default:
						return Resource.Color.TileBackground;
				}
			}

			if (value is DeploymentStatus) {
				var status = (DeploymentStatus)value;
				switch (status) {
					// For a deployment, only Starting (green) and Stopping (red) are coloured.
					case DeploymentStatus.Starting:
						return Resource.Color.TileGreen;
					case DeploymentStatus.Stopping:
						return Resource.Color.TileRed;
					default:
						return Resource.Color.TileBackground;
				}
			}

			if (value is VirtualMachineStatus) {
				var status = (VirtualMachineStatus)value;
				switch (status) {
					case VirtualMachineStatus.Running:
						return Resource.Color.TileGreen;
					// For a virtual machine, Deallocated is red while Terminated is orange, and
					// the Stopping and Starting states stay neutral.
					case VirtualMachineStatus.Deallocated:
						return Resource.Color.TileRed;
					case VirtualMachineStatus.Terminated:
						return Resource.Color.TileOrange;
					case VirtualMachineStatus.Stopping:
						return Resource.Color.TileBackground;
					case VirtualMachineStatus.Starting:						
						return Resource.Color.TileBackground;
					default:
						// Like the other branches, this returns a resource id.
						return Resource.Color.TileBackground;
				}
			}

			if (value is SubscriptionStatus) {
				var status = (SubscriptionStatus)value;
				switch (status)
				{
					case SubscriptionStatus.Disabled:
						return Resource.Color.TileOrange;
					case SubscriptionStatus.Enabled:
						return Resource.Color.TileGreen;
					default:
						return Resource.Color.TileBackground;
				}
			}

			if (value is AzureWebSiteStatus) {
				var status = (AzureWebSiteStatus)value;
				if (status == AzureWebSiteStatus.Running)
					return Resource.Color.TileGreen;
				// Any state other than Running is shown in red.
				return Resource.Color.TileRed;
			}

			if (value is bool) {
				var status = (bool)value;
				// true is green and false is red.
				return status ? Resource.Color.TileGreen : Resource.Color.TileRed;
			}

			Dalveno.Logger.LogVerbose ("PowerStatusToColorConverter: Can do nothing with value '{0}' from type of '{1}'.", value, value.GetType ());
			// Types with no mapping return null, so the binding receives no colour.
			return null;
		}



		/// <summary>
		/// One-way only: a colour cannot be mapped back to a status.
		/// </summary>
		public object ConvertBack (object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Bindings that use this converter must be one-way, because any call back raises
			// NotSupportedException.
			throw new NotSupportedException ();
		}
	}
}
