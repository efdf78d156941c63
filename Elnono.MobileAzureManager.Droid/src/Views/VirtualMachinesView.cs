/*
 * Shows virtual machines in a grouped, selectable list bound to VirtualMachinesViewModel, and runs
 * a contextual action mode for acting on several machines at once. Bindings created in
 * OnPostCreate react to the view model's SelectionMode, Groups and GroupedBy.SelectedItem. Turning
 * SelectionMode on starts an action mode with this activity as the callback. OnCreateActionMode
 * installs three delegate fields that route group and selection events to the action menu or
 * finish the mode, and OnDestroyActionMode clears them. The toolbar's edit and grouping items are
 * enabled only while the view model has at least one group.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Core.Services;
using Elnono.AppFactory.Framework.Droid.Extensions;
using Elnono.AppFactory.Framework.Mvvm;
using Elnono.MobileAzureManager.Core.Models;
using Elnono.MobileAzureManager.Core.ViewModels;
using Elnono.MobileAzureManager.Droid.Converters;
using Elnono.MobileAzureManager.Droid.Activities;
using Elnono.MobileAzureManager.Core.Droid.Services;
using Elnono.MobileAzureManager.Core.Services;
using Cirrious.MvvmCross.Binding.BindingContext;
using Elnono.MobileAzureManager.Droid.Controls;
using Android.Content.Res;

namespace Elnono.MobileAzureManager.Droid.Views
{
    /// <summary>
    /// The activity implements ActionMode.ICallback itself, so it passes itself to StartActionMode.
    /// </summary>
    [Activity]
	public class VirtualMachinesView : MamActivity, ActionMode.ICallback
    {
		private VirtualMachineGroupsSelectableListView _virtualMachinesGroupListView;
		private MvxFluentBindingDescriptionSet<VirtualMachinesView, VirtualMachinesViewModel> _set;
		/// <summary>
		/// These three delegates are non-null only between OnCreateActionMode and
		/// OnDestroyActionMode, so the event handlers do nothing for them outside action mode.
		/// </summary>
		private Action<bool> _actionOnSelectionModeChanged;
		private Action<SelectableGroupCollection <string, VirtualMachine>> _actionOnGroupChanged;
		private Action<ObservableCollection<SelectableGroupCollection <string, VirtualMachine>.Group>> _actionOnGroupSelectedItemsChanged;
		/// <summary>
		/// Both items are null until CreateCustomMenu runs, which is why every use is null-checked.
		/// </summary>
		private IMenuItem _editItem;
		private IMenuItem _setGroupingItem;
		private IMessageDialogService _dialogService;


		protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            this.SetContentView(Resource.Layout.virtual_machines);
			// SelectGroupedBy acts only if this resolves to a DroidExtendedMessageDialogService.
			_dialogService = Cirrious.CrossCore.Mvx.Resolve<IMessageDialogService>();

			// The lookup only works after SetContentView; the bindings created later use this
			// field.
			_virtualMachinesGroupListView = this.FindView<VirtualMachineGroupsSelectableListView>(Resource.Id.virtualMachines);
        }

        public VirtualMachinesViewModel ViewModel
        {
            // Null when the DataContext is any other type, which is why the handlers check
            // ViewModel before using it.
            get { return this.DataContext as VirtualMachinesViewModel; }
        }

        protected override void OnPostCreate(Bundle savedInstanceState)
        {
            base.OnPostCreate(savedInstanceState);

            this.Title = Resources.GetString(Resource.String.vms_title);

            CreateBindings();
        }

        private void CreateBindings()
        {
            _set = this.CreateBindingSet<VirtualMachinesView, VirtualMachinesViewModel>();
            // On each change the adapter is told first, true starts the action mode, and an
            // installed action-mode delegate is then notified.
            _set.BindTrigger(vm => vm.SelectionMode, selectionMode => 
				{
					Dalveno.Logger.LogInformation("BindTrigger SelectionMode!");

					var adapter = _virtualMachinesGroupListView.Adapter;
					if (adapter != null)
						adapter.ActionModeChanged(selectionMode);
					
					if (selectionMode)
						this.StartActionMode(this);
					
					if (_actionOnSelectionModeChanged != null)
						_actionOnSelectionModeChanged(selectionMode);
				});
				
            // A new Groups collection refreshes the toolbar, then hooks its CollectionChanged and
            // each group's SelectedItemChanged by passing matching add and remove actions to
            // Events.Subscribe.
            _set.BindTrigger(vm => vm.Groups, vmGroups =>
				{
					EnableToolbarButtons();

					if (vmGroups == null)
						return;

					Events.Subscribe(() => vmGroups.CollectionChanged += GroupsChanged,
						             () => vmGroups.CollectionChanged -= GroupsChanged);

					foreach (var group in vmGroups)
					{
						// The local copy is captured by both lambdas, so the remove action
						// detaches from the same group the add action attached to.
						var g = group;
						Events.Subscribe(() => g.SelectedItemChanged += SelectedGroupsChanged,
							             () => g.SelectedItemChanged -= SelectedGroupsChanged);
					}
				});

            _set.BindTrigger(vm => vm.GroupedBy.SelectedItem, grouping =>
				{
					EnableToolbarButtons();
				});
            
			// None of the triggers above fire until the set is applied.
			_set.Apply();
        }

		private void SelectedGroupsChanged(object sender, EventArgs e)
		{
			// Forwarded only while action mode is active and there are groups with a non-null
			// SelectedItems collection.
			if (_actionOnGroupSelectedItemsChanged != null && ViewModel != null && ViewModel.Groups.Count > 0 &&  ViewModel.Groups.SelectedItems != null)
			{
				_actionOnGroupSelectedItemsChanged(ViewModel.Groups.SelectedItems);
			}
		}

		private void GroupsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// An empty Groups collection is not forwarded here, but the toolbar is still
			// refreshed.
			if (_actionOnGroupChanged != null && ViewModel != null && ViewModel.Groups.Count > 0)
			{
				_actionOnGroupChanged(ViewModel.Groups);
			}

			if (ViewModel != null)
				EnableToolbarButtons();
		}

		private void EnableToolbarButtons()
		{
			// The flag is true when there is nothing to show; for example, zero groups gives true
			// and disables both items, and three groups gives false and enables them.
			var areItemsSelected = ViewModel == null || ViewModel.Groups == null || !ViewModel.Groups.Any();
			Dalveno.Logger.LogVerbose("Setting _editItem.SetEnabled({0})!", areItemsSelected);

			if (_editItem != null)
				_editItem.SetEnabled(!areItemsSelected);

			if (_setGroupingItem != null)
				_setGroupingItem.SetEnabled(!areItemsSelected);
		}


		/// <summary>
		/// The current enabled state is applied as soon as the items are found, because the
		/// bindings may have fired before the menu existed.
		/// </summary>
		protected override void CreateCustomMenu(IMenu menu)
        {
            this.MenuInflater.Inflate(Resource.Menu.virtual_machines_menu, menu);

			_editItem = menu.FindItem(Resource.Id.vms_action_edit);
			_setGroupingItem = menu.FindItem(Resource.Id.vms_action_set_grouping);
			EnableToolbarButtons();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.vms_action_edit:
                    ViewModel.SelectionModeCommand.Execute(null);
                    break;

				case Resource.Id.vms_action_set_grouping:
					SelectGroupedBy();
					break;
            }

            // Handled items still return the base handler's result.
            return base.OnOptionsItemSelected(item);
        }

		/// <summary>
		/// Both toolbar items stay disabled while the dialog is awaited and are re-evaluated after
		/// it closes; any other dialog service type makes this a no-op.
		/// </summary>
		private async void SelectGroupedBy()
		{
			var dialogService = _dialogService as DroidExtendedMessageDialogService;
			if (dialogService != null && ViewModel != null)
			{
				if (_editItem != null)
					_editItem.SetEnabled(false);

				if (_setGroupingItem != null)
					_setGroupingItem.SetEnabled(false);

				var converter = new GroupedByToStringConverter();
				// choices and checkeds are parallel to GroupedBy, and only the current selection
				// is checked, so e.Which indexes straight back into GroupedBy.
				var choices = ViewModel.GroupedBy.Select(converter.Convert).ToArray();
				var checkeds = ViewModel.GroupedBy.Select(g => g == ViewModel.GroupedBy.SelectedItem).ToArray();
				var title = Resources.GetString(Resource.String.vms_groupBy);
				await dialogService.ShowMultipleChoiceDialogAsync(title, 
				                                                  e => {
						var item = ViewModel.GroupedBy[e.Which];
						ViewModel.SetGroupedByCommand.Execute(item);
					}, choices, checkeds);
				EnableToolbarButtons ();
			}
		}

		public bool OnActionItemClicked(ActionMode mode, IMenuItem item)
		{
			switch (item.ItemId)
			{
				case Resource.Id.vms_action_select_all:
					ViewModel.ToggleSelectAllCommand.Execute(null);
					return true;

				case Resource.Id.vms_action_delete:
					// The boolean argument is the only difference between plain delete and
					// delete-with-data.
					ViewModel.DeleteCommand.Execute(false);
					return true;

				case Resource.Id.vms_action_delete_with_data:
					ViewModel.DeleteCommand.Execute(true);
					return true;
				
				case Resource.Id.vms_action_start:
					ViewModel.StartItemsCommand.Execute(null);
					return true;

				case Resource.Id.vms_action_stop:
					ViewModel.StopItemsCommand.Execute(null);
					return true;

				case Resource.Id.vms_action_set_grouping:
					ViewModel.ShowGroupSelectionCommand.Execute(null);
					return true;
			}

			// Every click reports handled, including ids not listed above.
			return true;
		}

		public bool OnCreateActionMode(ActionMode mode, IMenu menu)
		{
			mode.MenuInflater.Inflate(Resource.Menu.virtual_machines_action_menu, menu);

			// These items are captured by the closures below, which lets later selection events
			// update their enabled state.
			var deleteItem = menu.FindItem(Resource.Id.vms_action_delete_menu);
			var startItem = menu.FindItem(Resource.Id.vms_action_start);
			var stopItem = menu.FindItem(Resource.Id.vms_action_stop);
			var selectGroupItem = menu.FindItem(Resource.Id.vms_action_set_grouping);

			_actionOnGroupSelectedItemsChanged = (ObservableCollection<SelectableGroupCollection<string, VirtualMachine>.Group> selectedVmGroups) =>
				{
					Dalveno.Logger.LogInformation("GroupsView: _actionOnGroupSelectedItemsChanged!");

					if (ViewModel == null)
						return;

					EnableActionMenuItems(deleteItem, startItem, stopItem, selectGroupItem);
				};

			_actionOnSelectionModeChanged = selectionMode =>
				{
					Dalveno.Logger.LogInformation("GroupsView: _actionOnSelectionModeChanged!");

					// Passing false finishes the mode, which leads to OnDestroyActionMode.
					if (!selectionMode)
						mode.Finish();

					var adapter = _virtualMachinesGroupListView.Adapter;
					if (adapter != null)
						adapter.ActionModeChanged(selectionMode);

				};

			_actionOnGroupChanged = vms =>
				{
					Dalveno.Logger.LogInformation("GroupsView: _actionOnGroupChanged!");

					// A null or empty group collection ends the action mode.
					if (vms == null || !vms.Any())
					{
						mode.Finish();
						return;
					}
				};

			// Sets the initial enabled state before any selection event arrives.
			EnableActionMenuItems(deleteItem, startItem, stopItem, selectGroupItem);

			return true;
		}

		public void OnDestroyActionMode(ActionMode mode)
		{
			// Keeps the view model in step when the user dismisses the bar, not only when the view
			// model ends selection.
			ViewModel.SelectionMode = false;

			_actionOnSelectionModeChanged = null;
			_actionOnGroupChanged = null;
			_actionOnGroupSelectedItemsChanged = null;

			_virtualMachinesGroupListView.ClearFocus();
		}

		public bool OnPrepareActionMode(ActionMode mode, IMenu menu)
		{
			// False reports the menu as unchanged; enabled states are set directly through the
			// captured items.
			return false;
		}

		private void EnableActionMenuItems(IMenuItem deleteItem, IMenuItem startItem, IMenuItem stopItem, IMenuItem selectGroupItem)
		{
			// Delete is enabled from CanExecute(true), the argument used by delete-with-data.
			deleteItem.SetEnabled(ViewModel.DeleteCommand.CanExecute(true));
			startItem.SetEnabled(ViewModel.StartItemsCommand.CanExecute(null));
			stopItem.SetEnabled(ViewModel.StopItemsCommand.CanExecute(null));
			selectGroupItem.SetEnabled(ViewModel.ShowGroupSelectionCommand.CanExecute(null));
		}
    }
}
