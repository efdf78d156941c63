/*
 * Shows the user's cloud service deployments in a list and lets them pick several at a time in an
 * Android action mode, where they can delete, start or stop them or toggle select-all. OnCreate
 * inflates the layout, and OnPostCreate sets the title and binds to the view model. A binding on
 * SelectionMode opens the action mode, and a binding on Groups hooks the first group's collection
 * events. Those events reach the action mode through three callback fields, which exist only from
 * OnCreateActionMode until OnDestroyActionMode. The toolbar edit item turns selection mode on
 * through the view model.
 */
namespace Elnono.MobileAzureManager.Droid.Views
{
    using System;
    using System.Linq;
    using System.Collections.Specialized;
    using System.Collections.ObjectModel;
    using Android.App;
    using Android.OS;
    using Android.Views;
    using Android.Widget;
    using Cirrious.CrossCore;
    using Cirrious.CrossCore.Plugins;
    using Cirrious.MvvmCross.Binding.BindingContext;
    using Cirrious.MvvmCross.ViewModels;
    using Cirrious.MvvmCross.Binding.Droid.BindingContext;
    using Cirrious.CrossCore.Core;
    using Cirrious.MvvmCross.IoC;
    using Refractored.FloatingActionButton;
    using FloatingActionButton = Refractored.FloatingActionButton.FloatingActionButton;
    using Elnono.AppFactory.Framework.Core;
    using Elnono.AppFactory.Framework.Droid.Extensions;
    using Elnono.AppFactory.Framework.Mvvm;
    using Elnono.MobileAzureManager.Core.ViewModels;
    using Elnono.MobileAzureManager.Core.Models;
    using Elnono.MobileAzureManager.Droid.Activities;
    using Elnono.MobileAzureManager.Droid.Controls;

    // style label is app theme name, need this label to work in navigation drawer
    [Activity(Label = "@style/Theme.AppCompat.NoActionBar")]
    public class CloudServicesView : MamActivity, ActionMode.ICallback
    {
        /// <summary>
        /// List control found in OnCreate; its adapter is told when selection mode is entered or
        /// left.
        /// </summary>
        private CloudServiceSelectableListView _cloudServiceListView;
        /// <summary>
        /// Set in OnCreateActionMode and cleared in OnDestroyActionMode, so a null value means no
        /// action mode is open; the same holds for the next two fields.
        /// </summary>
        private Action<ObservableCollection<Deployment>> _actionOnGroup0SelectedItemsChanged;
        private Action<bool> _actionOnSelectionModeChanged;
        private Action<SelectableCollection<Deployment>> _actionOnGroup0Changed;
        /// <summary>
        /// Toolbar edit item, null until CreateCustomMenu runs; it is enabled only while the first
        /// group has deployments.
        /// </summary>
        private IMenuItem _editItem;
        /// <summary>
        /// Binding set built in CreateBindings; keeping it in a field keeps the triggers it creates
        /// reachable.
        /// </summary>
        MvxFluentBindingDescriptionSet<CloudServicesView, CloudServicesViewModel> _set;

        /// <summary>
        /// The cast yields null when the base view model is not a CloudServicesViewModel, which is
        /// why most methods below check for null first.
        /// </summary>
        public new CloudServicesViewModel ViewModel
        {
            get { return base.ViewModel as CloudServicesViewModel; }
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // inflate view
            SetContentView(Droid.Resource.Layout.CloudServicesView);

            // find controls
            _cloudServiceListView = FindView<CloudServiceSelectableListView>(Resource.Id.cloud_services_listview);
        }

        /// <summary>
        /// Bindings are created here rather than in OnCreate, so the list view found in OnCreate
        /// already exists when the triggers first fire.
        /// </summary>
        protected override void OnPostCreate(Bundle savedInstanceState)
        {
            base.OnPostCreate(savedInstanceState);

            Title = GetString(Resource.String.cloud_services_header);

            // create bindings for this view
            CreateBindings();
        }

