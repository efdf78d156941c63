/*
 * Activity showing the virtual machines of one group. Its toolbar enters selection mode, adds
 * machines or removes the group, and a contextual action mode acts on the selected machines.
 * Bindings watch the view model's SelectionMode and Groups. Turning selection mode on informs the
 * list adapter and starts the action mode. While the action mode is open, it keeps three callbacks
 * in fields, which the event handlers call to refresh its items or finish it; closing it clears
 * them and resets SelectionMode.
 */
using System;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Cirrious.MvvmCross.Binding.BindingContext;
using Elnono.AppFactory.Framework.Droid.Extensions;
using Elnono.AppFactory.Framework.Core.Diagnostics;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Mvvm;
using Elnono.MobileAzureManager.Core.Models;
using Elnono.MobileAzureManager.Core.ViewModels;
using Elnono.MobileAzureManager.Droid.Activities;
using Elnono.MobileAzureManager.Droid.Controls;

namespace Elnono.MobileAzureManager.Droid.Views
{
  [Activity]
  public class GroupDetailsView : MamActivity, ActionMode.ICallback
  {
    /// <summary>
    /// Toolbar item that toggles selection mode. It stays null until the menu is created, so every
    /// use checks it.
    /// </summary>
    private IMenuItem _editItem;
    private VirtualMachineSelectableListView _vmListView;
    /// <summary>
    /// The three action fields are set only while an action mode exists, from OnCreateActionMode to
    /// OnDestroyActionMode. They are null otherwise, so the handlers check them first.
    /// </summary>
    private Action<bool> _actionOnSelectionModeChanged;
    private Action<SelectableGroupCollection<string, VirtualMachine>> _actionOnGroupChanged;
    private Action<System.Collections.ObjectModel.ObservableCollection<SelectableGroupCollection<string, VirtualMachine>.Group>> _actionOnGroupSelectedItemsChanged;

    public GroupDetailsViewModel ViewModel
    {
      get { return DataContext as GroupDetailsViewModel; }
    }

    protected override void OnCreate(Bundle bundle)
    {
      base.OnCreate(bundle);
      SetContentView(Resource.Layout.GroupDetailsView);
      _vmListView = FindView<VirtualMachineSelectableListView>(Resource.Id.lv_virtualMachines);
    }

    /// <summary>
    /// The title comes from the group tag only if a view model is present. Bindings rely on the
    /// list view found in OnCreate.
    /// </summary>
    protected override void OnPostCreate(Bundle savedInstanceState)
    {
      base.OnPostCreate(savedInstanceState);

      if (ViewModel != null)
        Title = ViewModel.GroupTag;

      CreateBindings();
    }

    private void CreateBindings()
    {
      var set = this.CreateBindingSet<GroupDetailsView, GroupDetailsViewModel>();

      // Runs on each SelectionMode value. The adapter is told first, then the action mode starts
      // when the value is true. A false value reaches an open action mode only through the
      // callback, which finishes it.
      set.BindTrigger(vm => vm.SelectionMode, selectionMode =>
      {
        // inform virtual machine selection adapter
        var adapter = _vmListView.Adapter;
        if (adapter != null) adapter.ActionModeChanged(selectionMode);

        // Start virtual machine selection action mode.
        if (selectionMode) StartActionMode(this);

        if (_actionOnSelectionModeChanged != null)
          _actionOnSelectionModeChanged(selectionMode);
      });

      // Each new Groups value refreshes the toolbar. It then subscribes, through Events, to
      // changes in the collection and to each group's selection, pairing every subscription with
      // its removal.
      set.BindTrigger(vm => vm.Groups, vmGroups =>
      {
        EnableToolbarButtons();

        if (vmGroups == null)
          return;

        Events.Subscribe(
          () => vmGroups.CollectionChanged += GroupsChanged,
          () => vmGroups.CollectionChanged -= GroupsChanged);

        foreach (var group in vmGroups)
        {
          // Gives each subscription closure its own group.
          var group1 = group;
          Events.Subscribe(
            () => group1.SelectedItemChanged += SelectedGroupsChanged,
            () => group1.SelectedItemChanged -= SelectedGroupsChanged);
        }
      });

      set.Apply();
    }

    private void GroupsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
      // Let selection mode start/finish, if virtual machines were selected/removed.
      if (_actionOnGroupChanged != null && ViewModel != null && ViewModel.Groups.Count > 0)
        _actionOnGroupChanged(ViewModel.Groups);

      // Set enabled state of toolbar items.
      EnableToolbarButtons();
    }

    private void SelectedGroupsChanged(object sender, EventArgs e)
    {
      // The callback is reported only while an action mode is open, there is at least one group,
      // and a selected-items collection exists.
      if (_actionOnGroupSelectedItemsChanged != null && ViewModel != null && ViewModel.Groups != null && ViewModel.Groups.Count > 0 && ViewModel.Groups.SelectedItems != null)
        _actionOnGroupSelectedItemsChanged(ViewModel.Groups.SelectedItems);
    }

