/*
 * Shows a view only once groups have loaded successfully. Every other status maps to Gone, so the
 * view also takes no layout space.
 */
using System;
using Android.Views;
using Cirrious.CrossCore.Converters;
using Elnono.MobileAzureManager.Core.Models;

namespace Elnono.MobileAzureManager.Droid
{
  public class GroupsViewModelStatusToVisibleConverter : MvxValueConverter<GroupsViewModelStatus, ViewStates>
  {
    protected override ViewStates Convert(GroupsViewModelStatus value, Type targetType, object parameter,
      System.Globalization.CultureInfo culture)
    {
      if (value == GroupsViewModelStatus.LoadedDataSuccessfully)
        return ViewStates.Visible;

      return ViewStates.Gone;
    }
  }
}