        private void CreateBindings()
        {
            _set = this.CreateBindingSet<CloudServicesView, CloudServicesViewModel>();

            // When SelectionMode becomes true, this activity is passed as the ActionMode callback,
            // which makes Android call OnCreateActionMode and so sets up the callback fields. When
            // it becomes false while no action mode exists, the callback is null and nothing else
            // happens.
            _set.BindTrigger(vm => vm.SelectionMode, mode =>
                {
                    Dalveno.Logger.LogInformation("BindTrigger StartActionMode!");

                    if (mode)
                    {
                        StartActionMode(this);
                    }

                    if (_actionOnSelectionModeChanged != null)
                    {
                        _actionOnSelectionModeChanged(mode);
                    }
                }
            );

            // With recreateWhenModelChanges false, events are hooked on the groups the trigger
            // delivers and are not rebuilt for a different view model.
            _set.BindTrigger(vm => vm.Groups,
                delegate (SelectableGroupCollection<string, Deployment> deploymentGroups)
                {
                    // enable the edit button depending on the has-any-value state
                    EnableEditButton();

                    if (deploymentGroups == null)
                    {
                        return;
                    }

                    // in CloudServicesViewModel only one group is created
                    var firstGroup = deploymentGroups[0];

                    // Takes a pair of lambdas, one that attaches DeploymentsChanged and one that
                    // detaches it, so the handler can be unhooked later instead of being left on
                    // the group.
                    Events.Subscribe(
                       () =>
                           firstGroup.CollectionChanged += DeploymentsChanged,
                       () =>
                           firstGroup.CollectionChanged -= DeploymentsChanged
                    );

                    // Without a selection collection there is nothing to watch, so only the
                    // group's own changes are hooked.
                    if (firstGroup.SelectedItems == null)
                    {
                        return;
                    }

                    Events.Subscribe(
                       () =>
                           firstGroup.SelectedItems.CollectionChanged += SelectedDeploymentsChanged,
                       () =>
                           firstGroup.SelectedItems.CollectionChanged -= SelectedDeploymentsChanged
                    );
                },
                recreateWhenModelChanges: false
            );

            _set.Apply();
        }

        /// <summary>
        /// Called both from the Groups trigger and from CreateCustomMenu because either may run
        /// first; whichever runs first with a null _editItem just returns.
        /// </summary>
        private void EnableEditButton()
        {
            if (_editItem == null)
            {
                return;
            }

            // Example: a first group with zero deployments gives false and greys out the edit
            // item; one deployment gives true.
            bool hasAnyValue =
                ViewModel != null
                    && ViewModel.Groups != null
                        && ViewModel.Groups[0] != null
                            && ViewModel.Groups[0].Any();

            _editItem.SetEnabled(hasAnyValue);
        }

