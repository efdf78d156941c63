/*
 * Android screen that lists subscriptions and switches into a contextual action mode for selecting
 * and removing them. OnCreate finds the list and its adapter. OnPostCreate builds the screen's
 * binding set. CreateCustomMenu adds an edit-item trigger to that same set, so it relies on
 * CreateBindings having run first. A true SelectionMode starts the action mode, whose callbacks
 * build a second binding set that ends the mode when the view model returns to Normal or the list
 * empties. Tearing the mode down resets the view model to Normal and disposes that second set.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using Android.OS;
using Android.Views;
using Cirrious.CrossCore.Core;
using Cirrious.MvvmCross.Binding.Droid.Views;
using Cirrious.MvvmCross.Binding.BindingContext;
using Elnono.MobileAzureManager.Core.Models;
using Elnono.MobileAzureManager.Core.ViewModels;
using Android.Widget;
using Android.App;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Droid.Extensions;
using Elnono.AppFactory.Framework.Mvvm;
using Elnono.MobileAzureManager.Droid.Activities;
using Elnono.MobileAzureManager.Droid.Controls;

namespace Elnono.MobileAzureManager.Droid.Views
{
	[Activity()]
	public class SubscriptionsView : MamActivity, ActionMode.ICallback
	{
		SubscriptionSelectableListView _subscriptionsListView;
		MvxFluentBindingDescriptionSet<SubscriptionsView, SubscriptionsViewModel> _set;
		/// <summary>
		/// Exists only while an action mode is open; it is created in OnCreateActionMode and
		/// disposed and cleared in OnDestroyActionMode.
		/// </summary>
		MvxFluentBindingDescriptionSet<SubscriptionsView, SubscriptionsViewModel> _actionSet;
		SubscriptionMvxAdapter _subscriptionmvxadapter;

		public new SubscriptionsViewModel ViewModel {
			get { return base.ViewModel as SubscriptionsViewModel; }
			set { base.ViewModel = value; }
		}

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			SetContentView (Resource.Layout.SubscriptionsView);

			_subscriptionsListView = FindViewById<SubscriptionSelectableListView> (Resource.Id.subList);
			_subscriptionmvxadapter = _subscriptionsListView.Adapter;
		}

		protected override void OnPostCreate (Bundle savedInstanceState)
		{
			base.OnPostCreate (savedInstanceState);

			Title = GetString (Resource.String.SubscriptionsText);

			CreateBindings ();
		}

		void CreateBindings ()
		{
			_set = this.CreateBindingSet<SubscriptionsView, SubscriptionsViewModel> ();	

			// Only a true value starts the action mode; ending it is left to the action set's
			// CurrentMode and Subscriptions triggers.
			_set.BindTrigger (vm => vm.SelectionMode, (bool mode) => {
				Dalveno.Logger.LogInformation ("BindTrigger StartActionMode!");
				if (mode) {
					StartActionMode (this);
				}
			});

			_set.Apply ();
		}

		protected override void CreateCustomMenu (IMenu menu)
		{
			MenuInflater.Inflate (Resource.Menu.SubscriptionsActivity, menu);

			var editItem = menu.FindItem (Resource.Id.action_edit);

			// Enables the edit item only when at least one subscription exists; the set is applied
			// again so this newly added trigger takes effect.
			_set.BindTrigger (vm => vm.Subscriptions, (SelectableCollection<Subscription> subcriptions) => {
				Dalveno.Logger.LogInformation ("BindTrigger EditMenuItem!");

				var enabled = subcriptions != null && subcriptions.Any ();
				if (editItem != null)
					editItem.SetEnabled (enabled);
			}, true);

			_set.Apply ();
		}

		public override bool OnOptionsItemSelected (IMenuItem item)
		{
			switch (item.ItemId) {
			
			case Resource.Id.action_edit:
				// The edit item toggles between modes: while selecting it returns to Normal,
				// otherwise it enters Selectable.
				ViewModel.SwitchModeCommand.Execute (ViewModel.SelectionMode ? SubscriptionsViewModelMode.Normal : SubscriptionsViewModelMode.Selectable);
				break;
			}

			return base.OnOptionsItemSelected (item);
		}

		#region Implementation of ActionMode.ICallback

		public bool OnActionItemClicked (ActionMode mode, IMenuItem item)
		{
			switch (item.ItemId) {
			case Resource.Id.action_remove:
				ViewModel.RemoveSubscriptionsCommand.Execute (null);
				return true;
			
			case Resource.Id.action_all: 
				ViewModel.ToggleSelectAllCommand.Execute (null);
				return true;
			}

			// Items not matched above are still reported as handled.
			return true;
		}

		public bool OnCreateActionMode (ActionMode mode, IMenu menu)
		{
			mode.MenuInflater.Inflate (Resource.Menu.SubscriptionsActionMenu, menu);
			var removeItem = menu.FindItem (Resource.Id.action_remove);

			// set up bindings
			_actionSet = this.CreateBindingSet<SubscriptionsView, SubscriptionsViewModel> ();

			// The remove item is enabled only while at least one subscription is selected.
			_actionSet.BindTrigger (vm => vm.Subscriptions.SelectedItems, (ObservableCollection<Subscription> subcriptions) => {
				Dalveno.Logger.LogInformation ("BindTrigger RemoveMenuItem!");

				var enabled = subcriptions != null && subcriptions.Any ();
				removeItem.SetEnabled (enabled);
			},  true);

			_actionSet.BindTrigger (vm => vm.CurrentMode, (SubscriptionsViewModelMode selectionMode) => {
				Dalveno.Logger.LogInformation ("BindTrigger SelectionMode!");

				if (selectionMode == SubscriptionsViewModelMode.Normal)
					mode.Finish();

				// Passes the view model's current mode to the adapter on every change, not only
				// when returning to Normal.
				_subscriptionmvxadapter.ActionModeChanged (ViewModel.CurrentMode);
			}, true);


			// An empty or missing list leaves nothing to act on, so the mode is closed.
			_actionSet.BindTrigger (vm => vm.Subscriptions, (SelectableCollection<Subscription> s) => {
				if (s == null || !s.Any ())
					mode.Finish ();
			}, true);

			_actionSet.Apply ();

			return true;
		}

		public void OnDestroyActionMode (ActionMode mode)
		{
			// Whichever way the mode ends, the view model is put back to Normal before the action
			// bindings are disposed and dropped.
			UnselectSubscriptions ();
			_actionSet.DisposeIfDisposable ();
			_actionSet = null;
		}

		public bool OnPrepareActionMode (ActionMode mode, IMenu menu)
		{
			// return false when no change

			return false;
		}

		void UnselectSubscriptions ()
		{
			_subscriptionsListView.ClearFocus ();

			// switch back to normal
			ViewModel.SwitchModeCommand.Execute (SubscriptionsViewModelMode.Normal);
		}

		#endregion
	}
}
