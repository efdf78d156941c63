using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Core.Diagnostics;
using Elnono.AppFactory.Framework.Mvvm;
using Elnono.MobileAzureManager.Core.Messages;
using Elnono.MobileAzureManager.Core.Models;
using Elnono.MobileAzureManager.Core.Resources;
using Elnono.MobileAzureManager.Core.Services;
using System.Threading.Tasks;
using System.Threading;

namespace Elnono.MobileAzureManager.Core.ViewModels
{
	/// <summary>
	/// Defines the <see cref="BaseItemListViewModel{TItem}" />
	/// </summary>
	/// <typeparam name="TItem"></typeparam>
	public abstract class BaseItemListViewModel<TItem> : MamViewModel where TItem : class
	{
		/// <summary>
		/// Defines the _selectionMode
		/// </summary>
		private bool _selectionMode;

		/// <summary>
		/// Defines the _updateTaskCounter
		/// </summary>
		private int _updateTaskCounter;

		/// <summary>
		/// Defines the _periodicUpdateTask
		/// </summary>
		private Task _periodicUpdateTask;

		/// <summary>
		/// Defines the _allItemsSelected
		/// </summary>
		private bool _allItemsSelected;

		/// <summary>
		/// Defines the _toggleSelectAllRunning
		/// </summary>
		private bool _toggleSelectAllRunning;

		/// <summary>
		/// Defines the _cancellationTokenSource
		/// </summary>
		private CancellationTokenSource _cancellationTokenSource;

		/// <summary>
		/// Defines the _groups
		/// </summary>
		private SelectableGroupCollection<string, TItem> _groups;

		/// <summary>
		/// Defines the PriceService
		/// </summary>
		protected readonly IAzurePriceService PriceService;

		/// <summary>
		/// Defines the Subscriptions
		/// </summary>
		protected IList<Subscription> Subscriptions;

		/// <summary>
		/// Defines the EnforceSelectionMode
		/// </summary>
		protected bool EnforceSelectionMode;

		/// <summary>
		/// Initializes a new instance of the <see cref="BaseItemListViewModel{TItem}"/> class.
		/// </summary>
		/// <param name="dataService">The <see cref="IDataService"/></param>
		/// <param name="purchaseService">The <see cref="IExtendedPurchaseService"/></param>
		/// <param name="messenger">The <see cref="IMvxMessenger"/></param>
		/// <param name="priceService">The <see cref="IAzurePriceService"/></param>
		protected BaseItemListViewModel(IDataService dataService, IExtendedPurchaseService purchaseService, IMvxMessenger messenger, IAzurePriceService priceService)
				: base(dataService, purchaseService, messenger)
		{
			PriceService = priceService;
			// int.MaxValue is passed through as the third argument of InvokerCommandAsync for the
			// start and stop commands.
			StartItemsCommand = new InvokerCommandAsync(StartItemsAsync, CanStartItemsCommandExecute, int.MaxValue);
			StopItemsCommand = new InvokerCommandAsync(StopItemsAsync, CanStopItemsCommandExecute, int.MaxValue);
			RefreshItemsCommand = new InvokerCommandAsync(RefreshItemsAsync);
			ShowItemDetailsViewModelCommand = new InvokerCommandAsync<TItem>(ShowItemDetailsViewModelAsync);
			SelectionModeCommand = new InvokerCommand(() => SelectionMode = !SelectionMode, () => AreGroupsNotEmpty);
			QuickSelectCommand = new InvokerCommand<object>(QuickSelect);
			ToggleSelectAllCommand = new InvokerCommand(ToggleSelectAll, () => AreGroupsNotEmpty && Status != ViewModelStatus.Busy);
			ToggleStartStopCommand = new InvokerCommandAsync<TItem>(ToggleStartStopAsync);
			StartItemCommand = new InvokerCommandAsync<TItem>(StartItemAsync, StartItemsCondition, int.MaxValue);
			StopItemCommand = new InvokerCommandAsync<TItem>(StopItemAsync, StopItemsCondition, int.MaxValue);
			_cancellationTokenSource = new CancellationTokenSource();
		}

		/// <summary>
		/// Update item data
		/// </summary>
		/// <param name="oldItem">The <see cref="TItem"/></param>
		/// <param name="newItem">The <see cref="TItem"/></param>
		protected abstract void UpdateOldItemProperties(ref TItem oldItem, TItem newItem);

