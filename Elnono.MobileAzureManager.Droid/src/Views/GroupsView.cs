/*
 * Runs an Android screen that lists groups of virtual machines. It also has an inline text box for
 * naming a new group, and a contextual action mode for deleting, starting, stopping or selecting
 * all of the selected groups. OnCreate looks up the views, OnStart hooks the keyboard action, and
 * OnPostCreate builds MvvmCross bindings on the view model's SelectionMode and Groups.
 * OnCreateActionMode fills three delegate fields with closures over the mode and its menu items.
 * The binding triggers and collection-change handlers call those delegates, and
 * OnDestroyActionMode clears them. While a new group is being edited, the back key cancels the
 * edit instead of leaving the screen.
 */
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Views.Animations;
using Android.Views.InputMethods;
using Android.Widget;
using Cirrious.MvvmCross.Binding.BindingContext;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Core.Diagnostics;
using Elnono.AppFactory.Framework.Droid.Extensions;
using Elnono.AppFactory.Framework.Mvvm;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Android.Graphics.Drawables.Shapes;
using Elnono.MobileAzureManager.Core.ViewModels;
using Elnono.MobileAzureManager.Core.Models;
using Elnono.MobileAzureManager.Droid.Activities;
using Elnono.MobileAzureManager.Droid.Controls;
using ActionBar = Android.App.ActionBar;

namespace Elnono.MobileAzureManager.Droid.Views
{
    [Activity]
    public class GroupsView : MamActivity, ActionMode.ICallback
    {
        /// <summary>
        /// The options-menu item that enters selection mode. It stays null until CreateCustomMenu
        /// runs, and EnableEditButton does nothing while it is null.
        /// </summary>
        IMenuItem _editItem;

        GroupSelectableListView _groupsListView;

        public GroupsViewModel ViewModel
        {
            get
            {
                return DataContext as GroupsViewModel;
            }
        }

        MvxFluentBindingDescriptionSet<GroupsView, GroupsViewModel> _set;

