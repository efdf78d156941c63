/*
 * Turns a power status into its localized display text from the core string resources. Started,
 * Starting, Stopping and Stopped each map to one string, and Started uses the ready-role text.
 */
using System;
using Elnono.AppFactory.Framework.Core;
using Elnono.MobileAzureManager.Core.Models;
using Elnono.MobileAzureManager.Core.Resources;
using Cirrious.CrossCore.Converters;

namespace Elnono.MobileAzureManager.Droid.Converters
{
  public class InstanceStatusToStringResourceConverter : MvxValueConverter<PowerStatus, string>
  {
    protected override string Convert(PowerStatus value, Type targetType, object parameter,
      System.Globalization.CultureInfo culture)
    {
      switch (value)
      {
        case PowerStatus.Started:
          return CoreStrings.Enum_RoleStatus_ReadyRole;

        case PowerStatus.Starting:
          return CoreStrings.Enum_RoleStatus_StartingVM;

        case PowerStatus.Stopping:
          return CoreStrings.Enum_RoleStatus_StoppingVM;

        case PowerStatus.Stopped:
          return CoreStrings.Enum_RoleStatus_StoppedVM;

        // Any other status is logged with its type and gives null, so the binding receives no
        // text.
        default:
          Dalveno.Logger.LogVerbose(
            "InstanceStatusToStringResourceConverter: Can do nothing with value '{0}' from type of '{1}'.",
            value,
            value.GetType());

          return null;
      }
    }
  }
}
