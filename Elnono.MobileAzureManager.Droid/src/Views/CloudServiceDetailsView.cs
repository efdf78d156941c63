/*
 * Shows one cloud service deployment as two panes, a details pane and a pane of virtual machine
 * instances, switched with two buttons or a horizontal swipe. MvvmCross binding triggers created
 * in OnPostCreate react to the view model's SelectionMode, Groups and Deployment, and each event
 * hookup is registered with Events.Subscribe as an attach/detach pair. When SelectionMode turns
 * true, an ActionMode is started with this activity as its callback. OnCreateActionMode then
 * stores three delegates in fields. The binding triggers and collection events call those
 * delegates until OnDestroyActionMode clears them. _showInstances records which pane is visible
 * and drives the swipe guards and the options menu.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Widget;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Cirrious.CrossCore.Droid.Views;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.Views;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Core.Diagnostics;
using Elnono.AppFactory.Framework.Droid.Extensions;
using Elnono.MobileAzureManager.Core.Models;
using Elnono.MobileAzureManager.Core.Services;
using Elnono.MobileAzureManager.Core.ViewModels;
using Elnono.MobileAzureManager.Droid.Activities;
using Elnono.MobileAzureManager.Droid.Common;
using Elnono.MobileAzureManager.Droid.Controls;
using Refractored.FabAndroid;
using IMenu = Android.Views.IMenu;
using ListView = Android.Widget.ListView;
using ProgressBar = Android.Widget.ProgressBar;
using IListAdapter = Android.Widget.IListAdapter;
using ViewStates = Android.Views.ViewStates;
using FrameLayout = Android.Widget.FrameLayout;
using Android.Views.Animations;
using Elnono.AppFactory.Framework.Mvvm;
using System.Collections.ObjectModel;

namespace Elnono.MobileAzureManager.Droid.Views
{
	[Activity]
	public class CloudServiceDetailsView : MamActivity, ActionMode.ICallback
	{
		private Button _showInstanceButton;
		private Button _showDetailsButton;
		private LinearLayout _detailsLayout;
		private LinearLayout _instanceLayout;
		private IMenuItem _deleteDeploymentItem;
		private IMenuItem _editVmsItem;
		private VirtualMachineGroupsSelectableListView _instanceListView;

		/// <summary>
		/// These three delegates are set only in OnCreateActionMode and cleared in
		/// OnDestroyActionMode, so they are null outside an action mode; every caller checks for
		/// null first.
		/// </summary>
		private Action<bool> _actionOnSelectionModeChanged;
		private Action<SelectableGroupCollection<string, VirtualMachine>> _actionOnGroupChanged;
		private Action<ObservableCollection<SelectableGroupCollection<string, VirtualMachine>.Group>> _actionOnGroupSelectedItemsChanged;

		/// <summary>
		/// True while the instances pane is visible; ShowSubviews is the only method that writes
		/// it.
		/// </summary>
		private bool _showInstances = false;
		private Deployment _deployment;
		private MvxListView _vIpsListView;
		private GestureListener _gestureListener;
		private GestureDetector _gestureDetector;
        private Animation _leftToRightAnimation;
        private Animation _rightToLeftAnimation;

		public new CloudServiceDetailsViewModel ViewModel
		{
			get { return base.ViewModel as CloudServiceDetailsViewModel; }
			set { base.ViewModel = value; }
		}

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			SetContentView(Resource.Layout.disposervice_details);
            // The detector only sees touches because DispatchTouchEvent passes each one to it; the
            // listener raises the swipe events handled below.
            _gestureListener = new GestureListener();
            _gestureDetector = new GestureDetector(this, _gestureListener);

			_instanceListView = FindView<VirtualMachineGroupsSelectableListView>(Resource.Id.lvInstances);
			_vIpsListView = FindView<MvxListView>(Resource.Id.lvVirtualIPs);
			_showDetailsButton = FindView<Button>(Resource.Id.btnShowDetails);
			_showInstanceButton = FindView<Button>(Resource.Id.btnShowInstance);
			_detailsLayout = FindView<LinearLayout>(Resource.Id.detailsLayout);
			_instanceLayout = FindView<LinearLayout>(Resource.Id.instancesLayout);
            _leftToRightAnimation = AnimationUtils.LoadAnimation(this, Resource.Animation.slide_in_from_left);
            _rightToLeftAnimation = AnimationUtils.LoadAnimation(this, Resource.Animation.slide_in_from_right);
		}

		protected override void OnStart()
		{
			base.OnStart();

			Events.Subscribe(
				() => _showDetailsButton.Click += ShowDetailsClicked,
				() => _showDetailsButton.Click -= ShowDetailsClicked );

			Events.Subscribe(
				() => _showInstanceButton.Click += ShowInstanceClicked,
				() => _showInstanceButton.Click -= ShowInstanceClicked );

			Events.Subscribe( () => _gestureListener.SwipeLeftEvent += OnSwipeLeft, () => _gestureListener.SwipeLeftEvent -= OnSwipeLeft );
			Events.Subscribe( () => _gestureListener.SwipeRightEvent += OnSwipeRight, () => _gestureListener.SwipeRightEvent -= OnSwipeRight );
		}

		/// <summary>
		/// A right swipe returns to details only from the instances pane; the guard avoids
		/// replaying the slide animation and rebuilding the menu when details are already shown.
		/// </summary>
		private void OnSwipeRight(MotionEvent first, MotionEvent second)
		{
			if (!_showInstances)
			{
				return;
			}
			ShowSubviews(false);
		}

		private void OnSwipeLeft(MotionEvent first, MotionEvent second)
		{
			if (_showInstances)
			{
				return;
			}
			ShowSubviews(true);
		}

		/// <summary>
		/// Every touch goes to the gesture detector before normal dispatch, and its result is
		/// ignored, so swipes are detected even over child views that consume the touch, and those
		/// children still receive it.
		/// </summary>
		public override bool DispatchTouchEvent(MotionEvent ev)
		{
			_gestureDetector.OnTouchEvent(ev);
			return base.DispatchTouchEvent(ev);
		}

		protected override void OnPostCreate(Bundle savedInstanceState)
		{
			base.OnPostCreate(savedInstanceState);

			// The title stays blank until the Deployment trigger sets it to the deployment name.
			this.Title = String.Empty;
			CreateBindings();
		}

		private void CreateBindings()
		{
			var bindingSet = this.CreateBindingSet<CloudServiceDetailsView, CloudServiceDetailsViewModel>();

			// When SelectionMode turns true this starts the action mode; when it turns false, the
			// delegate installed by OnCreateActionMode finishes the mode.
			bindingSet.BindTrigger(vm => vm.SelectionMode, (selectionMode) =>
				{
					Dalveno.Logger.LogInformation("BindTrigger SelectionMode!");
					VmsSeparatedListAdapter adapter = _instanceListView.Adapter;
					if (adapter != null)
					{
						adapter.ActionModeChanged(selectionMode);
					}

					if (selectionMode)
					{
						StartActionMode(this);
					}

					if (_actionOnSelectionModeChanged != null)
					{
						_actionOnSelectionModeChanged(selectionMode);
					}
				});

			// The edit button state is refreshed even when Groups is null, so an empty or missing
			// list leaves Edit disabled once the menu exists.
			bindingSet.BindTrigger(vm => vm.Groups, (vmGroups) =>
				{
					EnableToolbarButtons();

					if (vmGroups == null)
					{
						return;
					}

					Events.Subscribe(
						() => vmGroups.CollectionChanged += GroupsChanged,
						() => vmGroups.CollectionChanged -= GroupsChanged );

					// The loop variable is copied into group1 so that each subscribe/unsubscribe
					// lambda pair refers to its own group.
					foreach (SelectableGroupCollection<string, VirtualMachine>.Group group in vmGroups)
					{
						SelectableGroupCollection<string, VirtualMachine>.Group group1 = group;
						Events.Subscribe(
							() => group1.SelectedItemChanged += SelectedGroupsChanged,
							() => group1.SelectedItemChanged -= SelectedGroupsChanged );
					}
				});

			// Keeps the deployment in a field so its PropertyChanged subscription can expand the
			// virtual IP list again when VirtualIPs changes.
			bindingSet.BindTrigger(vm => vm.Deployment, (deployment) =>
				{
					_deployment = deployment;
					if (_deployment != null)
					{
						Events.Subscribe(
							() => _deployment.PropertyChanged += VirtualIpsChanged,
							() => _deployment.PropertyChanged -= VirtualIpsChanged );
					}

					if (deployment != null)
					{
						Title = deployment.Name;
						_vIpsListView.Expand();
					}
				});

			bindingSet.Apply();
		}

		private void VirtualIpsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
            if (e.PropertyName == "VirtualIPs")
            {
                _vIpsListView.Expand();
            }
		}

		/// <summary>
		/// Forwards the current selection only while an action mode is active and at least one
		/// group exists, so that the action menu items can be re-enabled to match.
		/// </summary>
		private void SelectedGroupsChanged(object sender, EventArgs e)
		{
			if (_actionOnGroupSelectedItemsChanged != null && ViewModel != null && ViewModel.Groups != null && ViewModel.Groups.Count > 0 && ViewModel.Groups.SelectedItems != null )
			{
				_actionOnGroupSelectedItemsChanged(ViewModel.Groups.SelectedItems);
			}
		}

		/// <summary>
		/// The edit button is refreshed on every collection change, whether or not an action mode
		/// is listening.
		/// </summary>
		private void GroupsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (_actionOnGroupChanged != null && ViewModel != null && ViewModel.Groups.Count > 0)
			{
				_actionOnGroupChanged(ViewModel.Groups);
			}
			EnableToolbarButtons();
		}

		private void EnableToolbarButtons()
		{
			// Enable/diable toolbar buttons
			bool noGroups = ViewModel == null || ViewModel.Groups == null || !ViewModel.Groups.Any();
			Dalveno.Logger.LogVerbose("CloudServiceDetailsView: Setting _editItem.SetEnabled({0})!", noGroups);
			// noGroups is computed before posting; the posted callback only applies it.
			// _editVmsItem is null until CreateCustomMenu has run, hence the check.
			Application.SynchronizationContext.Post((object state) =>
				{
					if (_editVmsItem != null)
					{
						_editVmsItem.SetEnabled(!noGroups);
					}
				}, null);
		}

		/// <summary>
		/// Menu contents depend on the visible pane: with instances shown, Delete deployment is
		/// hidden and Edit is visible; on details it is the reverse. ShowSubviews calls
		/// InvalidateOptionsMenu so this runs again after each switch.
		/// </summary>
		protected override void CreateCustomMenu(IMenu menu)
		{
			MenuInflater.Inflate(Resource.Menu.disservice_main_menu, menu);
			_deleteDeploymentItem = menu.FindItem(Resource.Id.action_delete_deployment);
			_editVmsItem = menu.FindItem(Resource.Id.action_edit_vms);

			if (_deleteDeploymentItem != null)
			{
				_deleteDeploymentItem.SetVisible(!_showInstances);
				_deleteDeploymentItem.SetShowAsAction(ShowAsAction.Always);
			}

			if (_editVmsItem != null)
			{
				_editVmsItem.SetVisible(_showInstances);
			}
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				case Resource.Id.action_delete_deployment:
					ViewModel.DeleteDeploymentCommand.Execute(null);
					break;

				// Edit runs SelectionModeCommand; the action mode itself is started by the
				// SelectionMode binding trigger, not here.
				case Resource.Id.action_edit_vms:
					ViewModel.SelectionModeCommand.Execute(null);
					break;
			}

			return base.OnOptionsItemSelected(item);
		}

		protected override void OnResume()
		{
			base.OnResume();
			// Every resume falls back to the details pane, which also leaves any active selection
			// mode.
			ShowSubviews(false);
		}

		private void ShowInstanceClicked(object sender, EventArgs e)
		{
			ShowSubviews(true);
		}

		private void ShowDetailsClicked(object sender, EventArgs e)
		{
			ShowSubviews(false);
		}

		/// <summary>
		/// Each button is enabled only when its pane is hidden. For example, ShowSubviews(true)
		/// disables Show instances and enables Show details. The incoming pane is the one animated.
		/// </summary>
		private void ShowSubviews(bool showInstances)
		{
			_showInstances = showInstances;

			_detailsLayout.Visibility = showInstances ? ViewStates.Gone : ViewStates.Visible;
			_instanceLayout.Visibility = showInstances ? ViewStates.Visible : ViewStates.Gone;
            if (showInstances)
            {
                _instanceLayout.StartAnimation(_leftToRightAnimation);
            }
            else
            {
                _detailsLayout.StartAnimation(_rightToLeftAnimation);
            }

			_showDetailsButton.Enabled = showInstances;
			_showInstanceButton.Enabled = !showInstances;

			// Leaving the instances pane while SelectionMode is still true runs
			// SelectionModeCommand, so selection does not stay active on the details pane.
			if (ViewModel != null && !showInstances && ViewModel.SelectionMode)
			{
				ViewModel.SelectionModeCommand.Execute(null);
			}

			// Needed to hide/show menu items
			InvalidateOptionsMenu();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			_deployment = null;
			// The gesture objects are created in OnCreate and released here; they are not used
			// after this point.
			_gestureListener.Dispose();
			_gestureDetector.Dispose();
			_gestureListener = null;
			_gestureDetector = null;
		}

		#region ActionMode.ICallback
		/// <summary>
		/// Every branch returns true, unknown items included, so the click is always reported as
		/// handled. DeleteCommand takes true for the force-delete item and false for a plain
		/// delete.
		/// </summary>
		public bool OnActionItemClicked(ActionMode mode, IMenuItem item)
		{
			switch (item.ItemId)
			{
				case Resource.Id.action_select_all_vm:
					ViewModel.ToggleSelectAllCommand.Execute(null);
					return true;

				case Resource.Id.action_delete_vm:
					ViewModel.DeleteCommand.Execute(false);
					return true;

				case Resource.Id.action_force_delete_vm:
					ViewModel.DeleteCommand.Execute(true);
					return true;

				case Resource.Id.action_start_vm:
					ViewModel.StartItemsCommand.Execute(null);
					return true;

				case Resource.Id.action_stop_vm:
					ViewModel.StopItemsCommand.Execute(null);
					return true;
			}
			return true;
		}

		public bool OnCreateActionMode(ActionMode mode, IMenu menu)
		{
			// Inflate a menu resource providing context menu items
			mode.MenuInflater.Inflate(Resource.Menu.edit_vms_menu, menu);

			// The items and mode are captured by the closures below, so later selection or group
			// changes can update this same menu or finish this same mode.
			IMenuItem deleteItem = menu.FindItem(Resource.Id.action_delete_menu);
			IMenuItem startItem = menu.FindItem(Resource.Id.action_start_vm);
			IMenuItem stopItem = menu.FindItem(Resource.Id.action_stop_vm);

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
						mode.Finish();
					}
					VmsSeparatedListAdapter adapter = _instanceListView.Adapter;
					if (adapter != null)
					{
						adapter.ActionModeChanged(selectionMode);
					}
				};

			// If the delegate receives a null or empty group collection, the action mode ends.
			_actionOnGroupChanged = (vms) => 
				{
					Dalveno.Logger.LogInformation("GroupsView: _actionOnGroupChanged!");
					if (vms == null || !vms.Any())
					{
						mode.Finish();
					}
				};

			// Sets the initial enabled state before the menu is shown; afterwards,
			// SelectedGroupsChanged keeps it current.
			EnableActionMenuItems(deleteItem, startItem, stopItem);

			return true;
		}

		/// <summary>
		/// Each item's enabled state mirrors its command's CanExecute. Delete is checked with the
		/// force argument true.
		/// </summary>
		private void EnableActionMenuItems(
			IMenuItem deleteItem,
			IMenuItem startItem,
			IMenuItem stopItem)
		{
			deleteItem.SetEnabled(ViewModel.DeleteCommand.CanExecute(true));
			startItem.SetEnabled(ViewModel.StartItemsCommand.CanExecute(null));
			stopItem.SetEnabled(ViewModel.StopItemsCommand.CanExecute(null));
		}

		/// <summary>
		/// The mode can end without the view model asking for it, for example from the mode's own
		/// close control. Resetting SelectionMode keeps the view model in step, and clearing the
		/// delegates stops later events from reaching a finished mode.
		/// </summary>
		public void OnDestroyActionMode(ActionMode mode)
		{
			ViewModel.SelectionMode = false;
			_actionOnSelectionModeChanged = null;
			_actionOnGroupChanged = null;
			_actionOnGroupSelectedItemsChanged = null;
			_instanceListView.ClearFocus();
		}

		/// <summary>
		/// Returning false tells Android the menu was not changed here; item enabled states are set
		/// directly by EnableActionMenuItems instead.
		/// </summary>
		public bool OnPrepareActionMode(ActionMode mode, IMenu menu)
		{
			return false;
		}
		#endregion
	}
}
