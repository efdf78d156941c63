/*
 * An Android screen listing web sites, driven by the view model's current mode: default, empty
 * list, sort-key selection or multi-selection. OnCreate sets up the adapter, looks up the list and
 * empty-list containers and builds the sort dialog. OnPostCreate then applies bindings that
 * forward selection, status, group-header visibility and mode changes. Mode changes are dropped
 * until CreateCustomMenu has cached the menu items and set the unlock flag. Each mode other than
 * default first resets to the default layout. It then hides the sort and edit items and either
 * shows the empty-list container, shows the sort dialog, or starts a contextual action mode whose
 * callbacks are implemented here.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Elnono.AppFactory.Framework.Droid.Extensions;
using Elnono.AppFactory.Framework.Mvvm;
using Elnono.MobileAzureManager.Core.Models;
using Elnono.MobileAzureManager.Core.ViewModels;
using Elnono.MobileAzureManager.Droid;
using Elnono.MobileAzureManager.Droid.Common;
using Elnono.MobileAzureManager.Droid.Controls;
using Elnono.MobileAzureManager.Droid.Controls.Adapter;
using Cirrious.MvvmCross.Binding.Droid.Views;
using Cirrious.MvvmCross.Binding.Droid.ViewModel;
using Elnono.MobileAzureManager.Droid.Activities;
using AlertDialog = Android.Support.V7.App.AlertDialog;

namespace Elnono.MobileAzureManager.Droid.Views
{
    [Activity]
    public class WebSitesListView : MultiModeViewActivity, ActionMode.ICallback
    {
        private MvxListView _listView;
        /// <summary>
        /// Set only once the options menu is created; until then mode changes are ignored because
        /// menu items, dialog and containers may not be ready.
        /// </summary>
        private bool _viewModelModeUnlocked;
        private bool _isStatusBindingUnlocked;
        private IMenuItem _menuItemSort;
        private IMenuItem _menuItemEdit;
        private IMenuItem _menuItemStop;
        private IMenuItem _menuItemStart;
        private IMenuItem _menuItemDelete;
        private AlertDialog _sortDialog;
        private WebSitesListAdapter _adapter;
        private FrameLayout _emptyListContainer;
        private BindableSwipeRefreshLayout _listViewContainer;
        /// <summary>
        /// Set when selection mode starts. ActivateDefaultMode clears it after finishing the action
        /// bar.
        /// </summary>
        private ActionMode _actionMode;

        /// <summary>
        /// A typed view model; it is null if the data context is of another type.
        /// </summary>
        public new WebSitesListViewModel ViewModel
        {
            get { return DataContext as WebSitesListViewModel; }
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.WebSitesListActivityView);
            SetTitle(Resource.String.WebSitesList);

            // The adapter is given this activity's binding context and exists before any binding
            // is applied.
            _adapter = new WebSitesListAdapter(this, BindingContext);
            _listView = FindViewById<MvxListView>(Resource.Id.webSiteListView);
            _listView.Adapter = _adapter;
            _emptyListContainer = FindViewById<FrameLayout>(Resource.Id.noItemsContainer);
            _listViewContainer = FindViewById<BindableSwipeRefreshLayout>(Resource.Id.swipeContainer);
            
            // The sort dialog's preselected entry is computed once, here, from the SortedBy value
            // current at creation.
            InitalizeSortDialog();

            // Every mode other than default, not only empty list, starts with the empty-list
            // container shown and the list hidden. Later changes are applied only after the menu
            // unlocks them.
            if (ViewModel.IsInDefaultMode)
            {
                _emptyListContainer.Visibility = ViewStates.Gone;
                _listViewContainer.Visibility = ViewStates.Visible;
            }
            else
            {
                _emptyListContainer.Visibility = ViewStates.Visible;
                _listViewContainer.Visibility = ViewStates.Gone;
            }
        }

        protected override void OnPostCreate(Bundle savedInstanceState)
        {
            // Bindings are built after OnCreate, so the adapter, containers and sort dialog
            // already exist when the triggers first fire.
            base.OnPostCreate(savedInstanceState);

            // Build a bindingContext
            CreateBindings();
        }

        protected override void CreateCustomMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.webSitesListMenu, menu);
            // Only sort and edit are cached here. Stop, start and delete come from the action-mode
            // menu.
            _menuItemSort = menu.FindItem(Resource.Id.miSort);
            _menuItemEdit = menu.FindItem(Resource.Id.miEdit);
            _viewModelModeUnlocked = true;
            // An empty list can be found before the menu exists; its mode could not be shown then (no menu items yet).
            if (ViewModel.IsInEmptyListMode) ActivateEmptyListMode();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    HandleOnGoBack();
                    break;
                case Resource.Id.miSort:
                    ViewModel.SwitchToSelectSortKeyModeCommand.Execute();
                    break;
                case Resource.Id.miEdit:
                    ViewModel.SwitchToSelectionModeCommand.Execute();
                    break;
            }

            // Returns true for every item, handled or not.
            return true;
        }

        public override void OnBackPressed()
        {
            HandleOnGoBack();
        }

        /// <summary>
        /// Clears cached views, the dialog and menu items before the base teardown runs.
        /// </summary>
        protected override void OnDestroy()
        {
            _adapter = null;
            _listView = null;
            _sortDialog = null;
            _menuItemSort = null;
            _menuItemEdit = null;
            _menuItemStop = null;
            _menuItemStart = null;
            _menuItemDelete = null;
            _listViewContainer = null;
            _emptyListContainer = null;
            base.OnDestroy();
        }

        /// <summary>
        /// Clicks on the contextual action bar run the bulk commands, and every item is reported as
        /// handled.
        /// </summary>
        public bool OnActionItemClicked(ActionMode mode, IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.miStop:
                    ViewModel.StopWebSitesCommand.Execute();
                    break;
                case Resource.Id.miStart:
                    ViewModel.StartWebSitesCommand.Execute();
                    break;
                case Resource.Id.miDelete:
                    ViewModel.DeleteWebSitesCommand.Execute();
                    break;
                case Resource.Id.miSelectAll:
                    ViewModel.SelectAllCommand.Execute();
                    break;
            }
            return true;
        }

        public bool OnCreateActionMode(ActionMode mode, IMenu menu)
        {
            // Stop, start and delete are cached so their enabled state can follow the selection.
            // The handler is attached only if a selection collection exists at this moment.
            mode.MenuInflater.Inflate(Resource.Menu.webSitesListWithSelectionMenu, menu);
            _menuItemStop = menu.FindItem(Resource.Id.miStop);
            _menuItemStart = menu.FindItem(Resource.Id.miStart);
            _menuItemDelete = menu.FindItem(Resource.Id.miDelete);
            if (ViewModel.SelectedWebSites != null)
                ViewModel.SelectedWebSites.CollectionChanged += HandleActionMenuItemEnabled;
            return true;
        }

        /// <summary>
        /// Runs when the action bar closes, whether from the user or from Finish in
        /// ActivateDefaultMode. It cancels only if the view model still reports selection mode.
        /// </summary>
        public void OnDestroyActionMode(ActionMode mode)
        {
            if (ViewModel.SelectedWebSites != null)
                ViewModel.SelectedWebSites.CollectionChanged -= HandleActionMenuItemEnabled;
            if (ViewModel.IsInSelectionMode)
            {
                ViewModel.CancelCommand.Execute();
            }
        }

        /// <summary>
        /// Returning false tells Android the menu was not changed during prepare.
        /// </summary>
        public bool OnPrepareActionMode(ActionMode mode, IMenu menu)
        {
            return false;
        }

        /// <summary>
        /// Re-reads CanExecute of the three bulk commands on any selection change, ignoring the
        /// event details. Menu items that are not cached yet are skipped.
        /// </summary>
        private void HandleActionMenuItemEnabled(object sender,
            NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            if (_menuItemStop != null)
                _menuItemStop.SetEnabled(ViewModel.StopWebSitesCommand.CanExecute());

            if (_menuItemStart != null)
                _menuItemStart.SetEnabled(ViewModel.StartWebSitesCommand.CanExecute());

            if (_menuItemDelete != null)
                _menuItemDelete.SetEnabled(ViewModel.DeleteWebSitesCommand.CanExecute());
        }

        MvxFluentBindingDescriptionSet<WebSitesListView, WebSitesListViewModel> _set;

        private void CreateBindings()
        {
            _set = this.CreateBindingSet<WebSitesListView, WebSitesListViewModel>();

            _set.BindTrigger(vm => vm.SelectedWebSites, HandleSelectedWebSites);

            _set.BindTrigger(vm => vm.Status, HandleViewModelStatus);

            _set.BindTrigger(vm => vm.IsGroupHeaderVisible,
                HandleIsGroupHeaderVisible);

            // Only the mode trigger passes singleShot: false; the others keep the helper's
            // default.
            _set.BindTrigger(vm => vm.CurrentMode, HandleViewModelModeChanged, singleShot: false);

            _set.Apply();
        }

        private void HandleOnGoBack()
        {
            // Back in default or empty-list mode closes the screen; in any other mode it runs the
            // cancel command instead.
            if (ViewModel.IsInDefaultMode || ViewModel.IsInEmptyListMode)
            {
                ViewModel.CloseCommand.Execute();
                return; 
            }
            ViewModel.CancelCommand.Execute();
        }

        private void HandleSelectedWebSites(ObservableCollection<AzureWebSite> obj)
        {
            // _adapter is assigned in OnCreate, before bindings are applied in OnPostCreate, so
            // this can dereference it directly.
            _adapter.SelectedWebSites = obj;
        }

        private void HandleViewModelStatus(ViewModelStatus status)
        {
            if (FullScreenLoadingDialog == null)
                return;
            if (status == ViewModelStatus.Busy)
                FullScreenLoadingDialog.Show();
            else
                FullScreenLoadingDialog.Dismiss();
        }

        private void HandleIsGroupHeaderVisible(bool visible)
        {
            if (_adapter != null)
                _adapter.IsGroupHeaderVisible = visible;
        }

        private void HandleViewModelModeChanged(WebSitesListViewModelMode mode)
        {
            // Before CreateCustomMenu runs, the menu items are null and ActivateDefaultMode would
            // dereference them, so changes are dropped. Of the dropped modes, only empty list is
            // replayed in CreateCustomMenu.
            if (!_viewModelModeUnlocked)
                return;

            // Mode values not listed fall through with no change.
            switch (mode)
            {
                case WebSitesListViewModelMode.Default:
                    ActivateDefaultMode();
                    break;
                case WebSitesListViewModelMode.EmptyList:
                    ActivateEmptyListMode();
                    break;
                case WebSitesListViewModelMode.SortSelect:
                    ActivateSelectSortKeyMode();
                    break;
                case WebSitesListViewModelMode.Selection:
                    ActivateSelectionMode();
                    break;
            }
        }

        /// <summary>
        /// The baseline every other mode starts from: it closes the sort dialog, restores the sort
        /// and edit items, ends any action bar and shows the list. Finish leads to
        /// OnDestroyActionMode, which cancels only if the view model still reports selection mode.
        /// </summary>
        private void ActivateDefaultMode()
        {
            if (_sortDialog.IsShowing)
                _sortDialog.Dismiss();
            _menuItemSort.SetVisible(true);
            _menuItemEdit.SetVisible(true);

            if (_actionMode != null)
            {
                _actionMode.Finish();
                _actionMode = null;
            }
            _adapter.IsInSelectionMode = false;

            _emptyListContainer.Visibility = ViewStates.Gone;
            _listViewContainer.Visibility = ViewStates.Visible;
        }

        private void ActivateEmptyListMode()
        {
            // Reusing the default layout closes any open sort dialog or action bar before the
            // empty state is shown.
            ActivateDefaultMode();
            _menuItemSort.SetVisible(false);
            _menuItemEdit.SetVisible(false);
            _emptyListContainer.Visibility = ViewStates.Visible;
            _listViewContainer.Visibility = ViewStates.Gone;
        }

        private void ActivateSelectSortKeyMode()
        {
            // Sort and edit stay hidden while the dialog is open. A later mode change dismisses
            // the dialog through ActivateDefaultMode.
            ActivateDefaultMode();
            _menuItemSort.SetVisible(false);
            _menuItemEdit.SetVisible(false);
            _sortDialog.Show();
        }

        private void ActivateSelectionMode()
        {
            ActivateDefaultMode();
            _menuItemSort.SetVisible(false);
            _menuItemEdit.SetVisible(false);
            _adapter.IsInSelectionMode = true;
            // Passing this activity as the callback makes OnCreateActionMode inflate the selection
            // menu. The adapter is already in selection mode by then.
            _actionMode = StartActionMode(this);
        }

        private void InitalizeSortDialog()
        {
            var builder = new AlertDialog.Builder(this);
            builder.SetTitle(Resource.String.SortBy);
            builder.SetNegativeButton(Resource.String.Cancel, OnSortDialogCancel);

            // Counts entries until one's SortObject equals SortedBy. For example, with three
            // entries where the second matches, the loop breaks at 1. If none matches, the index
            // ends equal to the entry count.
            int selectedIndex = 0;
            foreach (var e in ViewModel.SortSelection)
            {
                if (Equals(e.SortObject, ViewModel.SortedBy))
                    break;
                selectedIndex++;
            }

            // Titles are listed in SortSelection order, so a click's Which indexes back into the
            // same sequence.
            builder.SetSingleChoiceItems(ViewModel.SortSelection.Select(e => e.Title).ToArray(), selectedIndex,
                OnSortDialogClicked);
            _sortDialog = builder.Create();
            // Touches outside the dialog do not dismiss it.
            _sortDialog.SetCanceledOnTouchOutside(false);
        }

        private void OnSortDialogClicked(object s, DialogClickEventArgs e)
        {
            // Clicking a choice only runs the sort command. The dialog is dismissed later, by
            // ActivateDefaultMode on a mode change.
            ViewModel.SortCommand.Execute(ViewModel.SortSelection.ElementAt(e.Which).SortObject);
        }

        private void OnSortDialogCancel(object sender, DialogClickEventArgs e)
        {
            // The cancel button goes through the view model, and any layout change follows from
            // the resulting mode.
            ViewModel.CancelCommand.Execute();
        }
    }
}
