/*
 * Maps status enums, VM grouping values and booleans to localized display strings for bindings,
 * one way only. Each enum type gets its own switch, in a fixed order. A value that none of the
 * switches handles falls through to a verbose log entry and a null result.
 */
using System;
using System.Linq;
using Cirrious.CrossCore.Converters;
using Elnono.MobileAzureManager.Core.Models;
using Elnono.MobileAzureManager.Core.Resources;
using Elnono.AppFactory.Framework.Core;

namespace Elnono.MobileAzureManager.Droid.Converters
{
	public class EnumToResourceStringConverter : IMvxValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value is SubscriptionStatus)
			{
				var subs = (SubscriptionStatus)value;
				switch (subs)
				{
					case SubscriptionStatus.Active:
						return CoreStrings.Enum_SubscriptionStatus_Active;
					case SubscriptionStatus.Unknown:
						return CoreStrings.Enum_SubscriptionStatus_Unknown;
					default:
						// Any status other than Active or Unknown is shown as inactive.
						return CoreStrings.Enum_SubscriptionStatus_Inactive;
				}
			}

			// Several unrelated states (Terminated, Unresponsive, Updating, Busy, NotReady and
			// others) share the stopped-deallocated text.
			if (value is InstanceStatus)
            {
                var role = (InstanceStatus)value;
                switch (role)
                {
                    case InstanceStatus.Running:
                        return CoreStrings.Enum_RoleStatus_ReadyRole;
                    case InstanceStatus.Starting:
						return CoreStrings.Enum_RoleStatus_StartingVM;
					case InstanceStatus.Stopped:
						return CoreStrings.Enum_RoleStatus_StoppedVM;
					case InstanceStatus.Stopping:
						return CoreStrings.Enum_RoleStatus_StoppingVM;
					case InstanceStatus.StoppedDeallocated:
						return CoreStrings.Enum_RoleStatus_StoppedDeallocated;
					case InstanceStatus.StoppedDeallocating:
						return CoreStrings.Enum_RoleStatus_StoppedDeallocated;
					case InstanceStatus.Terminated:
						return CoreStrings.Enum_RoleStatus_StoppedDeallocated;
					case InstanceStatus.Terminating:
						return CoreStrings.Enum_RoleStatus_DeletingVM;
					case InstanceStatus.Unresponsive:
						return CoreStrings.Enum_RoleStatus_StoppedDeallocated;
					case InstanceStatus.Updating:
						return CoreStrings.Enum_RoleStatus_StoppedDeallocated;
					case InstanceStatus.Busy:
						return CoreStrings.Enum_RoleStatus_StoppedDeallocated;
					case InstanceStatus.NotReady:
						return CoreStrings.Enum_RoleStatus_StoppedDeallocated;
					case InstanceStatus.Preparing2:
						return CoreStrings.Enum_RoleStatus_Preparing;
					// Instance statuses not listed here show the unknown text instead of falling
					// through.
					default:
						return CoreStrings.Enum_RoleStatus_Unknown;
				}
				
            }

			// This switch has no default, so an unlisted power status drops out of it and ends in
			// the log and null at the bottom.
			if (value is PowerStatus)
			{
				var powerStatus = (PowerStatus)value;
				switch (powerStatus)
				{
					case PowerStatus.Running:
						return CoreStrings.Enum_RoleStatus_ReadyRole;
					case PowerStatus.Starting:
						return CoreStrings.Enum_RoleStatus_StartingVM;
					case PowerStatus.Stopped:
						return CoreStrings.Enum_RoleStatus_StoppedVM;
					case PowerStatus.Stopping:
						return CoreStrings.Enum_RoleStatus_StoppingVM;
				}
			}

			// Here too, an unlisted deployment status drops out to the log and a null result;
			// Deploying and Suspending reuse the starting and stopping texts.
			if (value is DeploymentStatus)
			{
				var deploymentStatus = (DeploymentStatus)value;
				switch (deploymentStatus)
				{
					case DeploymentStatus.Running:
						return CoreStrings.Enum_RoleStatus_ReadyRole;
					case DeploymentStatus.Starting:
						return CoreStrings.Enum_RoleStatus_StartingVM;
					case DeploymentStatus.Stopping:
                        return CoreStrings.Enum_RoleStatus_StoppingVM;
					case DeploymentStatus.Stopped:
						return CoreStrings.Enum_RoleStatus_StoppedVM;
					case DeploymentStatus.Deleting:
                        return CoreStrings.Enum_RoleStatus_DeletingVM;
					case DeploymentStatus.Suspended:
						return CoreStrings.Enum_RoleStatus_StoppedDeallocated;
					case DeploymentStatus.Deploying:
                        return CoreStrings.Enum_RoleStatus_StartingVM;
                    case DeploymentStatus.Suspending:
                        return CoreStrings.Enum_RoleStatus_StoppingVM;
				}
			}
            
			if (value is VirtualMachineGrouping)
			{
				var grouping = (VirtualMachineGrouping)value;
			    switch (grouping)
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
					default:
			            // An unlisted grouping value throws instead of returning null.
			            throw new ArgumentOutOfRangeException();
			    }
			}

			// With parameter "Updating", true gives the ready text and false gives starting; any
			// other non-null parameter gives the stopped text; with no parameter, true gives ready
			// and false gives stopped.
			if (value is bool)
			{
				var boolValue = (bool)value;
				if (parameter != null)
				{
					if (parameter.ToString() == "Updating")
					{
						return (boolValue) ? CoreStrings.Enum_RoleStatus_ReadyRole : CoreStrings.Enum_RoleStatus_StartingVM;
					}
				}
				else if (boolValue)
				{
					return CoreStrings.Enum_RoleStatus_ReadyRole;
				}
				return CoreStrings.Enum_RoleStatus_StoppedVM;
			}

			// A null value is logged with a null type and also returns null.
			Dalveno.Logger.LogVerbose("EnumToResourceStringConverter: Can do nothing with value '{0}' from type of '{1}'.", value, value != null ? value.GetType() : null);
			return null;
		}

		/// <summary>
		/// Binding back to the source is not supported and always throws.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
