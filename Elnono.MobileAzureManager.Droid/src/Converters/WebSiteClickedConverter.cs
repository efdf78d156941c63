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
  /// <summary>
  /// Builds a tap command per web app row: the web apps list's DeleteWebSiteCommand when the parameter is "Delete",
  /// else its StartOrStopWebSiteCommand, run with this row's web app; null off that screen.
  /// </summary>
  public class WebSiteClickedConverter : MvxValueConverter<AzureWebSite, ICommand>
  {
    protected override ICommand Convert(AzureWebSite value, Type targetType, object parameter,
      System.Globalization.CultureInfo culture)
    {
      var view = Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity as WebSitesListView;
      if (view == null || view.ViewModel == null) return null;

      ICommand command = Equals(parameter, "Delete") ? view.ViewModel.DeleteWebSiteCommand : (ICommand)view.ViewModel.StartOrStopWebSiteCommand;
      return new MvxCommand(() => command.Execute(value));
    }
  }
}
