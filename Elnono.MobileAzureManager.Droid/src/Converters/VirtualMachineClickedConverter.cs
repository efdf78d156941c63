/*
 * Turns a virtual machine into a command that passes it to the start/stop toggle command of the
 * VirtualMachinesViewModel behind the current top activity.
 */
using System;
using System.Windows.Input;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Droid.Platform;
using Cirrious.CrossCore.Converters;
using Cirrious.MvvmCross.ViewModels;
using Elnono.AppFactory.Framework.Mvvm;
using Elnono.MobileAzureManager.Core.Models;
using Elnono.MobileAzureManager.Core.ViewModels;
using Elnono.MobileAzureManager.Droid.Activities;

namespace Elnono.MobileAzureManager.Droid.Converters
{
  public class VirtualMachineClickedConverter : MvxValueConverter<VirtualMachine, ICommand>
  {
    protected override ICommand Convert(VirtualMachine value, Type targetType, object parameter,
      System.Globalization.CultureInfo culture)
    {
      var activity = Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity as MamActivity;
      if (activity == null) return null;

      var viewModel = activity.ViewModel as VirtualMachinesViewModel;
      if (viewModel == null) return null;

      // Only an InvokerCommandAsync of VirtualMachine is accepted. Any other command type makes
      // the converter return null, just like a missing activity or view model.
      var originalCommand = viewModel.ToggleStartStopCommand as InvokerCommandAsync<VirtualMachine>;
      if (originalCommand == null) return null;

      // The wrapper runs the command captured here and does not look it up again, so it keeps
      // targeting the view model found at conversion time.
      return new MvxCommand(() => originalCommand.Execute(value));
    }
  }
}
