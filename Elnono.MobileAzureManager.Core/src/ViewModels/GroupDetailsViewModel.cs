/*
 * Shows one custom group of virtual machines, named by a group tag that arrives as a navigation
 * parameter. It narrows the inherited machine list to machines carrying that tag and copies the
 * group's lock, running, price, status and running-count values into bindable properties.
 * InitializeAsync reads the tag and can check it against locally stored tags for tile navigation.
 * It then loads unlocked subscriptions, refreshes, and starts periodic updates. Group changes
 * arrive through GroupUpdatedMessage, VirtualMachineUpdatedMessage and the group's
 * PublicPropertyChanged event, and each path ends by copying values from the first group. Commands
 * start, stop or toggle the whole group, remove selected machines after confirmation, or delete
 * the group and close the view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Core.Diagnostics;
using static Elnono.AppFactory.Framework.Core.Dalveno;
using Elnono.AppFactory.Framework.Mvvm;
using Elnono.MobileAzureManager.Core.Extension;
using Elnono.MobileAzureManager.Core.Messages;
using Elnono.MobileAzureManager.Core.Models;
using Elnono.MobileAzureManager.Core.PresentationHints;
using Elnono.MobileAzureManager.Core.Providers;
using Elnono.MobileAzureManager.Core.Resources;
using Elnono.MobileAzureManager.Core.Services;

namespace Elnono.MobileAzureManager.Core.ViewModels
{
    /// <summary>
    /// Most lookups below treat the first entry of Groups as this view's group, so code that adds
    /// further groups must keep that entry first.
    /// </summary>
    public class GroupDetailsViewModel : VirtualMachinesViewModel
    {
        #region Fields

        /// <summary>
        /// Used only on tile navigation, to check that the requested tag is still among the stored
        /// custom group tags.
        /// </summary>
        private readonly ILocalStorageProvider _localStorage;
        private PowerStatus _groupStatus;
        private bool _editMode;
        private bool _isLocked;
        private bool _isRunning;
        private string _editGroupTag;
        private string _groupTag;
        private double _price;
        /// <summary>
        /// Null until the first grouping pass. GroupBySelectedProperty then replaces it with an
        /// empty list, and DontGroupThisVirtualMachine adds each distinct non-empty tag it meets
        /// during that pass.
        /// </summary>
        private IList<string> _allCustomGroupTags;
        private IMvxBundle _bundle;
        /// <summary>
        /// Held so UnsubscribeMessages can dispose it; until then, every GroupUpdatedMessage
        /// reaches GroupUpdatedMessageReceived.
        /// </summary>
        private readonly MvxSubscriptionToken _groupUpdatedMessageToken;
        private int _runningInstances;

        #endregion

        #region Constructor

        public GroupDetailsViewModel(IDataService dataService, IExtendedPurchaseService purchaseService, IMvxMessenger messenger, IAzurePriceService azurePriceService, ILocalStorageProvider localStorage)
            : base (dataService, purchaseService, messenger, azurePriceService)
        {
            _localStorage = localStorage;
            ShowVirtualMachinesForSelectionCommand = new InvokerCommandAsync(ShowVirtualMachinesForSelectionAsync);
            ToggleStartStopGroupCommand = new InvokerCommandAsync(ToggleStartStopGroupAsync);
            // Start and stop availability depends on IsRunning, which is why the IsRunning setter
            // re-raises both checks.
            StartGroupCommand = new InvokerCommandAsync(StartGroupAsync, CanStartGroup);
            StopGroupCommand = new InvokerCommandAsync(StopGroupAsync, CanStopGroup);
            RemoveSelectedVirtualMachines = new InvokerCommandAsync(RemoveSelectedVirtualMachinesAsync, CanRemoveVirtualMachines);
            // Outside edit mode the group can always be removed. In edit mode it can be removed
            // only while nothing is selected in the first group. The EditMode setter and
            // OnSelectedItemChanged re-raise this check.
            RemoveGroupCommand = new InvokerCommandAsync(RemoveGroupAsync, () => !EditMode || AreSelectedItemsEmpty);

            // Subscribed after the commands are assigned, because the handler reaches the
            // IsRunning setter, which calls RaiseCanExecuteChanged on StartGroupCommand and
            // StopGroupCommand.
            _groupUpdatedMessageToken = messenger.Subscribe<GroupUpdatedMessage>(GroupUpdatedMessageReceived);
        }

        #endregion

        #region Properties
  
        public bool AreSelectedItemsEmpty
        {
            get
            {
                // A null Groups gives false, so in edit mode RemoveGroupCommand stays disabled
                // until groups exist. An empty collection, or a first group with no selection,
                // gives true. Selections in later groups are not counted.
                if (Groups == null)
                {
                    return false;
                }

                return (Groups.Count == 0) || (Groups[0].SelectedItems.Count == 0);
            }
        }

        public ICommand ToggleStartStopGroupCommand { get; set; }

        public ICommand ShowVirtualMachinesForSelectionCommand { get; set; }

        public InvokerCommandAsync RemoveSelectedVirtualMachines { get; set; }

        public InvokerCommandAsync RemoveGroupCommand { get; set; }

        public InvokerCommandAsync StartGroupCommand { get; set; }

        public InvokerCommandAsync StopGroupCommand { get; set; }

        /// <summary>
        ///     Required for tile to navigate to correct destination. Must have exactly the same method signature
        ///     as the constructor of the ViewModel except for the navigation parameters.
        /// </summary>
        public string GetNavigationParameter
        {
            // InitializeAsync reads this value back as groupKey and passes it through Unescape
            // before storing it in GroupTag.
            get { return String.Format("Show?type=Group&groupKey={0}", Escape(GroupTag)); }   
        }
        
        /// <summary>
        ///     Toggle edit mode
        /// </summary>
        public bool EditMode
        {
            get { return _editMode; }
            set
            {
                _editMode = value;
                RaisePropertyChanged(() => EditMode);
                RemoveGroupCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        ///     Custom group tag
        /// </summary>
        public string GroupTag
        {
            get { return _groupTag; }
            set
            {
                // Unlike the other setters, this one raises no change notification when the same
                // tag is assigned again.
                if (value == _groupTag)
                {
                    return;
                }

                _groupTag = value;
                RaisePropertyChanged(() => GroupTag);
            }
        }

        /// <summary>
        ///     Custom edit group name
        /// </summary>
        public string EditGroupTag
        {
            get { return _editGroupTag; }
            set
            {
                _editGroupTag = value;
                RaisePropertyChanged(() => EditGroupTag);
            }
        }

        /// <summary>
        ///     Price of group
        /// </summary>
        public double Price
        {
            get { return _price; }
            set
            {
                _price = value;
                RaisePropertyChanged(() => Price);
            }
        }

        /// <summary>
        ///     State of the whole group, e.g. if all virtual machines in group are running
        ///     or there virtual machines which are not running
        /// </summary>
        public PowerStatus GroupStatus
        {
            get { return _groupStatus; }
            set
            {
                _groupStatus = value;
                RaisePropertyChanged(() => GroupStatus);
            }
        }

        /// <summary>
        ///     Indicator if the underlying group of virtual machines can be changed or not
        /// </summary>
        public bool IsLocked
        {
            get { return _isLocked; }
            set
            {
                _isLocked = value;
                RaisePropertyChanged(() => IsLocked);
            }
        }

        /// <summary>
        ///     Indicator if group is running
        /// </summary>
        public bool IsRunning
        {
            get { return _isRunning; }
            set
            {
                _isRunning = value;
                RaisePropertyChanged(() => IsRunning);
                // Both commands read IsRunning, so both must re-evaluate whenever it changes.
                StartGroupCommand.RaiseCanExecuteChanged();
                StopGroupCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        ///     Count of running instances of the given group
        /// </summary>
        public int RunningInstances
        {
            get { return _runningInstances; }
            set
            {
                _runningInstances = value;
                RaisePropertyChanged(() => RunningInstances);
            }
        }

        #endregion

        #region Commands

        private bool CanStopGroup()
        {
            // A null Groups means nothing has been loaded yet, so both start and stop are
            // disabled.
            return Groups != null && IsRunning;
        }

        private bool CanStartGroup()
        {
            return Groups != null && !IsRunning;
        }

        private async Task StopGroupAsync()
        {
            // Selects every item before calling the inherited stop operation; afterwards the
            // selection is left as it is.
            SelectAll();

            await StopItemsAsync();
        }

        private async Task StartGroupAsync()
        {
            SelectAll();

            await StartItemsAsync();
        }

        private async Task ToggleStartStopGroupAsync()
        {
            Logger.LogInformation("{0}.ToggleStartStopGroupAsync", GetType().Name);

            // Decides from the cached IsRunning, which is kept in step with the group by
            // UpdatePublicProperties and OnGroupPropertyChanged.
            if (IsRunning)
            {
                // Stop group
                await StopGroupAsync();
            }
            else
            {
                // Start group
                await StartGroupAsync();
            }
        }

        private bool CanRemoveVirtualMachines()
        {
            if (Groups != null)
            {
                // Any group with a selected item enables removal. This differs from
                // AreSelectedItemsEmpty, which looks only at the first group.
                return Groups.Any(g => g.SelectedItems.Any());
            }

            return false;
        }

        #endregion

        #region Event handling

        private void GroupUpdatedMessageReceived(GroupUpdatedMessage message)
        {
            // Event is sent by sender => don't react
            if (ReferenceEquals(message.Sender, this))
            {
                return;
            }

            Logger.LogVerbose("GroupDetailsViewModel > GroupUpdatedMessage received");

            // Exact string comparison, so a message for any other tag is dropped before Groups is
            // touched.
            if (message.GroupTag != GroupTag)
            {
                return;
            }

            // Uninitialized groups collection
            if (Groups == null || Groups.Count < 1)
            {
                // Creates an empty group keyed by GroupTag when nothing is loaded yet, so added
                // items have a group to go into.
                CreateGroups();
            }

            SelectableGroupCollection<string, VirtualMachine>.Group affectedGroup = Groups.FirstOrDefault();

            if (affectedGroup == null)
            {
                return;
            }

            // Additions are applied before removals when one message carries both.
            if (message.HasAddedItems)
            {
                AddToGroup(message, affectedGroup);
            }

            if (message.HasRemovedItems)
            {
                RemoveFromGroup(message, affectedGroup);
            }

            // Update price property
            if (affectedGroup is MamVirtualMachineGroup)
            {
                var group = affectedGroup as MamVirtualMachineGroup;
                group.Price = affectedGroup.Sum(vm => vm.Price);
            }

            UpdatePublicProperties();

            // Refresh groups and any noGroupMessage
            RaisePropertyChanged(() => Groups);
            RaisePropertyChanged(() => AreGroupsNotEmpty);
        }

        private static void RemoveFromGroup(GroupUpdatedMessage message, SelectableGroupCollection<string, VirtualMachine>.Group affectedGroup)
        {
            var removedItems = message.GetRemovedItemClones();
            affectedGroup.RemoveFromGroup(removedItems);

            Logger.LogVerbose("GroupDetailsViewModel > Removed {0} items from group {1}", removedItems.Count, message.GroupTag);
        }

        private static void AddToGroup(GroupUpdatedMessage message, SelectableGroupCollection<string, VirtualMachine>.Group affectedGroup)
        {
            var addedItems = message.GetAddedItemClones();
            affectedGroup.AddToGroup(addedItems);

            Logger.LogVerbose("GroupDetailsViewModel > Added {0} items to group {1}", addedItems.Count, message.GroupTag);
        }

        private void CreateGroups()
        {
            // If Groups already exists but is empty, it is replaced below by a new collection
            // rather than filled in place.
            if (Groups == null)
            {
                Groups = new SelectableGroupCollection<string, VirtualMachine>();
            }

            if (Groups.Count < 1)
            {
                var newGroup = new MamVirtualMachineGroup { Key = GroupTag };
                // Events.Subscribe receives both the attach and the detach action for each handler
                // on the new group.
                Events.Subscribe(() => newGroup.SelectedItemChanged += OnSelectedItemChanged, () => newGroup.SelectedItemChanged -= OnSelectedItemChanged);
                Events.Subscribe(() => newGroup.PublicPropertyChanged += OnGroupPropertyChanged, () => newGroup.PublicPropertyChanged -= OnGroupPropertyChanged);

                SelectableGroupCollection<string, VirtualMachine> groups = new SelectableGroupCollection<string, VirtualMachine>();
                groups.Add(newGroup);
                Groups = groups;
            }
        }

        protected override void CommandsCanExecuteChanged()
        {
            base.CommandsCanExecuteChanged();
            // The base class raises its own commands; RemoveGroupCommand is added here because the
            // base does not know it.
            RemoveGroupCommand.RaiseCanExecuteChanged();
        }

        protected override void OnSelectedItemChanged(object sender, EventArgs eventArgs)
        {
            base.OnSelectedItemChanged(sender, eventArgs);
            // Both removal checks depend on the current selection.
            RemoveSelectedVirtualMachines.RaiseCanExecuteChanged();
            RemoveGroupCommand.RaiseCanExecuteChanged();
        }
        #endregion

        #region Navigation

        private async Task RemoveSelectedVirtualMachinesAsync()
        {
            Logger.LogInformation("{0}.RemoveSelectedVirtualAsync", GetType().Name);

            // Gathers the selection across every group, not only the first.
            VirtualMachine[] vms = Groups.SelectMany(g => g.SelectedItems).ToArray();

            // If there are selected virtual machines and the user wants to
            // remove them, execute remove command
            if (vms.Any())
            {
                var title = CoreStrings.UserMessage_GroupDetailsRemoveVMs_Title;
                var message = CoreStrings.UserMessage_GroupDetailsRemoveVMs_Message;
                var yesText = CoreStrings.UserMessage_GroupDetailsRemoveVMs_Command_Yes;
                var noText = CoreStrings.UserMessage_GroupDetailsRemoveVMs_Command_No;

                bool shouldRemove = false;

                // The callback only records the answer. If the dialog finishes without invoking
                // it, shouldRemove stays false and nothing is removed.
                await MessageDialog.ShowConfirmDialogAsync(title, message, yesText, noText,
                    m =>
                    {
                        shouldRemove = m;
                        return Task.FromResult((Task)null);
                    });

                if (shouldRemove)
                {
                    // Save changes
                    await DataService.RemoveFromGroup(vms);

                    //Refresh
                    await RefreshItemsAsync();
                }
            }
        }

        private async Task ShowVirtualMachinesForSelectionAsync()
        {
            // The tag travels as the groupTag navigation parameter of the selection view.
            await ShowViewModelAsync<SelectVirtualMachinesViewModel>(new { groupTag = GroupTag });
        }

        private async Task RemoveGroupAsync()
        {
            var title = CoreStrings.UserMessage_GroupDetailsRemoveGroup_Title;
            var message = CoreStrings.UserMessage_GroupDetailsRemoveGroup_Message;
            var yesText = CoreStrings.UserMessage_GroupDetailsRemoveGroup_Command_Yes;
            var noText = CoreStrings.Global_NoKeep;

            // Let user choose wether the virtual machines in the group shall be preserved or not
            await MessageDialog.ShowConfirmDialogAsync(title, message, yesText, noText, async (deleteGroup) =>
                {
                    if (deleteGroup)
                    {
                        // Periodic refresh stops before removal. This path does not restart it,
                        // whether RemoveGroup succeeds or throws.
                        StopPeriodicUpdate();
                        Status = ViewModelStatus.Busy;

                        try
                        {
                            // Passes every machine of every group, selected or not, together with
                            // the tag.
                            var vms = Groups.SelectMany(group => group).ToArray();
                            await DataService.RemoveGroup(GroupTag, vms);
                        }
                        finally
                        {
                            // Busy is cleared even if RemoveGroup throws, before the exception
                            // leaves the callback.
                            Status = ViewModelStatus.Normal;
                        }

                        // Await the invocation to return the correct task and close the view model
                        await Invoker.InvokeSafeAction(() =>
                        {
                            // The presentation hint is applied through the invoker, and the call
                            // is awaited, so it finishes before Close runs.
                            ChangePresentation(new RemoveDoubleEntriesPresentationHint(this));
                        });

                        Close(this);
                    }
                });
        }

        #endregion

        #region Grouping

        /// <summary>
        /// Re-raises the command checks after every refresh, because a refresh can change the
        /// selection, IsRunning and the contents of Groups.
        /// </summary>
        protected override async Task RefreshItemsAsync(bool forceRefresh)
        {
            await base.RefreshItemsAsync(forceRefresh);

            // Should be done automatically by property, doubled won't hurt ;)
            RemoveSelectedVirtualMachines.RaiseCanExecuteChanged();
            StartGroupCommand.RaiseCanExecuteChanged();
            StopGroupCommand.RaiseCanExecuteChanged();
        }

        protected override async Task InitializeAsync(IMvxBundle parameters)
        {
            if (parameters != null)
            {
                // Initialize viewmodel with navigation parameters
                _bundle = parameters;
                // Grouping is fixed before groupKey is checked, so a missing key still leaves
                // GroupedBy set.
                InitializeGroupedBy();

                string groupKey;
                if (!parameters.Data.TryGetValue("groupKey", out groupKey))
                {
                    // Thrown outside the try, so a missing groupKey propagates even on tile
                    // navigation.
                    throw new ArgumentException("groupKey");
                }

                GroupTag = Unescape(groupKey);

                Exception displayException = null;

                try
                {
                    if (parameters.Data.ContainsKey("tileNavigation"))
                    {
                        // On refusal, remove the tile navigation parameter and navigate home
                        await ProInvoker.InvokeSafeActionOnRefuse(() =>
                        {
                            parameters.Data.Remove("tileNavigation");
                            ChangePresentation(new NavigateHomePresentationHint());
                        });

                        // Don't just pass the group tag, because group mustn't exist in data service
                        var allCustomGroups = _localStorage.LoadAllCustomGroupTags();
                        // A null tag list counts as the group not existing. The return skips the
                        // removal of tileNavigation below and skips StartPeriodicUpdate.
                        if (allCustomGroups == null || !allCustomGroups.Contains(GroupTag))
                        {
                            var messageFormat = CoreStrings.UserMessage_TileNavigationError_GroupDoesntExist_Message;
                            await MessageDialog.ShowAsync(String.Format(messageFormat, GroupTag));

                            // Navigate home
                            ChangePresentation(new NavigateHomePresentationHint());
                            return;
                        }
                    }

                    Subscriptions = await DataService.GetUnlockedSubscriptionsAsync();
                    await RefreshItemsAsync();
                }
                catch (Exception e)
                {
                    // On tile navigation, failures are held and shown after the parameter is
                    // removed. On any other navigation they are rethrown, which skips that removal
                    // and the periodic update.
                    if (parameters.Data.ContainsKey("tileNavigation"))
                    {
                        displayException = e;
                    }
                    else
                    {
                        throw;
                    }
                }
            
                // After removal, a later initialization with the same bundle takes the ordinary
                // path without the tag check.
                parameters.Data.Remove("tileNavigation");

                // Display exceptions occurred while navigating and removing tile navigation parameter
                if (displayException != null)
                {
                    HandleInitializeException(displayException);
                }
            }
            else
            {
                InitializeGroupedBy();
                Subscriptions = await DataService.GetUnlockedSubscriptionsAsync();
                await RefreshItemsAsync();
            }

            // Reached on both branches unless the tile check returns early or an exception is
            // rethrown.
            StartPeriodicUpdate();
        }

        /// <summary>
        /// Returning true keeps a machine out of the grouping. For example, with GroupTag "web", a
        /// machine tagged "web" gives false and is grouped. A machine tagged "db" gives true, and
        /// "db" is added to _allCustomGroupTags. A null or empty tag gives true and is not
        /// collected.
        /// </summary>
        protected override bool DontGroupThisVirtualMachine(VirtualMachine virtualMachine)
        {
            // Check if there is a group which has not been loaded yet, but which is displayed
            if (!String.IsNullOrEmpty(virtualMachine.CustomGroupTag) && _allCustomGroupTags != null && !_allCustomGroupTags.Contains(virtualMachine.CustomGroupTag))
            {
                _allCustomGroupTags.Add(virtualMachine.CustomGroupTag);
            }

            return String.IsNullOrEmpty(virtualMachine.CustomGroupTag) || virtualMachine.CustomGroupTag != GroupTag;
        }

        protected override void InitializeGroupedBy()
        {
            // Only the default grouping is used here.
            GroupedBy = new SelectableCollection<VirtualMachineGrouping>
            {
                SelectedItem = VirtualMachineGrouping.Default,
            };
        }

        protected override SelectableGroupCollection<string, VirtualMachine> GroupBySelectedProperty(SelectableGroupCollection<string, VirtualMachine> result)
        {
            // Reset before the base grouping runs, so DontGroupThisVirtualMachine collects tags
            // afresh on every pass.
            _allCustomGroupTags = new List<string>();
            var groups = base.GroupBySelectedProperty(result);

            if (groups == null || groups.Count == 0)
            {
                // With no group left, Price drops to zero. Otherwise Price is set from the group
                // by UpdatePublicProperties or OnGroupPropertyChanged.
                Price = 0;
            }

            return groups;
        }

        protected override void VirtualMachineUpdatedMessageReceived(VirtualMachineUpdatedMessage message)
        {
            base.VirtualMachineUpdatedMessageReceived(message);

            Logger.LogVerbose("GroupDetailsViewModel > VirtualMachineUpdatedMessage received");

            var updatedVirtualMachines = message.GetItemsCopy();

            // Group is null or update doesn't contain any virtual machines belonging to the group
            if (Groups == null || updatedVirtualMachines.All(vm => vm.CustomGroupTag != GroupTag))
            {
                return;
            }

            var group = Groups.FirstOrDefault() as MamVirtualMachineGroup;

            if (group == null)
            {
                return;
            }

            // Copies the values from the first group; UpdatePublicProperties fetches that group
            // again itself.
            UpdatePublicProperties();

            Logger.LogVerbose("GroupDetailsViewModel > Updated all group properties for group {0}", this.GroupTag);
        }

        /// <summary>
        ///     Update all public properties bound to the view
        /// </summary>
        private void UpdatePublicProperties()
        {
            // Does nothing if the first group is not a MamVirtualMachineGroup. The IsRunning
            // assignment below also re-raises the start and stop checks.
            var group = Groups.FirstOrDefault() as MamVirtualMachineGroup;

            if (group == null)
            {
                return;
            }

            IsLocked = group.IsLocked;
            IsRunning = group.IsRunning;
            Price = group.Price;
            GroupStatus = group.Status;
            RunningInstances = group.RunningInstances;
        }

        #endregion

        #region Cleanup

        /// <summary>
        ///     Unsubscribe the view model from any events
        /// </summary>
        public override void UnsubscribeMessages()
        {
            base.UnsubscribeMessages();

            // Disposing the token stops delivery of GroupUpdatedMessage; base.UnsubscribeMessages
            // handles the base class's own subscriptions.
            if (_groupUpdatedMessageToken != null)
            {
                _groupUpdatedMessageToken.Dispose();
            }
        }

        #endregion

        #region Event Handling

        protected override void OnGroupPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Per-property version of UpdatePublicProperties. Property names are matched as
            // literal strings, so renaming a group property silently stops that value updating.
            // Unknown names, and senders that are not MamVirtualMachineGroup, are ignored.
            var group = sender as MamVirtualMachineGroup;

            if (group == null)
            {
                return;
            }

            switch (e.PropertyName)
            {
                case "IsLocked":
                    IsLocked = group.IsLocked;
                    break;
                case "IsRunning":
                    IsRunning = group.IsRunning;
                    break;
                case "Price":
                    Price = group.Price;
                    break;
                case "Status":
                    GroupStatus = group.Status;
                    break;
                case "RunningInstances":
                    RunningInstances = group.RunningInstances;
                    break;
            }
        }
        #endregion
    }
}