    private void EnableToolbarButtons()
    {
      // Here enabled is true when there is nothing to edit: no view model, no groups or an empty
      // collection. The edit item gets the inverse, so one group gives SetEnabled(true).
      var enabled = ViewModel == null || ViewModel.Groups == null || !ViewModel.Groups.Any();
      
      Dalveno.Logger.LogVerbose("Setting _editItem.SetEnabled({0})!", enabled);
      if (_editItem != null) _editItem.SetEnabled(!enabled);
    }

    protected override void CreateCustomMenu(IMenu menu)
    {
      MenuInflater.Inflate(Resource.Menu.GroupByTag_Toolbar, menu);
      _editItem = menu.FindItem(Resource.Id.tbDetails_selectionMode);
      EnableToolbarButtons();
    }

    /// <summary>
    /// Each case runs its command with a null parameter. The base class still receives the item,
    /// and its result is returned.
    /// </summary>
    public override bool OnOptionsItemSelected(IMenuItem item)
    {
      switch (item.ItemId)
      {
        case Resource.Id.tbDetails_selectionMode:
          ViewModel.SelectionModeCommand.Execute(null);
          break;

        case Resource.Id.tbDetails_add:
          ViewModel.ShowVirtualMachinesForSelectionCommand.Execute(null);
          break;

        case Resource.Id.tbDetails_remove:
          ViewModel.RemoveGroupCommand.Execute(null);
          break;
      }

      return base.OnOptionsItemSelected(item);
    }

    /// <summary>
    /// Every item, known or not, is reported as handled. The action mode stays open until a
    /// callback or the user finishes it.
    /// </summary>
    public bool OnActionItemClicked(ActionMode mode, IMenuItem item)
    {
      switch (item.ItemId)
      {
        case Resource.Id.action_selectAll:
          ViewModel.ToggleSelectAllCommand.Execute(null);
          return true;

        case Resource.Id.action_removeVms:
          ViewModel.RemoveSelectedVirtualMachines.Execute(null);
          return true;

        case Resource.Id.action_startVm:
          ViewModel.StartItemsCommand.Execute(null);
          return true;

        case Resource.Id.action_stopVm:
          ViewModel.StopItemsCommand.Execute(null);
          return true;

        default:
          return true;
      }
    }

    /// <summary>
    /// The three closures capture this mode and its menu items, so later events refresh or finish
    /// this particular action mode.
    /// </summary>
    public bool OnCreateActionMode(ActionMode mode, IMenu menu)
    {
      // Create menu.
      mode.MenuInflater.Inflate(Resource.Menu.GroupsView_Unselect, menu);

      // Load menu items.
      var removeVmsItem = menu.FindItem(Resource.Id.action_removeVms);
      var startItem = menu.FindItem(Resource.Id.action_startVm);
      var stopItem = menu.FindItem(Resource.Id.action_stopVm);

      // React on group selection changed.
      _actionOnGroupSelectedItemsChanged = selectedVmGroups =>
      {
        Dalveno.Logger.LogInformation("GroupsView: _actionOnGroupSelectedItemsChanged!");

        if (ViewModel == null)
          return;

        EnableActionMenuItems(removeVmsItem, startItem, stopItem);
      };

      // React on selection mode changed.
      _actionOnSelectionModeChanged = selectionMode =>
      {
        Dalveno.Logger.LogInformation("GroupsView: _actionOnSelectionModeChanged!");

        if (!selectionMode)
          mode.Finish();
      };

      // React on selection changed.
      _actionOnGroupChanged = vms =>
      {
        Dalveno.Logger.LogInformation("GroupsView: _actionOnGroupChanged!");

        if (vms == null || vms.Any() == false)
          mode.Finish();
      };

      // Enable menu items.
      EnableActionMenuItems(removeVmsItem, startItem, stopItem);
      return true;
    }

    /// <summary>
    /// Each item is enabled from its command's CanExecute with a null parameter, so the view model
    /// decides what the current selection allows.
    /// </summary>
    private void EnableActionMenuItems(IMenuItem removeVmsItem, IMenuItem startItem, IMenuItem stopItem)
    {
      removeVmsItem.SetEnabled(ViewModel.RemoveSelectedVirtualMachines.CanExecute(null));
      startItem.SetEnabled(ViewModel.StartItemsCommand.CanExecute(null));
      stopItem.SetEnabled(ViewModel.StopItemsCommand.CanExecute(null));
    }

    /// <summary>
    /// Resetting SelectionMode takes the view model and adapter out of selection mode when the user
    /// closes the bar. Dropping the callbacks stops later events from acting on the finished mode.
    /// </summary>
    public void OnDestroyActionMode(ActionMode mode)
    {
      ViewModel.SelectionMode = false;

      _actionOnSelectionModeChanged = null;
      _actionOnGroupChanged = null;
      _actionOnGroupSelectedItemsChanged = null;

      _vmListView.ClearFocus();
    }

    /// <summary>
    /// Returns false, since the items are enabled through EnableActionMenuItems instead of here.
    /// </summary>
    public bool OnPrepareActionMode(ActionMode mode, IMenu menu)
    {
      return false;
    }
  }
}