		/// <summary>
		/// The UpdateItemAsync
		/// </summary>
		/// <param name="item">The <see cref="TItem"/></param>
		/// <param name="forceRefresh">The <see cref="bool"/></param>
		/// <returns>The <see cref="Task{TItem}"/></returns>
		protected abstract Task<TItem> UpdateItemAsync(TItem item, bool forceRefresh);

		/// <summary>
		/// The UpdateAllItemsAsync
		/// </summary>
		/// <param name="forceRefresh">The <see cref="bool"/></param>
		/// <returns>The <see cref="Task{IList{TItem}}"/></returns>
		protected abstract Task<IList<TItem>> UpdateAllItemsAsync(bool forceRefresh);

		/// <summary>
		/// The IsPendingState
		/// </summary>
		/// <param name="item">The <see cref="TItem"/></param>
		/// <returns>The <see cref="bool"/></returns>
		protected abstract bool IsPendingState(TItem item);

		/// <summary>
		/// The StopItemsMethod
		/// </summary>
		/// <param name="items">The <see cref="TItem[]"/></param>
		/// <returns>The <see cref="Task"/></returns>
		protected abstract Task StopItemsMethod(TItem[] items);

		/// <summary>
		/// The StartItemsMethod
		/// </summary>
		/// <param name="items">The <see cref="TItem[]"/></param>
		/// <returns>The <see cref="Task"/></returns>
		protected abstract Task StartItemsMethod(TItem[] items);

		/// <summary>
		/// The StopItemsCondition
		/// </summary>
		/// <param name="item">The <see cref="TItem"/></param>
		/// <returns>The <see cref="bool"/></returns>
		protected abstract bool StopItemsCondition(TItem item);

		/// <summary>
		/// The StartItemsCondition
		/// </summary>
		/// <param name="item">The <see cref="TItem"/></param>
		/// <returns>The <see cref="bool"/></returns>
		protected abstract bool StartItemsCondition(TItem item);

		/// <summary>
		/// The ShowDetailsViewModelAsync
		/// </summary>
		/// <param name="item">The <see cref="TItem"/></param>
		/// <returns>The <see cref="Task"/></returns>
		protected abstract Task ShowDetailsViewModelAsync(TItem item);

		/// <summary>
		/// The QuickSelect
		/// </summary>
		/// <param name="item">The <see cref="object"/></param>
		protected abstract void QuickSelect(object item);

		#region Bindable Properties
		/// <summary>
		/// Gets or sets the Status
		/// </summary>
		public override ViewModelStatus Status
		{
			get
			{
				return base.Status;
			}
			set
			{
				// Command states are only re-evaluated when the status really changes, so Busy and
				// Defaut toggle the commands' can-execute state.
				if (base.Status == value)
					return;
				base.Status = value;
				CommandsCanExecuteChanged();
			}
		}

		/// <summary>
		/// Gets or sets the StopItemCommand
		/// </summary>
		public InvokerCommandAsync<TItem> StopItemCommand { get; set; }

		/// <summary>
		/// Gets or sets the StartItemCommand
		/// </summary>
		public InvokerCommandAsync<TItem> StartItemCommand { get; set; }

		/// <summary>
		/// Gets or sets the Groups
		/// </summary>
		public SelectableGroupCollection<string, TItem> Groups
		{
			get { return _groups; }
			set
			{
				// Handlers are removed from the old collection before the new one is stored, so a
				// replaced collection no longer raises events into this view model.
				UnregisterGroupsSelectionChanged(Groups);
				_groups = value;
				RegisterGroupsSelectionChanged(Groups);
				RaisePropertyChanged(() => Groups);
				RaisePropertyChanged(() => AreGroupsNotEmpty);
				CommandsCanExecuteChanged();
			}
		}

		/// <summary>
		/// Gets a value indicating whether AreGroupsNotEmpty
		/// </summary>
		public virtual bool AreGroupsNotEmpty
		{
			get
			{
				return Groups != null && Groups.Any() && Groups.Any(g => g.Any());
			}
		}

		/// <summary>
		/// Gets or sets the ToggleStartStopCommand
		/// </summary>
		public ICommand ToggleStartStopCommand { get; set; }