        /// <summary>
        /// This and the next two delegates are set only while an action mode exists.
        /// OnCreateActionMode assigns them and OnDestroyActionMode nulls them, so the null checks
        /// at each call site make events outside action mode no-ops.
        /// </summary>
        Action<bool> _actionOnSelectionModeChanged;
        Action<SelectableGroupCollection<string, VirtualMachine>> _actionOnGroupChanged;
        Action<ObservableCollection<SelectableGroupCollection<string, VirtualMachine>.Group>> _actionOnGroupSelectedItemsChanged;
        private EditText _editText;
        private Button _newGroupAcceptButton;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.groupsView);
            _groupsListView = FindViewById<GroupSelectableListView>(Resource.Id.groupsListview);
            _editText = this.FindView<EditText>(Resource.Id.editTextNewGroup);
            // Tints the text box background white with SrcAtop, so the filter recolours only the
            // pixels the background already draws.
            _editText.Background.SetColorFilter(this.Resources.GetColor(Resource.Color.white), PorterDuff.Mode.SrcAtop);
            _newGroupAcceptButton = this.FindView<Button>(Resource.Id.accept_button_newGroup);
           
        }

        protected override void OnStart()
        {
            base.OnStart();
            // The add and remove handlers are registered as a pair through Events, so the same
            // handler is attached and detached symmetrically.
            Events.Subscribe(() =>
            {
                _editText.EditorAction += EditTextOnKeyDown;
            }, () =>
            {
                _editText.EditorAction -= EditTextOnKeyDown;
            });
        }

        private void EditTextOnKeyDown(object sender, TextView.EditorActionEventArgs e)
        {
            // Both the IME Done action and a hardware Enter key save the group. Any other action
            // sets Handled to false so the default editor handling still runs.
            if (e.ActionId == ImeAction.Done ||
                    (e.Event != null && e.Event.KeyCode == Keycode.Enter &&
                    ViewModel != null))
            {
                ViewModel.SaveNewGroupCommand.Execute(null);
            }
            else
            {
                e.Handled = false;
            }
            return;
        }

        protected override void OnPostCreate(Bundle savedInstanceState)
        {
            // Bindings are built here rather than in OnCreate, after the content view and every
            // FindView lookup are done, so the bound button already exists.
            base.OnPostCreate(savedInstanceState);
            Title = GetString(Resource.String.GroupsView_Title);
            CreateBindings();
        }

        private void CreateBindings()
        {
            _set = this.CreateBindingSet<GroupsView, GroupsViewModel>();
           // When the flag turns true, this activity starts the action mode as its own callback.
           // The value is then passed to the selection-mode delegate, which finishes the mode on
           // false and updates the list adapter.
           _set.BindTrigger(vm => vm.SelectionMode, mode =>
                {
                    Dalveno.Logger.LogInformation("BindTrigger SelectionMode!");
                    if (mode)
                    {
                        StartActionMode(this);
                    }
                    if (_actionOnSelectionModeChanged != null)
                    {
                        _actionOnSelectionModeChanged(mode);
                    }
                },false);

            _set.BindTrigger(vm => vm.Groups, groups =>
            {
                // The edit button is refreshed whenever the Groups collection itself is replaced,
                // not only when its contents change.
                EnableEditButton();
                // Any non-null collection, empty or not, gets a CollectionChanged subscription, so
                // groups added to it later reach GroupsChanged.
                if (groups != null)
                {
                            // Subscribe CollectionChanged on groups
                            Events.Subscribe(() => { groups.CollectionChanged += GroupsChanged; },
                        () => { groups.CollectionChanged -= GroupsChanged; });
                    // bind selected items of the selection mode
                    if (groups.SelectedItems != null)
                    {
                                // Subscribe CollectionChanged on SelectedItems
                                Events.Subscribe(() => { groups.SelectedItems.CollectionChanged += SelectedGroupsChanged; },
                            () => { groups.SelectedItems.CollectionChanged -= SelectedGroupsChanged; });
                    }
                }
            },false);

            // The accept button runs the same SaveNewGroupCommand that the keyboard Done or Enter
            // key executes.
            _set.Bind(_newGroupAcceptButton).To(vm => vm.SaveNewGroupCommand);

            _set.Apply();
        }

        void SelectedGroupsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // The selected-items delegate is forwarded only when there is at least one group and
            // SelectedItems exists. Selection changes on an empty list are ignored.
            if (_actionOnGroupSelectedItemsChanged != null && ViewModel != null && ViewModel.Groups.Count > 0 && ViewModel.Groups.SelectedItems != null)
            {
                _actionOnGroupSelectedItemsChanged(ViewModel.Groups.SelectedItems);
            }
        }

        void GroupsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // The edit button is updated first so it reflects the new count. The action-mode
            // delegate then gets a chance to close the mode if the list became empty.
            EnableEditButton();
            if (_actionOnGroupChanged != null && ViewModel != null)
            {
                _actionOnGroupChanged(ViewModel.Groups);
            }
        }

        void EnableEditButton()
        {
            if (_editItem == null)
            {
                return;
            }
            // Editing needs at least one group. A missing view model, a null collection or zero
            // groups all disable the item.
            bool disable = ViewModel == null || ViewModel.Groups == null || !ViewModel.Groups.Any() ;
            _editItem.SetEnabled(disable ? false : true);

        }

        protected override void CreateCustomMenu(IMenu menu)
        {
            this.MenuInflater.Inflate(Resource.Menu.groupsView, menu);
            // The select item is stored, then checked straight away so its first state matches any
            // groups that were loaded before the menu existed.
            _editItem = menu.FindItem(Resource.Id.menu_select);
            EnableEditButton();
        }

        #region menu_Events

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.menu_select:
                    ViewModel.SelectionModeCommand.Execute(null);
                    break;
                case Resource.Id.action_add:
                    ViewModel.CreateNewGroupCommand.Execute(null);
                    break;
            }
            // The base handler still runs after the view-model command, whichever item was chosen.
            return base.OnOptionsItemSelected(item);
        }

        public bool OnCreateActionMode(ActionMode mode, IMenu menu)
        {
            mode.MenuInflater.Inflate(Resource.Menu.actions_groupView, menu);

            // These three items are captured by the closures below, so later selection changes can
            // update the same menu instance.
            IMenuItem deleteItem = menu.FindItem(Resource.Id.menu_action_delete);
            IMenuItem startItem = menu.FindItem(Resource.Id.menu_action_start);
            IMenuItem stopItem = menu.FindItem(Resource.Id.menu_action_stop);

            _actionOnGroupSelectedItemsChanged = selectedVmGroups =>
            {
                Dalveno.Logger.LogInformation("GroupsView: _actionOnGroupSelectedItemsChanged!");
                if (ViewModel == null)
                {
                    return;
                }

                EnableActionMenuItems(deleteItem, startItem, stopItem);
            };
            _actionOnSelectionModeChanged = selectionMode =>
            {
                Dalveno.Logger.LogInformation("GroupsView: _actionOnSelectionModeChanged!");
                if (!selectionMode)
                {
                    // Turning selection mode off from the view model closes the action bar. The
                    // adapter is told about the change either way, so the list can show or hide
                    // its selection state.
                    mode.Finish();
                }

                var adapter = _groupsListView.Adapter as SelectionModeMvxAdapter;
                if (adapter != null)
                {
                    adapter.ActionModeChanged(selectionMode);
                }
            };
            _actionOnGroupChanged = vms =>
            {
                Dalveno.Logger.LogInformation("GroupsView: _actionOnGroupChanged!");
                // A null or empty group list leaves nothing to act on, so the mode is finished.
                if (vms == null || !vms.Any())
                {
                    mode.Finish();
                }
            };
            // Sets the initial enabled state of the items before any selection change arrives.
            EnableActionMenuItems(deleteItem, startItem, stopItem);
            // Returning true lets the action mode be created.
            return true;
        }

        public void OnDestroyActionMode(ActionMode mode)
        {
            // Runs however the mode ends, including the user closing it, so the view model leaves
            // selection mode too. The delegates are then cleared so later events do not touch the
            // finished mode.
            ViewModel.SelectionMode = false;
            _actionOnSelectionModeChanged = null;
            _actionOnGroupChanged = null;
            _actionOnGroupSelectedItemsChanged = null;
            _groupsListView.ClearFocus();
        }

        public bool OnPrepareActionMode(ActionMode mode, IMenu menu)
        {
            // Returning false reports that the menu was not changed during prepare.
            return false;
        }

        public bool OnActionItemClicked(ActionMode mode, IMenuItem item)
        {
            // Each command acts on the view model's current selection. Every path, including
            // unknown item ids, returns true, so the click is always reported as handled.
            switch (item.ItemId)
            {
                case Resource.Id.menu_action_delete:
                    ViewModel.RemoveSelectedGroupsCommand.Execute(null);
                    return true;
                case Resource.Id.menu_action_selectAll:
                    ViewModel.ToggleSelectAllCommand.Execute(null);
                    return true;
                case Resource.Id.menu_action_start:
                    ViewModel.StartItemsCommand.Execute(null);
                    return true;
                case Resource.Id.menu_action_stop:
                    ViewModel.StopItemsCommand.Execute(null);
                    return true;
            }

            return true;
        }
      
        private void EnableActionMenuItems(IMenuItem deleteItem, IMenuItem startItem, IMenuItem stopItem)
        {
            // Each action is enabled exactly when its command's CanExecute(null) returns true, so
            // availability follows the view model's own rules for the current selection.
            bool enable = ViewModel.RemoveSelectedGroupsCommand.CanExecute(null);
            deleteItem.SetEnabled(enable);

            enable = ViewModel.StartItemsCommand.CanExecute(null);
            startItem.SetEnabled(enable);
            enable = ViewModel.StopItemsCommand.CanExecute(null);
            stopItem.SetEnabled(enable);
        }

        #endregion menu_Events


        
        public override void OnBackPressed()
        {
            // While a new group is being edited, back cancels that edit and keeps the activity
            // open. Only in other states does back navigate away.
            if (ViewModel.GroupingStatus == GroupsViewModelStatus.GroupSelectedEditInProgress)
            {
                ViewModel.CancelNewGroupCommand.Execute(null);
            }
            else
            {
                base.OnBackPressed();
            }
        }


        
    }
}
