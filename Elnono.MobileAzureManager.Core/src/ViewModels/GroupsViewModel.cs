namespace Elnono.MobileAzureManager.Core.ViewModels
{
    using Extension;
    using Messages;
    using Models;
    using Services;
    using AppFactory.Framework.Core;
    using AppFactory.Framework.Mvvm;
    using Cirrious.MvvmCross.Plugins.Messenger;
    using Cirrious.MvvmCross.ViewModels;
    using Resources;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// Concrete ViewModel for containing Mobile Azure VM objects via Grouping List
    /// </summary>
    public class GroupsViewModel : VirtualMachinesViewModel
    {
        #region Fields

        private string _newGroupTag;

        private GroupsViewModelStatus _groupingStatus;

        private readonly MvxSubscriptionToken _groupUpdatedMessageToken;
        #endregion

        #region Constructors

        /// <summary>
        /// Constructs a new <see cref="GroupsViewModel"/>
        /// </summary>
        /// <param name="dataService">IDataService</param>
        /// <param name="purchaseService">IExtendedPurchaseService</param>
        /// <param name="messenger">IMvxMessenger</param>
        /// <param name="azurePriceService">IAzurePriceService</param>
        public GroupsViewModel(IDataService dataService, IExtendedPurchaseService purchaseService, IMvxMessenger messenger, IAzurePriceService azurePriceService)
            : base(dataService, purchaseService, messenger, azurePriceService)
        {
            ToggleStartStopCommand = new InvokerCommandAsync<MamVirtualMachineGroup>(ToggleStartStopAsync);
            StartGroupCommand = new InvokerCommandAsync<MamVirtualMachineGroup>(StartGroupAsync, CanStartGroup);
            StopGroupCommand = new InvokerCommandAsync<MamVirtualMachineGroup>(StopGroupAsync, CanStopGroup);
            ShowItemDetailsViewModelCommand = new InvokerCommandAsync<MamVirtualMachineGroup>(ShowGroupDetailsAsync, (group) => group != null && group.Key != null);
            CancelNewGroupCommand = new InvokerCommand(CancelNewGroup);
            CreateNewGroupCommand = new InvokerCommand(CreateNewGroup);
            SaveNewGroupCommand = new InvokerCommandAsync(SaveNewGroupAsync);
            QuickSelectGroupCommand = new InvokerCommand<SelectableGroupCollection<string, VirtualMachine>.Group>(QuickSelectGroup);
            QuickSelectCommand = new InvokerCommand<SelectableGroupCollection<string, VirtualMachine>.Group>(QuickSelectGroup);
            SelectionModeCommand = new InvokerCommand(() => SelectionMode = !SelectionMode, () => Status != ViewModelStatus.Resetting && Groups != null && Groups.Count > 0);
            RemoveSelectedGroupsCommand = new InvokerCommandAsync(RemoveSelectedGroupsAsync, () => Status != ViewModelStatus.Resetting && Groups != null && Groups.SelectedItems != null && Groups.SelectedItems.Any());

            _groupUpdatedMessageToken = messenger.Subscribe<GroupUpdatedMessage>(GroupUpdatedMessageReceived);
        }

        #endregion

        #region Relay Commands
        /// <summary>
        /// Command to start a Group
        /// </summary>
        public InvokerCommandAsync<MamVirtualMachineGroup> StartGroupCommand { get; set; }

        /// <summary>
        /// Command to Stop a Group
        /// </summary>
        public InvokerCommandAsync<MamVirtualMachineGroup> StopGroupCommand { get; set; }

        /// <summary>
        /// Command to cancel the creation of a new Group
        /// </summary>
        public InvokerCommand CancelNewGroupCommand { get; set; }

        /// <summary>
        /// Command to create a new Group
        /// </summary>
        public InvokerCommand CreateNewGroupCommand { get; set; }

        /// <summary>
        /// Command to remove the selected Group(s)
        /// </summary>
        public InvokerCommandAsync RemoveSelectedGroupsCommand { get; set; }

        /// <summary>
        /// Command to save a new Group
        /// </summary>
        public InvokerCommandAsync SaveNewGroupCommand { get; set; }

        /// <summary>
        /// Command to quick select a group
        /// This differs from the `QuickSelect` in that it takes group object instead of the datatemplate
        /// </summary>
        public InvokerCommand<SelectableGroupCollection<string, VirtualMachine>.Group> QuickSelectGroupCommand { get; set; }

        /// <summary>
        /// Command to quick select a VM
        /// </summary>
        public new InvokerCommand<SelectableGroupCollection<string, VirtualMachine>.Group> QuickSelectCommand { get; set; }
        #endregion

        #region Properties

        /// <summary>
        /// <see cref="VirtualMachinesViewModel.AreGroupsNotEmpty"/>
        /// </summary>
        public override bool AreGroupsNotEmpty
        {
            get
            {
                return Groups != null && Groups.Any();
            }
        }

        /// <summary>
        /// <see cref="VirtualMachinesViewModel.SelectionMode"/>.
        /// </summary>
        public override bool SelectionMode
        {
            get
            {
                return base.SelectionMode;
            }

            set
            {
                base.SelectionMode = value;
                SetGroupingStatusForSelectionMode();
            }
        }

        /// <summary>
        /// Gets or sets the current view state of the list (for UI to act on)
        /// </summary>
        public GroupsViewModelStatus GroupingStatus
        {
            get
            {
                return _groupingStatus;
            }

            set
            {
                if (_groupingStatus == value)
                {
                    return;
                }

                _groupingStatus = value;
                RaisePropertyChanged(() => GroupingStatus);
            }
        }

        /// <summary>
        /// Gets or sets the name of the new group to be created
        /// </summary>
        public string NewGroupTag
        {
            get
            {
                return _newGroupTag;
            }

            set
            {
                _newGroupTag = value;
                RaisePropertyChanged(() => NewGroupTag);
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Quickly adds a group to the selectable items
        /// </summary>
        /// <param name="item">item to be selected</param>
        private void QuickSelectGroup(SelectableGroupCollection<string, VirtualMachine>.Group item)
        {
            if (Groups == null)
            {
                return;
            }
            // Turning on selection mode first also moves the status to Selection, unless a new
            // group is being created.
            SelectionMode = true;

            // add item
            if (Groups.SelectedItems != null && !Groups.SelectedItems.Contains(item))
            {
                Groups.SelectedItems.Add(item);
            }
        }

        /// <summary>
        /// Checks the ViewModel <seealso cref="SelectionMode"/> flag and adjusts the <see cref="GroupsViewModelStatus"/> accordingly
        /// </summary>
        private void SetGroupingStatusForSelectionMode()
        {
            // NewGroup takes priority: while the new-group form is open, toggling selection mode
            // leaves the status unchanged.
            if (GroupingStatus != GroupsViewModelStatus.NewGroup)
            {
                GroupingStatus = SelectionMode ? GroupsViewModelStatus.Selection : GroupsViewModelStatus.Default;
            }
        }

        /// <summary>
        /// Callback when the various command can execute states changed. Allows interested subscribers to invalidate their own commands.
        /// </summary>
        protected override void CommandsCanExecuteChanged()
        {
            base.CommandsCanExecuteChanged();
            SelectionModeCommand.RaiseCanExecuteChanged();
            RemoveSelectedGroupsCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Toggles selection mode for given group
        /// </summary>
        /// <param name="item">item to be selected</param>
        protected override void QuickSelect(object item)
        {
            var group = item as SelectableGroupCollection<string, VirtualMachine>.Group;

            if (group == null || Groups == null)
            {
                return;
            }

            SelectionMode = true;

            // add item
            if (Groups.SelectedItems != null && !Groups.SelectedItems.Contains(group))
            {
                Groups.SelectedItems.Add(group);
            }
        }

        /// <summary>
        /// Cancels the group creation
        /// </summary>
        private void CancelNewGroup()
        {
            GroupingStatus = GroupsViewModelStatus.Default;
        }

        /// <summary>
        /// Invoked when group updated
        /// </summary>
        /// <param name="message">message received</param>
        private void GroupUpdatedMessageReceived(GroupUpdatedMessage message)
        {
            // Messages this instance sent itself are ignored, because the change is already
            // reflected in its own groups.
            if (message.Sender == this)
            {
                return;
            }

            Dalveno.Logger.LogVerbose("GroupsViewModel > GroupUpdatedMessage received");

            if (Groups == null)
            {
                return;
            }

            // Only a group already on screen is patched; an update for an unseen group is dropped,
            // and it appears on the next full refresh instead.
            var group = Groups.FirstOrDefault(g => g.Key == message.GroupTag);

            if (group == null)
            {
                return; // n.b. processing the message is finished here if updated group is not displayed
            }

            // update updated group
            if (message.HasAddedItems)
            {
                // Additions are applied before removals, so a machine listed in both ends up
                // absent from the group.
                AddToGroup(message, group);
            }

            if (message.HasRemovedItems)
            {
                RemoveFromGroup(message, group);
            }

            if (group is MamVirtualMachineGroup)
            {
                (group as MamVirtualMachineGroup).Price = group.Sum(vm => vm.Price);
            }

            // update properties
            RaisePropertyChanged(() => AreGroupsNotEmpty);
        }

        /// <summary>
        /// Removes items from group
        /// </summary>
        /// <param name="message">update message</param>
        /// <param name="affectedGroup">affected group</param>
        private static void RemoveFromGroup(GroupUpdatedMessage message, SelectableGroupCollection<string, VirtualMachine>.Group affectedGroup)
        {
            // The message hands out clones, so the group holds its own instances and not the ones
            // the sender keeps.
            IList<VirtualMachine> itemsToRemove = message.GetRemovedItemClones();
            affectedGroup.RemoveFromGroup(itemsToRemove);

            Dalveno.Logger.LogVerbose("GroupsViewModel > Removed {0} items from group {1}", itemsToRemove.Count, message.GroupTag);
        }

        /// <summary>
        /// Adds items to group
        /// </summary>
        /// <param name="message">update message</param>
        /// <param name="affectedGroup">affected group</param>
        private static void AddToGroup(GroupUpdatedMessage message, SelectableGroupCollection<string, VirtualMachine>.Group affectedGroup)
        {
            IList<VirtualMachine> itemsToAdd = message.GetAddedItemClones();
            affectedGroup.AddToGroup(itemsToAdd);

            Dalveno.Logger.LogVerbose("GroupsViewModel > Added {0} items to group {1}", itemsToAdd.Count, message.GroupTag);
        }

        /// <summary>
        /// Removes Selected Groups Async.
        /// </summary>
        /// <returns>Task</returns>
        private async Task RemoveSelectedGroupsAsync()
        {
            // prompt the user before removing groups
            var shouldRemove = false;
            var title = CoreStrings.UserMessage_GroupsListRemoveGroups_Title;
            var message = CoreStrings.UserMessage_GroupsListRemoveGroups_Message;
            var confirm = CoreStrings.UserMessage_GroupsListRemoveGroups_Command_Yes;
            var cancel = CoreStrings.Global_NoKeep;

            // The callback only records the answer; it returns a completed task so the dialog
            // helper has something to await.
            await Dalveno.MessageDialog.ShowConfirmDialogAsync(title, message, confirm, cancel, m =>
            {
                shouldRemove = m;
                return System.Threading.Tasks.Task.FromResult(default(System.Threading.Tasks.Task));
            });

            if (!shouldRemove)
            {
                return;
            }

            // Resetting disables the selection and removal commands through their can-execute
            // checks while the removal loop runs.
            Status = ViewModelStatus.Resetting;

            try
            {
                // Walks backwards because Groups.Remove may also drop the group from
                // SelectedItems; iterating forwards would then skip entries. Each group is removed
                // from storage before it leaves the list, so a failed RemoveGroup leaves that
                // group and the ones not yet visited still displayed.
                for (int i = Groups.SelectedItems.Count - 1; i >= 0; i--)
                {
                    var group = Groups.SelectedItems[i];
                    await DataService.RemoveGroup(group.Key, group.ToArray());
                    Groups.Remove(group);
                }

                Groups.SelectedItems.Clear();
            }
            finally
            {
                RaisePropertyChanged(() => Groups);
                RaisePropertyChanged(() => AreGroupsNotEmpty);
                CommandsCanExecuteChanged();
                Status = ViewModelStatus.Completed;

                // Runs even after a failure; with no groups left, selection mode and the Selection
                // status are reset so the screen does not stay in a mode with nothing to select.
                if (Groups.Count < 1)
                {
                    if (SelectionMode)
                    {
                        SelectionMode = false;
                    }

                    if (GroupingStatus == GroupsViewModelStatus.Selection)
                    {
                        GroupingStatus = GroupsViewModelStatus.Default;
                    }
                }
            }
        }

        /// <summary>
        /// Saves New Group Async.
        /// </summary>
        /// <returns>Task</returns>
        protected virtual async Task<bool> SaveNewGroupAsync()
        {
            Dalveno.Logger.LogInformation("{0}.SaveNewGroupAsync", GetType().Name);

            if (string.IsNullOrWhiteSpace(NewGroupTag))
            {
                await Dalveno.MessageDialog.ShowAsync(CoreStrings.UserMessage_GroupsGroupNameCantBeEmpty_Message);
                return false;
            }

            // Names are compared with ==, so the duplicate check is case sensitive and whitespace
            // is not trimmed; "Web" and "web" count as different groups.
            if ((Groups != null) && Groups.Any(g => g.Key == NewGroupTag))
            {
                await Dalveno.MessageDialog.ShowAsync(CoreStrings.UserMessage_GroupsGroupNameAlreadyInUse_Message);
                return false;
            }

            // The finally block always returns to Default and Completed, even if creation or
            // refresh fails, so the new-group form closes either way; true is returned only when
            // both steps succeed.
            Status = ViewModelStatus.Resetting;

            try
            {
                // create new group
                await DataService.CreateGroup(NewGroupTag);

                // refresh data in order to display the group created
                await RefreshItemsAsync(false);
            }
            finally
            {
                GroupingStatus = GroupsViewModelStatus.Default;
                Status = ViewModelStatus.Completed;

                RaisePropertyChanged(() => AreGroupsNotEmpty);
            }

            return true;
        }

        /// <summary>
        /// Shows Group details
        /// </summary>
        /// <returns>Task</returns>
        private async Task ShowGroupDetailsAsync(MamVirtualMachineGroup group)
        {
            await ShowViewModelAsync<GroupDetailsViewModel>(new ViewModelParameter<string>(group.Key));
        }

        /// <summary>
        /// Invoked when selected group has changed
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event arguments</param>
        protected override void OnSelectedGroupChanged(object sender, EventArgs e)
        {
            if (Groups?.SelectedItems != null)
            {
                foreach (var group in Groups.OfType<MamVirtualMachineGroup>())
                {
                    // Group selection flags mirror the list selection; a group removed from
                    // SelectedItems is cleared here.
                    group.SelectAll = Groups.SelectedItems.Contains(group);
                }
            }

            RaisePropertyChanged(() => Groups);
            StartItemsCommand.RaiseCanExecuteChanged();
            StopItemsCommand.RaiseCanExecuteChanged();
            RemoveSelectedGroupsCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Invoked when group selected items have changed (as opposed to items collection).
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Arguments</param>
        protected override void GroupSelectedItemsChanged(object sender, EventArgs e)
        { }

        /// <summary>
        /// Prepare state to create new group. UI will be influenced by it.
        /// </summary>
        private void CreateNewGroup()
        {
            NewGroupTag = string.Empty;
            GroupingStatus = GroupsViewModelStatus.NewGroup;
            // Status is set to NewGroup first, so the SelectionMode setter below keeps NewGroup
            // instead of switching back to Default.
            SelectionMode = false;
        }

        /// <summary>
        /// Stops the group.
        /// </summary>
        /// <param name="group">group</param>
        /// <returns>Task</returns>
        private async Task StopGroupAsync(MamVirtualMachineGroup group)
        {
            // Selecting every machine in the group makes the shared stop command act on this
            // group; the base command decides from the selections which machines to stop.
            group.SelectAll = true;
            await StopItemsAsync();
        }

        /// <summary>
        /// Starts the Group Async
        /// </summary>
        /// <param name="group">group</param>
        /// <returns>Task</returns>
        private async Task StartGroupAsync(MamVirtualMachineGroup group)
        {
            group.SelectAll = true;
            await StartItemsAsync();
        }

        private static bool CanStopGroup(MamVirtualMachineGroup group)
        {
            // Empty or locked groups can be neither started nor stopped; Start and Stop are
            // mutually exclusive through IsRunning.
            return group != null && group.Count > 0 && !group.IsLocked && group.IsRunning;
        }

        private static bool CanStartGroup(MamVirtualMachineGroup group)
        {
            return group != null && group.Count > 0 && !group.IsLocked && !group.IsRunning;
        }

        /// <summary>
        /// Toggles the start and stop.
        /// </summary>
        /// <param name="group">group</param>
        /// <returns>Task</returns>
        private async Task ToggleStartStopAsync(MamVirtualMachineGroup group)
        {
            Dalveno.Logger.LogInformation("{0}.ToggleStartStopAsync", GetType().Name);

            // IsRunning alone picks the direction; this path does not check the can-start and
            // can-stop rules.
            if (group.IsRunning)
            {
                await StopGroupAsync(group);
            }
            else
            {
                await StartGroupAsync(group);
            }
        }

        /// <summary>
        /// Checks this virtual machine should be included in selected grouping.
        /// </summary>
        /// <param name="virtualMachine">Virtual machine to check</param>
        /// <returns>TRUE if the machine should be excluded, FALSE otherwise.</returns>
        protected override bool DontGroupThisVirtualMachine(VirtualMachine virtualMachine)
        {
            // Machines without a custom tag belong to no group and are left out of the grouped
            // list.
            return string.IsNullOrEmpty(virtualMachine.CustomGroupTag);
        }

        /// <summary>
        /// Groups existing virtual machines by selected property.
        /// Groups without matching virtual machines are generated as empty to show on the list.
        /// </summary>
        /// <param name="result">Set of present virtual machines</param>
        /// <returns>Set of grouped virtual machines</returns>
        protected override SelectableGroupCollection<string, VirtualMachine> GroupBySelectedProperty(SelectableGroupCollection<string, VirtualMachine> result)
        {
            // generate others
            // groups starts with no items... they could be removed and no event would be invoked
            // so, instead of saving this collection, we will build a new one every time this method is invoked
            var tags = DataService.GetAllGroupsAsync().Result;

            // An empty result or no stored tags yields a fresh empty collection, so groups with no
            // machines are not shown when no machines are present; the group count is still
            // reported as zero.
            if ((result == null) || (result.Count < 1) || (tags == null) || !tags.Any())
            {
                Dalveno.Tracker.TrackCount("Metrics", "Groups", 0, false);
                return new SelectableGroupCollection<string, VirtualMachine>();
            }

            // add empty groups
            var emptyGroups = base.GroupBySelectedProperty(result);

            foreach (var groupTag in tags)
            {
                // Only tags with no group built from machines get an empty group, so each key
                // appears once; AddOrdered keeps the list sorted by key, as CompareGroupsByKey
                // orders it.
                if (emptyGroups.All(g => g.Key != groupTag))
                {
                    emptyGroups.AddOrdered(GetEmptyGroup(groupTag), CompareGroupsByKey);
                }
            }

            // Counts are copied into a list before the background task runs, so the task never
            // enumerates the live collection while the UI thread may be changing it.
            var groupsCounts = emptyGroups.Select(g => g.Count).ToList();
            var numberOfGroups = tags.Count;

            // Usage figures are sent off the calling thread and not awaited; a failure inside the
            // task does not reach this method or the caller.
            Task.Run(() =>
            {
                Dalveno.Tracker.TrackCount("Metrics", "Groups", numberOfGroups, false);

                foreach (var groupCount in groupsCounts)
                {
                    Dalveno.Tracker.TrackCount("Metrics", "VMs per Group", groupCount, true);
                }
            });

            return emptyGroups;
        }

        private static MamVirtualMachineGroup GetEmptyGroup(string groupTag)
        {
            return new MamVirtualMachineGroup { Key = groupTag };
        }

        #endregion

        #region Overrides of BaseViewModel

        /// <summary>
        /// Initializes view model
        /// </summary>
        /// <param name="parameters">bundle passed with this view mode</param>
        /// <returns>Task</returns>
        protected async override Task InitializeAsync(IMvxBundle parameters)
        {
            GroupedBy = new SelectableCollection<VirtualMachineGrouping>();
            // Custom grouping makes the base class group machines by their custom tag, which
            // DontGroupThisVirtualMachine relies on.
            GroupedBy.SelectedItem = VirtualMachineGrouping.Custom;

            Subscriptions = await DataService.GetUnlockedSubscriptionsAsync(refreshData: false);
            await RefreshItemsAsync(false);

            // With no groups after the first load, the screen opens directly on the new-group
            // form.
            if (Groups.Count == 0)
            {
                GroupingStatus = GroupsViewModelStatus.NewGroup;
            }

            StartPeriodicUpdate();
        }

        /// <summary>
        /// Updates all items contained by this view model
        /// </summary>
        /// <param name="forceRefresh">TRUE if we should forcibliy ignore cache and update, FALSE otherwise</param>
        /// <returns>All available virtual machines</returns>
        protected override async Task<IList<VirtualMachine>> UpdateAllItemsAsync(bool forceRefresh)
        {
            // no group, no VM!
            IList<string> groups = DataService.GetAllGroupsAsync().Result;

            if ((groups == null) || !groups.Any())
            {
                return new VirtualMachine[] { };
            }

            return await base.UpdateAllItemsAsync(forceRefresh);
        }

        /// <summary>
        /// Determines whether this instance can stop items command execute.
        /// </summary>
        /// <returns></returns>
        protected override bool CanStopItemsCommandExecute()
        {
            if (Status == ViewModelStatus.Resetting)
                return false;

            if (Groups == null || Groups.Count == 0)
                return false;

            // n.b. in the future we might need to enable Start All for
            // some groups but not all (e.g. those that have running vms) - particularly if we have
            // more complex cost optimisation features later down the track.
            // That may require a decoupling of Start All from specific group, for example moving the Start/Stop
            // all logic to this view-model.

            bool canExecute = Groups != null && Groups.Count > 0 && Groups.Any(g => g.SelectedItems.Count > 0 && g.SelectedItems.Count == g.Count && g.Any(vm => vm.PowerStatus == PowerStatus.Started));
            return canExecute;
        }

        /// <summary>
        /// Determines whether this instance can start items command execute.
        /// </summary>
        /// <returns></returns>
        protected override bool CanStartItemsCommandExecute()
        {
            if (Status == ViewModelStatus.Resetting)
                return false;

            if (Groups == null || Groups.Count == 0)
                return false;

            // Start is stricter than Stop: every machine in the fully selected group must be
            // stopped, so a partly running group cannot be started.
            bool canExecute = Groups.Any(g => g.SelectedItems.Count > 0 && g.SelectedItems.Count == g.Count && g.All(vm => vm.PowerStatus == PowerStatus.Stopped));
            return canExecute;
        }

        /// <summary>
        /// Unsubscribes to all events and message handlers
        /// </summary>
        public override void UnsubscribeMessages()
        {
            base.UnsubscribeMessages();

            // The token is disposed so this view model stops receiving group updates after it is
            // torn down.
            if (_groupUpdatedMessageToken != null)
            {
                _groupUpdatedMessageToken.Dispose();
            }
        }

        #endregion
    }
}