		/// <summary>
		/// Gets or sets the ToggleSelectAllCommand
		/// </summary>
		public InvokerCommand ToggleSelectAllCommand { get; set; }

		/// <summary>
		/// Gets or sets the ShowItemDetailsViewModelCommand
		/// </summary>
		public ICommand ShowItemDetailsViewModelCommand { get; set; }

		/// <summary>
		/// Gets or sets the SelectionModeCommand
		/// </summary>
		public InvokerCommand SelectionModeCommand { get; set; }

		/// <summary>
		/// Gets or sets the StartItemsCommand
		/// </summary>
		public InvokerCommandAsync StartItemsCommand { get; set; }

		/// <summary>
		/// Gets or sets the StopItemsCommand
		/// </summary>
		public InvokerCommandAsync StopItemsCommand { get; set; }

		/// <summary>
		/// Gets or sets the RefreshItemsCommand
		/// </summary>
		public InvokerCommandAsync RefreshItemsCommand { get; set; }

		/// <summary>
		/// Gets or sets the QuickSelectCommand
		/// </summary>
		public InvokerCommand<object> QuickSelectCommand { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether SelectionMode
		/// </summary>
		public virtual bool SelectionMode
		{
			get { return _selectionMode; }
			set
			{
				if (_selectionMode == value) return;
				// While EnforceSelectionMode is set, turning selection mode off is ignored and the
				// selection is kept.
				if (!value && EnforceSelectionMode) return;
				_selectionMode = value;
				// Leaving selection mode always clears every selection.
				if (!value)
					ClearSelected();
				RaisePropertyChanged(() => SelectionMode);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether AllItemsSelected
		/// </summary>
		public virtual bool AllItemsSelected
		{
			get
			{
				return _allItemsSelected;
			}
			set
			{
				_allItemsSelected = value;
				RaisePropertyChanged(() => AllItemsSelected);
			}
		}

		/// <summary>
		/// The CanStopItemsCommandExecute
		/// </summary>
		/// <returns>The <see cref="bool"/></returns>
		protected virtual bool CanStopItemsCommandExecute() =>
				Status != ViewModelStatus.Busy && Groups != null && Groups.Count > 0 && Groups.Any(g => g.SelectedItems.Any(StopItemsCondition));

		/// <summary>
		/// The CanStartItemsCommandExecute
		/// </summary>
		/// <returns>The <see cref="bool"/></returns>
		protected virtual bool CanStartItemsCommandExecute()
		{
			return Status != ViewModelStatus.Busy && Groups != null && Groups.Count > 0 && Groups.Any(g => g.SelectedItems.Any(StartItemsCondition));
		}
		#endregion

		/// <summary>
		/// The StopItemAsync
		/// </summary>
		/// <param name="item">The <see cref="TItem"/></param>
		/// <returns>The <see cref="Task"/></returns>
		private async Task StopItemAsync(TItem item)
		{
			Status = ViewModelStatus.Busy;
			try
			{
				await StopItemsMethod(new[] { item });
				await RefreshGroups(false);
			}
			finally
			{
				Status = ViewModelStatus.Defaut;
				CommandsCanExecuteChanged();
			}
		}

		/// <summary>
		/// The StartItemAsync
		/// </summary>
		/// <param name="item">The <see cref="TItem"/></param>
		/// <returns>The <see cref="Task"/></returns>
		private async Task StartItemAsync(TItem item)
		{
			Status = ViewModelStatus.Busy;
			try
			{
				await StartItemsMethod(new[] { item });
				await RefreshGroups(false);
			}
			finally
			{
				Status = ViewModelStatus.Defaut;
				CommandsCanExecuteChanged();
			}
		}

		/// <summary>
		/// The RegisterGroupsSelectionChanged
		/// </summary>
		/// <param name="groups">The <see cref="SelectableGroupCollection{string, TItem}"/></param>
		private void RegisterGroupsSelectionChanged(SelectableGroupCollection<string, TItem> groups)
		{
			if (groups == null)
				return;
			// The collection and each group are copied into locals, so each subscribe and
			// unsubscribe lambda keeps the instance it was made for.
			var tmpGroups = groups;
			Events.Subscribe(() => tmpGroups.SelectedItems.CollectionChanged += OnSelectedGroupChanged,
					() => tmpGroups.SelectedItems.CollectionChanged -= OnSelectedGroupChanged);
			foreach (var group in groups)
			{
				var tmpGroup = group;
				Events.Subscribe(() => tmpGroup.SelectedItemChanged += GroupSelectedItemsChanged,
					() => tmpGroup.SelectedItemChanged -= GroupSelectedItemsChanged);
			}
		}

		/// <summary>
		/// The GroupSelectedItemsChanged
		/// </summary>
		/// <param name="sender">The <see cref="object"/></param>
		/// <param name="e">The <see cref="EventArgs"/></param>
		protected virtual void GroupSelectedItemsChanged(object sender, EventArgs e)
		{
			if (_toggleSelectAllRunning ||
				!SelectionMode)
				return;
			var group = sender as SelectableGroupCollection<string, TItem>.Group;
			if (group == null)
				return;
			// An empty group or a fully selected group is added to the selected groups if its key
			// is not there yet. Groups are matched by key, not by reference.
			if (group.Count < 1 ||
					(group.Count > 0 && group.Count == group.SelectedItems.Count))
			{
				if (Groups.SelectedItems.All(g => g.Key != group.Key))
				{
					Groups.SelectedItems.Add(group);
					return;
				}
			}
			// An empty group counts as fully selected in the check above, so it is only reached
			// here if it was already present. A partly selected group is removed.
			if (group.Count < 1 ||
					(group.Count > 0 && group.Count != group.SelectedItems.Count))
			{
				if (Groups.SelectedItems.Any(g => g.Key == group.Key))
				{
					Groups.SelectedItems.Remove(group);
				}
			}
		}

		/// <summary>
		/// The UnregisterGroupsSelectionChanged
		/// </summary>
		/// <param name="groups">The <see cref="SelectableGroupCollection{string, TItem}"/></param>
		private void UnregisterGroupsSelectionChanged(SelectableGroupCollection<string, TItem> groups)
		{
			if (groups == null)
				return;
			groups.SelectedItems.CollectionChanged -= OnSelectedGroupChanged;
			foreach (var group in groups)
			{
				group.SelectedItemChanged -= GroupSelectedItemsChanged;
			}
		}

		/// <summary>
		/// The OnSelectedGroupChanged
		/// </summary>
		/// <param name="sender">The <see cref="object"/></param>
		/// <param name="e">The <see cref="EventArgs"/></param>
		protected virtual void OnSelectedGroupChanged(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// The ToggleStartStopAsync
		/// </summary>
		/// <param name="item">The <see cref="TItem"/></param>
		/// <returns>The <see cref="Task"/></returns>
		protected virtual async Task ToggleStartStopAsync(TItem item)
		{
			Dalveno.Logger.LogInformation("{0}.ToggleStartStopAsync", GetType().Name);
			// Nothing happens when there are no groups. If the item meets neither condition,
			// Status is still reset in finally.
			if (Groups != null && Groups.Count != 0 && Groups[0].SelectedItems != null)
			{
				try
				{
					// The start check is tried first, so an item that meets both conditions is
					// started.
					if (StartItemsCondition(item))
					{
						Status = ViewModelStatus.Busy;
						await StartItemsMethod(new[] { item });
						await RefreshGroups(false);
					}
					else if (StopItemsCondition(item))
					{
						Status = ViewModelStatus.Busy;
						await StopItemsMethod(new[] { item });
						await RefreshGroups(false);
					}
				}
				finally
				{
					Status = ViewModelStatus.Defaut;
					CommandsCanExecuteChanged();
				}
			}
		}

		/// <summary>
		/// The ToggleSelectAll
		/// </summary>
		protected void ToggleSelectAll()
		{
			if (Groups == null || Groups.Count == 0)
				return;
			// Select all runs unless every group is marked selected and every group has all its
			// items selected. So a partial selection always becomes a full one, and only a full
			// selection is cleared.
			var selectAll = Groups.SelectedItems.Count != Groups.Count || !Groups.All(g => g.Count == g.SelectedItems.Count);
			// This flag stops GroupSelectedItemsChanged from adding or removing groups one at a
			// time while the bulk change runs.
			_toggleSelectAllRunning = true;
			if (selectAll)
				SelectAll();
			else
				DeselectAll();
			_toggleSelectAllRunning = false;
		}

		/// <summary>
		/// The SelectAll
		/// </summary>
		protected void SelectAll()
		{
			foreach (var group in Groups)
			{
				foreach (var item in group)
				{
					if (!group.SelectedItems.Contains(item))
					{
						group.SelectedItems.Add(item);
					}
				}
				if (!Groups.SelectedItems.Contains(group))
				{
					Groups.SelectedItems.Add(group);
				}
			}
			AllItemsSelected = true;
		}

		/// <summary>
		/// The DeselectAll
		/// </summary>
		protected void DeselectAll()
		{
			foreach (var group in Groups)
			{
				group.SelectedItems.Clear();
			}
			Groups.SelectedItems.Clear();
			SelectionMode = false;
			AllItemsSelected = false;
		}


		/// <summary>
		/// The ShowItemDetailsViewModelAsync
		/// </summary>
		/// <param name="item">The <see cref="TItem"/></param>
		/// <returns>The <see cref="Task"/></returns>
		private async Task ShowItemDetailsViewModelAsync(TItem item)
		{
			if (item != null)
			{
				await ShowDetailsViewModelAsync(item);
			}
		}

		/// <summary>
		/// The StopItemsAsync
		/// </summary>
		/// <returns>The <see cref="Task"/></returns>
		protected virtual async Task StopItemsAsync()
		{
			Dalveno.Logger.LogInformation("{0}.StoptItemsAsync", GetType().Name);
			Status = ViewModelStatus.Busy;
			CommandsCanExecuteChanged();
			try
			{
				// Only selected items that pass the stop check are sent. Collecting them also
				// clears each group's selection by default.
				var itemIdentifiers = GetSelectedItemsForCondition(StopItemsCondition);
				await StopItemsMethod(itemIdentifiers.ToArray());
				// ClearSelected also empties the selected-groups list, which
				// GetSelectedItemsForCondition leaves untouched.
				ClearSelected();
				await RefreshGroups(false);
			}
			finally
			{
				// Status is reset in finally, so commands become usable again even when the start
				// or stop call fails.
				Status = ViewModelStatus.Defaut;
				SelectionMode = false;
				CommandsCanExecuteChanged();
			}
		}

		/// <summary>
		/// The GetSelectedItemsForCondition
		/// </summary>
		/// <param name="predicate">The <see cref="Func{TItem, bool}"/></param>
		/// <param name="clearSelection">The <see cref="bool"/></param>
		/// <returns>The <see cref="IList{TItem}"/></returns>
		protected IList<TItem> GetSelectedItemsForCondition(Func<TItem, bool> predicate, bool clearSelection = true)
		{
			var itemIdentifiers = new List<TItem>();
			if (Groups == null)
				return itemIdentifiers;
			foreach (var group in Groups)
			{
				var selectedItems = group.SelectedItems.Where(predicate).ToArray();
				if (selectedItems != null && selectedItems.Any())
				{
					itemIdentifiers.AddRange(selectedItems);
				}
				if (clearSelection)
					group.SelectedItems.Clear();
			}
			return itemIdentifiers;
		}

		/// <summary>
		/// The StartItemsAsync
		/// </summary>
		/// <returns>The <see cref="Task"/></returns>
		protected virtual async Task StartItemsAsync()
		{
			Dalveno.Logger.LogInformation("{0}.StartItemsAsync", GetType().Name);
			Status = ViewModelStatus.Busy;
			CommandsCanExecuteChanged();
			try
			{
				// Only selected items that pass the start check are sent. Collecting them also
				// clears each group's selection by default.
				var itemIdentifiers = GetSelectedItemsForCondition(StartItemsCondition);
				await StartItemsMethod(itemIdentifiers.ToArray());
				ClearSelected();
				await RefreshGroups(false);
			}
			finally
			{
				// Status is reset in finally, so commands become usable again even when the start
				// or stop call fails.
				Status = ViewModelStatus.Defaut;
				SelectionMode = false;
				CommandsCanExecuteChanged();
			}
		}

		/// <summary>
		/// The ClearSelected
		/// </summary>
		protected void ClearSelected()
		{
			if (Groups == null)
				return;
			Groups.SelectedItems.Clear();
			foreach (var group in Groups)
			{
				group.SelectedItems.Clear();
			}
		}

		/// <summary>
		/// The RefreshItemsAsync
		/// </summary>
		/// <returns>The <see cref="Task"/></returns>
		protected async Task RefreshItemsAsync()
		{
			Status = ViewModelStatus.Busy;
			try
			{
				// A manual refresh reloads the unlocked subscriptions with forceRefresh set to
				// true before the items, because the item lists are built from Subscriptions.
				Subscriptions = await DataService.GetUnlockedSubscriptionsAsync(true);
				await RefreshItemsAsync(true);
			}
			finally
			{
				Status = ViewModelStatus.Defaut;
			}
		}

		/// <summary>
		/// The InitializeAsync
		/// </summary>
		/// <param name="parameters">The <see cref="IMvxBundle"/></param>
		/// <returns>The <see cref="Task"/></returns>
		protected override async Task InitializeAsync(IMvxBundle parameters)
		{
			Subscriptions = await DataService.GetUnlockedSubscriptionsAsync(false);
			// A failure during the first load is handled by InvokeSafe, so periodic updates still
			// start afterwards.
			await Invoker.InvokeSafe(async () => await RefreshItemsAsync(false), null);
			StartPeriodicUpdate();
		}

		/// <summary>
		/// The RefreshItemsAsync
		/// </summary>
		/// <param name="forceRefresh">The <see cref="bool"/></param>
		/// <returns>The <see cref="Task"/></returns>
		protected virtual async Task RefreshItemsAsync(bool forceRefresh)
		{
			Dalveno.Logger.LogInformation("{0}.RefreshItemsAsync => forceRefresh={1}", GetType().Name, forceRefresh);
			Status = ViewModelStatus.Busy;
			SelectionMode = false;
			CommandsCanExecuteChanged();
			try
			{
				await RefreshGroups(forceRefresh);
			}
			finally
			{
				Status = ViewModelStatus.Defaut;
				CommandsCanExecuteChanged();
			}
		}

		/// <summary>
		/// The RefreshGroups
		/// </summary>
		/// <param name="forceRefresh">The <see cref="bool"/></param>
		/// <returns>The <see cref="Task"/></returns>
		private async Task RefreshGroups(bool forceRefresh)
		{
			var result = await UpdateAllItemsAsync(forceRefresh);
			// All items go into one unnamed group. Subclasses can regroup them by overriding
			// GroupBySelectedProperty.
			var groups = ToSelectableGroupCollection(result);
			Groups = GroupBySelectedProperty(groups);
		}

		/// <summary>
		/// The ToSelectableGroupCollection
		/// </summary>
		/// <param name="result">The <see cref="IEnumerable{TItem}"/></param>
		/// <returns>The <see cref="SelectableGroupCollection{string, TItem}"/></returns>
		private static SelectableGroupCollection<string, TItem> ToSelectableGroupCollection(IEnumerable<TItem> result)
		{
			var grp = new MamGroup<string, TItem>();
			if (result != null)
			{
				foreach (var p in result)
				{
					grp.Add(p);
				}
			}

			var res = new SelectableGroupCollection<string, TItem>();
			res.Add(grp);
			return res;
		}

		/// <summary>
		/// The GroupBySelectedProperty
		/// </summary>
		/// <param name="result">The <see cref="SelectableGroupCollection{string, TItem}"/></param>
		/// <returns>The <see cref="SelectableGroupCollection{string, TItem}"/></returns>
		protected virtual SelectableGroupCollection<string, TItem> GroupBySelectedProperty(SelectableGroupCollection<string, TItem> result)
		{
			foreach (var group in result)
			{
				var tmpGroup = group;
				// These subscriptions are registered through Events, so they can be removed later.
				// Each item selection change re-evaluates the start and stop commands.
				Events.Subscribe(() => tmpGroup.SelectedItemChanged += new EventHandler(OnSelectedItemChanged),
					() => tmpGroup.SelectedItemChanged -= new EventHandler(OnSelectedItemChanged));
			}
			return result;
		}

		/// <summary>
		/// The OnSelectedItemChanged
		/// </summary>
		/// <param name="sender">The <see cref="object"/></param>
		/// <param name="eventArgs">The <see cref="EventArgs"/></param>
		protected virtual void OnSelectedItemChanged(object sender, EventArgs eventArgs)
		{
			CommandsCanExecuteChanged();
		}

		/// <summary>
		/// The CommandsCanExecuteChanged
		/// </summary>
		protected virtual void CommandsCanExecuteChanged()
		{
			if (StopItemsCommand != null)
				StopItemsCommand.RaiseCanExecuteChanged();
			if (StartItemsCommand != null)
				StartItemsCommand.RaiseCanExecuteChanged();
			// These two commands are created in the constructor, so they are not checked for null.
			// The start and stop commands are checked because Groups can be set before they exist.
			SelectionModeCommand.RaiseCanExecuteChanged();
			ToggleSelectAllCommand.RaiseCanExecuteChanged();
			RaisePropertyChanged(() => StopItemsCommand);
			RaisePropertyChanged(() => StartItemsCommand);
		}

		/// <summary>
		/// The CloseAsync
		/// </summary>
		/// <returns>The <see cref="Task"/></returns>
		protected override async Task CloseAsync()
		{
			// Polling is cancelled first, so no update runs against a view model that is closing.
			StopPeriodicUpdate();
			await base.CloseAsync();
		}

		/// <summary>
		/// The StartPeriodicUpdate
		/// </summary>
		protected virtual async void StartPeriodicUpdate()
		{
			Dalveno.Logger.LogVerbose("BaseItemListViewModel: StartPeriodicUpdate - Method start!");
			// A loop that is still running is cancelled and awaited first, so two background loops
			// never poll the same token and Groups at once.
			if (_periodicUpdateTask != null
					&& !_periodicUpdateTask.IsCompleted
					&& _cancellationTokenSource != null)
			{
				StopPeriodicUpdate();
				Dalveno.Logger.LogVerbose("BaseItemListViewModel: UpdateItemsAsync - StartPeriodicUpdate Waiting for running update task to stop...");
				await _periodicUpdateTask;
			}
			// A cancelled source cannot be reused, because its token stays cancelled, so a new one
			// is made before the loop starts again.
			if (_cancellationTokenSource == null || _cancellationTokenSource.Token.IsCancellationRequested)
				_cancellationTokenSource = new CancellationTokenSource();
			_updateTaskCounter = 0;
			// The token passed here only stops the task from starting if it is already cancelled.
			// Once the loop is running, it stops by checking the token itself, and loop errors are
			// logged here instead of being lost.
			_periodicUpdateTask = Task.Run(async () =>
			{
				try
				{
					await UpdateItemsAsync();
				}
				catch (Exception ex)
				{
					Dalveno.Logger.LogError(ex, "Error in periodic background update.");
				}
			}, _cancellationTokenSource.Token);
			Dalveno.Logger.LogVerbose("BaseItemListViewModel: StartPeriodicUpdate - Periodic update task started!");
		}

		/// <summary>
		/// The StopPeriodicUpdate
		/// </summary>
		protected virtual void StopPeriodicUpdate()
		{
			Dalveno.Logger.LogVerbose("BaseItemListViewModel: StopPeriodicUpdate!");
			_cancellationTokenSource.Cancel();
		}

		/// <summary>
		/// The ShowViewModelAsync
		/// </summary>
		/// <typeparam name="TViewModel">The <see cref="TViewModel"/></typeparam>
		/// <param name="parameter">The <see cref="object"/></param>
		/// <returns>The <see cref="Task"/></returns>
		protected override async Task ShowViewModelAsync<TViewModel>(object parameter = null)
		{
			// Background polling stops before navigating away. It is only restarted through
			// StartPeriodicUpdate, which InitializeAsync calls.
			StopPeriodicUpdate();
			await base.ShowViewModelAsync<TViewModel>(parameter);
		}

		/// <summary>
		/// The UpdateItemsAsync
		/// </summary>
		/// <returns>The <see cref="Task"/></returns>
		protected virtual async Task UpdateItemsAsync()
		{
			Dalveno.Logger.LogVerbose("BaseItemListViewModel: UpdateItemsAsync - UpdateItemsAsync Start!");
			while (!_cancellationTokenSource.Token.IsCancellationRequested)
			{
				try
				{
					// Cancellation during the wait throws TaskCanceledException, and that is the
					// normal way out of the loop.
					await Task.Delay(TimeSpan.FromSeconds(20), _cancellationTokenSource.Token);
				}
				catch (TaskCanceledException)
				{
					return;
				}
				if (Groups == null)
					continue;

				_updateTaskCounter++;
				IEnumerable<SelectableGroupCollection<string, TItem>.Group> groupsToUpdate;
				// With the counter at 1 or 2, only groups with a pending item are taken; at 3 the
				// counter drops back to 0 and every non-empty group is taken.
				if (_updateTaskCounter < 3)
				{
					groupsToUpdate = Groups.Where(group => group.Any(IsPendingState));
				}
				else
				{
					_updateTaskCounter = 0;
					groupsToUpdate = Groups.Where(g => g.Any());
				}

				// Cancellation is checked again before the pass, since navigation or close can
				// cancel during the wait.
				if (_cancellationTokenSource.IsCancellationRequested)
					return;

				// The group list and each group's items are copied to arrays first, because a
				// refresh may replace Groups or change a group while the awaits below are running.
				var groupsSnapshot = groupsToUpdate.ToArray();
				foreach (var group in groupsSnapshot)
				{
					var itemsSnapshot = group.ToArray();
					foreach (var item in itemsSnapshot)
					{
						if (_cancellationTokenSource.IsCancellationRequested)
							return;
						try
						{
							// A failure on one item is logged and the pass moves on, so one bad
							// item does not stop the rest of the update.
							await UpdateItem(group, item);
						}
						catch (Exception ex)
						{
							Dalveno.Logger.LogError(ex, "Error while updating '{0}' as periodic update.", item);
						}
					}
				}
				OnAfterBackgroundUpdate(_cancellationTokenSource);
			}
			Dalveno.Logger.LogVerbose("BaseItemListViewModel: UpdateItemsAsync - UpdateItemsAsync Stop!");
		}

		/// <summary>
		/// The OnAfterBackgroundUpdate
		/// </summary>
		/// <param name="cancellationTokenSource">The <see cref="CancellationTokenSource"/></param>
		protected virtual void OnAfterBackgroundUpdate(CancellationTokenSource cancellationTokenSource)
		{
		}

		/// <summary>
		/// The UpdateItem
		/// </summary>
		/// <param name="group">The <see cref="SelectableGroupCollection{string, TItem}.Group"/></param>
		/// <param name="item">The <see cref="TItem"/></param>
		/// <returns>The <see cref="Task"/></returns>
		protected virtual async Task UpdateItem(SelectableGroupCollection<string, TItem>.Group group, TItem item)
		{
			if (item == null)
				return;

			var oldItem = item;
			// The item is fetched with forceRefresh set to true, and the fresh values are copied
			// into the existing instance rather than swapping it. This keeps the bound list entry
			// and its selection in place.
			var newItem = await UpdateItemAsync(oldItem, true);
			// A null result leaves the old item unchanged.
			if (newItem == null)
			{
				Dalveno.Logger.LogInformation("BaseItemListViewModel: UpdateItem - newItem was null!");
				return;
			}
			UpdateOldItemProperties(ref oldItem, newItem);
		}

		/// <summary>
		/// The OnLicenseChangedMessageReceived
		/// </summary>
		/// <param name="message">The <see cref="LicenseChangedMessage"/></param>
		protected override async void OnLicenseChangedMessageReceived(LicenseChangedMessage message)
		{
			base.OnLicenseChangedMessageReceived(message);
			// A licence change can change which subscriptions are unlocked, so the items are
			// reloaded with forceRefresh set to true. This refresh does not reload Subscriptions.
			await Invoker.InvokeSafe(async () => await RefreshItemsAsync(true), null);
		}

		/// <summary>
		/// The UnsubscribeMessages
		/// </summary>
		public override void UnsubscribeMessages()
		{
			base.UnsubscribeMessages();
			// Cancelling here ends the background loop at its next check.
			if (_cancellationTokenSource != null)
				_cancellationTokenSource.Cancel();
			if (Subscriptions != null)
			{
				Subscriptions.Clear();
				Subscriptions = null;
			}
			if (_groups != null)
			{
				_groups.Clear();
				// Setting Groups to null also removes the selection handlers through the setter.
				Groups = null;
			}
		}
	}
}
