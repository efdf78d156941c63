/*
 * Turns a virtual machine group into a command that passes that group to the start/stop toggle
 * command of the GroupsView on top. Null is returned if the top activity is not a GroupsView or
 * its view model or command is missing.
 */
using System;
using System.Windows.Input;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Droid.Platform;
using Cirrious.CrossCore.Converters;
using Cirrious.MvvmCross.ViewModels;
using Elnono.MobileAzureManager.Core.Models;
using Elnono.MobileAzureManager.Droid.Views;

namespace Elnono.MobileAzureManager.Droid.Converters
{
  public class GroupClickedConverter : MvxValueConverter<MamVirtualMachineGroup, ICommand>
  {
    protected override ICommand Convert(MamVirtualMachineGroup value, Type targetType, object parameter,
      System.Globalization.CultureInfo culture)
    {
      var activity = Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity as GroupsView;
      if (activity == null)
        return null;

      if (activity.ViewModel == null || activity.ViewModel.ToggleStartStopCommand == null)
        return null;

      return new MvxCommand(() => activity.ViewModel.ToggleStartStopCommand.Execute(value));
    }
  }
}
