/*
 * Lets the user pick virtual machines from a list placed in selection mode. A menu offers confirm,
 * select-all, show or hide grouped machines, and a choice of grouping. The show and hide items
 * follow the view model's IgnoreGrouped flag in two places: when the menu is created, and through
 * a binding trigger that invalidates the menu after changing them. The group-by dialog is built
 * from the view model's GroupedBy list with the current selection checked, and the tapped index is
 * mapped back to a grouping for SetGroupedByCommand.
 */
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Elnono.AppFactory.Framework.Core.Services;
using Elnono.AppFactory.Framework.Droid.Extensions;
using Cirrious.MvvmCross.Binding.BindingContext;
using Elnono.MobileAzureManager.Core.Analytics;
using Elnono.MobileAzureManager.Core.Droid.Services;
using Elnono.MobileAzureManager.Core.Models;
using Elnono.MobileAzureManager.Core.ViewModels;
using Elnono.MobileAzureManager.Droid.Activities;
using Elnono.MobileAzureManager.Droid.Converters;

namespace Elnono.MobileAzureManager.Droid.Views
{
    [Activity]
    public class SelectVirtualMachinesView : MamActivity
    {
        /// <summary>
        /// Yields null when the base view model is of another type.
        /// </summary>
        public new SelectVirtualMachinesViewModel ViewModel
        {
            get { return base.ViewModel as SelectVirtualMachinesViewModel; }
        }

        private IMessageDialogService _dialogService;

        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.SelectVirtualMachinesView);

            var selectVirtualMachinesListView = FindViewById<Controls.SelectVirtualMachinesSelectableListView>(Resource.Id.selectVirtualMachinesList);
            // Turns on selection mode so the list items can be picked.
            selectVirtualMachinesListView.InSelectionMode = true;

            Title = GetString(Resource.String.Select_VMs);

            _dialogService = Cirrious.CrossCore.Mvx.Resolve<IMessageDialogService>();
        }

        protected override void OnPostCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnPostCreate(savedInstanceState);

            CreateBindings();
        }

        private void CreateBindings()
        {
            var set = this.CreateBindingSet<SelectVirtualMachinesView, SelectVirtualMachinesViewModel>();

            set.BindTrigger<SelectVirtualMachinesView, SelectVirtualMachinesViewModel, bool>(vm => vm.IgnoreGrouped, SetVisibilityOfMenuItems, false);

            set.Apply();
        }

        private void SetVisibilityOfMenuItems(bool ignoreGrouped)
        {
            // Before the menu exists both items are null, so nothing changes and the menu is not
            // invalidated; CreateCustomMenu applies the same rule later. For example,
            // IgnoreGrouped true shows the show-grouped item and hides the hide-grouped one.
            var optionsMenuChanged = false;

            if (_showGroupedItem != null)
            {
                _showGroupedItem.SetVisible(ignoreGrouped);
                optionsMenuChanged = true;
            }

            if (_hideGroupedItem != null)
            {
                _hideGroupedItem.SetVisible(!ignoreGrouped);
                optionsMenuChanged = true;
            }

            // Invalidating asks Android to redraw the options menu with the new visibility.
            if (optionsMenuChanged)
                InvalidateOptionsMenu();
        }

        #region Custom Menu

        private IMenuItem _showGroupedItem;
        private IMenuItem _hideGroupedItem;

        protected override void CreateCustomMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.SelectVMsMenu, menu);
            _showGroupedItem = menu.FindItem(Resource.Id.menu_showGroupedVMs);
            _hideGroupedItem = menu.FindItem(Resource.Id.menu_hideGroupedVMs);

            // Mirrors SetVisibilityOfMenuItems so the first menu matches the flag before any
            // change arrives.
            if (ViewModel != null)
            {
                if (_showGroupedItem != null)
                    _showGroupedItem.SetVisible(ViewModel.IgnoreGrouped);
                if (_hideGroupedItem != null)
                    _hideGroupedItem.SetVisible(!ViewModel.IgnoreGrouped);
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.menu_accept:
                    ViewModel.ConfirmSelectionCommand.Execute(null);
                    break;

                case Resource.Id.menu_selectAll:
                    ViewModel.ToggleSelectAllCommand.Execute(null);
                    break;

                case Resource.Id.menu_showGroupedVMs:
                // Both items run the same toggle, and the binding trigger then swaps which one is
                // visible.
                case Resource.Id.menu_hideGroupedVMs:
                    ViewModel.ToggleIgnoreGroupedCommand.Execute(null);
                    break;

                case Resource.Id.menu_selectGroupedBy:
                    SelectGroupedBy();
                    break;
            }
            return base.OnOptionsItemSelected(item);
        }

        private async void SelectGroupedBy()
        {
            var messageDialogService = _dialogService as DroidExtendedMessageDialogService;
            // Only the Droid extended service offers the multiple-choice dialog; otherwise the
            // method returns without showing anything.
            if (messageDialogService == null || ViewModel == null)
                return;
            var converter = new GroupedByToStringConverter();
            // Labels and checked flags come from the same GroupedBy sequence, so index i lines up
            // in both and with the index GroupByMenuAction reads. With three groupings where the
            // second is selected, eval is [false, true, false].
            var items = ViewModel.GroupedBy.Select(converter.Convert).ToArray();
            var eval = ViewModel.GroupedBy.Select(IsCurrentGroupedBy).ToArray();

            await messageDialogService.ShowMultipleChoiceDialogAsync(Resources.GetString(Resource.String.GroupBy), GroupByMenuAction, items, eval);
        }

        private bool IsCurrentGroupedBy(VirtualMachineGrouping g)
        {
            return g == ViewModel.GroupedBy.SelectedItem;
        }

        private void GroupByMenuAction(DialogMultiChoiceClickEventArgs e)
        {
            // Which is the tapped row's index in GroupedBy. The checked state in the event is not
            // read, so every tap sets that grouping.
            var grouping = ViewModel.GroupedBy[e.Which];
            ViewModel.SetGroupedByCommand.Execute(grouping);
        }

        #endregion
    }
}