        /// <summary>
        /// Forwards changes in the first group's deployments, but only while an action mode is open
        /// and has set _actionOnGroup0Changed.
        /// </summary>
        private void DeploymentsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_actionOnGroup0Changed != null
                && ViewModel != null
                && ViewModel.Groups != null
                && ViewModel.Groups.Count > 0)
            {
                _actionOnGroup0Changed(ViewModel.Groups[0]);
            }
        }

        /// <summary>
        /// Forwards changes in the selection so the action mode can refresh which of its items are
        /// enabled.
        /// </summary>
        private void SelectedDeploymentsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_actionOnGroup0SelectedItemsChanged != null
                && ViewModel != null
                && ViewModel.Groups.Count > 0
                && ViewModel.Groups[0].SelectedItems != null)
            {
                _actionOnGroup0SelectedItemsChanged(ViewModel.Groups[0].SelectedItems);
            }
        }

        /// <summary>
        /// Stores the inflated edit item so that later group changes can enable or disable it.
        /// </summary>
        protected override void CreateCustomMenu(IMenu menu)
        {
            MenuInflater.Inflate(Droid.Resource.Menu.actionbar_cloudservices, menu);

            _editItem = menu.FindItem(Resource.Id.action_cloudservices_edit);
            EnableEditButton();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.action_cloudservices_edit:

                    // Runs the view model command; the resulting SelectionMode change is caught by
                    // the binding in CreateBindings, which starts the action mode.
                    if (ViewModel != null)
                    {
                        // Note: ViewModel.SelectionMode (two way binding) should trigger the ActionMode
                        ViewModel.SelectionModeCommand.Execute();
                    }
                    break;
            }

            // The base handler still runs and supplies the return value, including for the edit
            // item.
            return base.OnOptionsItemSelected(item);
        }

        #region ActionMode.ICallback (ctx menu)

        // called to report a user action in context
        public bool OnActionItemClicked(ActionMode mode, IMenuItem item)
        {
            // Each action only runs a view model command; closing the mode or refreshing items
            // happens later through the collection and selection callbacks.
            switch (item.ItemId)
            {
                case Resource.Id.action_cloudservices_delete:
                    ViewModel.DeleteCommand.Execute();
                    break;
                case Resource.Id.action_cloudservices_selectall:
                    ViewModel.ToggleSelectAllCommand.Execute();
                    break;
                case Resource.Id.action_cloudservices_start:
                    ViewModel.StartItemsCommand.Execute();
                    break;
                case Resource.Id.action_cloudservices_stop:
                    ViewModel.StopItemsCommand.Execute();
                    break;
            }
            // Returns true for every item, including ids not listed above.
            return true;
        }

        // called when action mode is first created (so menus etc can be added)
        public bool OnCreateActionMode(ActionMode mode, IMenu menu)
        {
            // The three items found here are captured by the lambdas below, so later
            // enable/disable calls reach this action mode's menu.
            mode.MenuInflater.Inflate(Droid.Resource.Menu.actionbar_cloudservices_selection, menu);
            var deleteItem = menu.FindItem(Resource.Id.action_cloudservices_delete);
            var startItem = menu.FindItem(Resource.Id.action_cloudservices_start);
            var stopItem = menu.FindItem(Resource.Id.action_cloudservices_stop);

            _actionOnGroup0SelectedItemsChanged = (selectedDeployments) =>
                {
                    Dalveno.Logger.LogInformation("CloudServicesView: _actionOnGroup0SelectedItemsChanged!");
                    if (ViewModel == null)
                    {
                        return;
                    }

                    EnableActionMenuItems(deleteItem, startItem, stopItem);
                };

            // Finishes the action mode when selection mode turns off, then tells a
            // SelectionModeMvxAdapter, if that is the adapter, which mode the list is in.
            _actionOnSelectionModeChanged = (selectionMode) =>
                {
                    Dalveno.Logger.LogInformation("CloudServicesView: _actionOnSelectionModeChanged!");

                    if (!selectionMode)
                    {
                        // close the action mode
                        mode.Finish();
                    }

                    var adapter = _cloudServiceListView.Adapter as SelectionModeMvxAdapter;
                    if (adapter != null)
                    {
                        adapter.ActionModeChanged(selectionMode);
                    }
                };

            // Closes the action mode when the first group is emptied, for example after deleting
            // its last deployment.
            _actionOnGroup0Changed = (deployments) =>
                {
                    Dalveno.Logger.LogInformation("CloudServicesView: _actionOnGroup0Changed!");

                    if (deployments == null || !deployments.Any())
                    {
                        mode.Finish();
                    }
                };

            // Sets the items' initial state before the mode appears, since no selection change has
            // been reported yet.
            EnableActionMenuItems(deleteItem, startItem, stopItem);

            // Returning true lets Android create the action mode; false would cancel it.
            return true;
        }

        /// <summary>
        /// Enables each item from its command's CanExecute, so the menu follows the view model's
        /// rules.
        /// </summary>
        private void EnableActionMenuItems(IMenuItem deleteItem, IMenuItem startItem, IMenuItem stopItem)
        {
            if (ViewModel == null)
            {
                return;
            }

            deleteItem.SetEnabled(ViewModel.DeleteCommand.CanExecute());
            startItem.SetEnabled(ViewModel.StartItemsCommand.CanExecute());
            stopItem.SetEnabled(ViewModel.StopItemsCommand.CanExecute());
        }

        // called when action mode is destroyed
        public void OnDestroyActionMode(ActionMode mode)
        {
            // SelectionMode is reset before the callbacks are cleared, so if the trigger runs
            // right away, _actionOnSelectionModeChanged can still tell the adapter to leave
            // selection mode.
            ViewModel.SelectionMode = false;

            // Clearing these callbacks stops group and selection events from touching a finished
            // mode's menu items.
            _actionOnGroup0SelectedItemsChanged = null;
            _actionOnSelectionModeChanged = null;
            _actionOnGroup0Changed = null;

            _cloudServiceListView.ClearFocus();
        }

        // called to refresh an action mode's action menu whenever it is invalidated
        public bool OnPrepareActionMode(ActionMode mode, IMenu menu)
        {
            // Returning false tells Android that the action menu was not changed here.
            return false;
        }

        #endregion ActionMode.ICallback (ctx menu)

    }
}
