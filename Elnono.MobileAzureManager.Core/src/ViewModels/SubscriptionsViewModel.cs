/*
 * Loads the subscription list from the data service and keeps it in one selectable collection, and
 * offers commands to select, add, remove, refresh and unlock subscriptions. A refresh merges
 * fetched subscriptions into that collection by Id instead of replacing it. GroupedSubscriptions
 * groups the collection by the certificate key stored locally for each subscription. The
 * collection's SelectedItemChanged event drives mode switching and whether removing is allowed.
 * Messages about imported or removed certificates and license changes trigger a forced refresh,
 * and Status is set to Busy while a refresh or an unlock is running.
 */
namespace Elnono.MobileAzureManager.Core.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;

    using Cirrious.CrossCore;
    using Cirrious.CrossCore.Plugins;
    using Cirrious.MvvmCross.Plugins.Messenger;
    using Cirrious.MvvmCross.ViewModels;

    using Elnono.AppFactory.Framework.Core;
    using Elnono.AppFactory.Framework.Core.Diagnostics;
    using Elnono.AppFactory.Framework.Mvvm;

    using Elnono.MobileAzureManager.Core.Messages;
    using Elnono.MobileAzureManager.Core.Models;
    using Elnono.MobileAzureManager.Core.PresentationHints;
    using Elnono.MobileAzureManager.Core.Providers;
    using Elnono.MobileAzureManager.Core.Resources;
    using Elnono.MobileAzureManager.Core.Services;

    /// <summary>
    /// Screen model with two modes, Default and Selection; selecting and removing only work in
    /// Selection mode.
    /// </summary>
    public class SubscriptionsViewModel : MultiModeViewModel<SubscriptionsViewModelMode>
    {
        private readonly IPublishSettingsService _publishSettingsService;
        private readonly ILocalStorageProvider _localStorageProvider;

        /// <summary>
        /// Backing field for Subscriptions; the setter moves the SelectedItemChanged handler from
        /// the old collection to the new one.
        /// </summary>
        private SelectableCollection<Subscription> _subscriptions;
        private IGrouping<object, Subscription> _selectedSubscriptionGroup;

        #region Properties

        /// <summary>
        /// Gets or sets the toggle select all command.
        /// </summary>
        public InvokerCommand ToggleSelectAllCommand { get; set; }

        /// <summary>
        /// Gets or sets the QuickSelect command.
        /// </summary>
        public InvokerCommand<Subscription> QuickSelectCommand { get; private set; }

        /// <summary>
        /// Gets or sets the unlock selected command.
        /// </summary>
        public InvokerCommandAsync<IGrouping<string, Subscription>> UnlockSelectedSubscriptionGroupCommand { get; set; }

        /// <summary>
        /// Gets or sets the refresh subscription command.
        /// </summary>
        public InvokerCommandAsync RefreshSubscriptionCommand { get; private set; }

        /// <summary>
        /// Gets or sets the add subscription command.
        /// </summary>
        public ICommand AddSubscriptionCommand { get; private set; }

        /// <summary>
        /// Gets or sets the remove subscriptions command.
        /// </summary>
        public InvokerCommandAsync RemoveSubscriptionsCommand { get; private set; }

        /// <summary>
        /// Gets or sets the subscriptions.
        /// </summary>
        public SelectableCollection<Subscription> Subscriptions
        {
            get
            {
                return this._subscriptions;
            }
            set
            {
                // Remove previously attached SelectedItemChanged
                if (this._subscriptions != null)
                {
                    // Without detaching, selection changes in a discarded collection would still
                    // switch modes and re-evaluate the remove command.
                    this._subscriptions.SelectedItemChanged -= this.Subscriptions_SelectedItemChanged;
                }

                this._subscriptions = value;

                // Attach new SelectedItemChanged
                if (this._subscriptions != null)
                {
                    this._subscriptions.SelectedItemChanged += this.Subscriptions_SelectedItemChanged;
                }

                this.RaisePropertyChanged(() => this.Subscriptions);
                // GroupedSubscriptions is computed from Subscriptions, so bindings to it must be
                // notified whenever the collection is replaced.
                this.RaisePropertyChanged(() => this.GroupedSubscriptions);
            }
        }

        /// <summary>
        /// Read-only access to displayed subscription list.
        /// </summary>
        public IList<IGrouping<string, Subscription>> GroupedSubscriptions
        {
            get
            {
                // Returns a new grouped list on every read and calls the local storage provider
                // once per subscription. Example: group X is fully locked and group Y has one
                // unlocked item; because false sorts before true, Y comes first, and groups with
                // equal lock state are then ordered by key.
                if (this.Subscriptions != null)
                {
                    // Order subscriptions by locked from usage
                    var filteredSubscriptions = this.Subscriptions.GroupBy(s => this._localStorageProvider.LoadCertificateKeyForSubscription(s.Id))
                                                      .OrderBy(g => g.All(s => s.LockedFromUsage))
                                                      .ThenBy(g => g.Key)
                                                      .ToList();
                    return filteredSubscriptions;
                }

                // Null until the first refresh creates the collection.
                return null;
            }
        }

        #endregion

        #region Constructors

        public SubscriptionsViewModel(
            IDataService dataService,
            IExtendedPurchaseService purchaseService,
            IMvxMessenger messenger,
            IPublishSettingsService publishSettingsService,
            ILocalStorageProvider localStorageProvider)
                : base(dataService, purchaseService, messenger)
        {
            this._publishSettingsService = publishSettingsService;
            this._localStorageProvider = localStorageProvider;

            // Adding has no availability check and can run even before the list is loaded.
            this.AddSubscriptionCommand = new InvokerCommandAsync(this.AddSubscriptionAsync);
            // Availability depends on status, mode and selection; see
            // CanExecuteRemoveSubscriptionCommand.
            this.RemoveSubscriptionsCommand = new InvokerCommandAsync(this.RemoveSubscriptions, this.CanExecuteRemoveSubscriptionCommand);
            // Refresh is allowed before the first load (null) or when at least one subscription
            // exists; a loaded but empty list disables it.
            this.RefreshSubscriptionCommand = new InvokerCommandAsync(this.RefreshSubscriptionAsync, () => this.Subscriptions == null || this.Subscriptions.Count > 0);
            // Select-all needs a loaded, non-empty list.
            this.ToggleSelectAllCommand = new InvokerCommand(this.ToggleSelectAll, () => this.Subscriptions != null && this.Subscriptions.Count > 0);
            this.QuickSelectCommand = new InvokerCommand<Subscription>(this.QuickSelect);
            this.UnlockSelectedSubscriptionGroupCommand = new InvokerCommandAsync<IGrouping<string, Subscription>>(this.UnlockSelectedSubscriptionGroupAsync);
        }

        #endregion

        #region QuickSelect Command

        /// <summary>
        /// Toggles one subscription's membership in SelectedItems and first enters Selection mode
        /// if it is not already active. A null argument is ignored, and Subscriptions must already
        /// exist.
        /// </summary>
        private void QuickSelect(Subscription subscription)
        {
            if (subscription == null)
            {
                return;
            }

            if (!this.SelectionMode)
            {
                this.SwitchMode(SubscriptionsViewModelMode.Selection);
            }

            if (this.Subscriptions.SelectedItems.Contains(subscription))
            {
                this.Subscriptions.SelectedItems.Remove(subscription);
            }
            else
            {
                this.Subscriptions.SelectedItems.Add(subscription);
            }
        }

        #endregion

        #region Unlock SelectedGroup Command

        /// <summary>
        /// Makes the passed group the only unlocked one: after confirmation it locks every other
        /// group, unlocks this group, mirrors that locally and asks the app to close.
        /// </summary>
        private async Task UnlockSelectedSubscriptionGroupAsync(IGrouping<string, Subscription> selectedSubscriptionGroup)
        {
            // Ask for confirmation unless the group is already the only one in use
            if (selectedSubscriptionGroup != null && this.Subscriptions.Any(s => s.LockedFromUsage == selectedSubscriptionGroup.Contains(s)))
            {
                // Set by the dialog callback and read once the dialog has been awaited.
                var confirmation = false;

                await Dalveno.MessageDialog.ShowConfirmDialogAsync(
                    CoreStrings.UserMessage_SubscriptionActivateAccount_Title,
                    CoreStrings.UserMessage_SubscriptionActivateAccount_Message,
                    CoreStrings.Global_Ok,
                    CoreStrings.Global_Cancel,
                    isConfirmed =>
                        {
                            if (isConfirmed)
                            {
                                // An event is tracked only on confirmation, because confirmation
                                // always ends by closing the app.
                                Dalveno.Tracker.TrackEvent("ProgrammaticAppExit", "Platform", Dalveno.Platform.Name);
                            }

                            confirmation = isConfirmed;
                            // The callback does no asynchronous work, so it returns an already
                            // completed task.
                            return Task.FromResult((Task)null);
                        });

                if (confirmation)
                {
                    // Store local copy
                    var localSubscriptionGroup = selectedSubscriptionGroup;

                    // Set current "Busy" state
                    this.Status = ViewModelStatus.Busy;

                    // Lock unselected subscriptions
                    var unSelectedSubscriptionIds = new List<string>();
                    // Collects the ids of every group except the passed one, so everything outside
                    // the chosen certificate gets locked.
                    foreach (var groupedSubscription in this.GroupedSubscriptions.Where(groupedSubscription => groupedSubscription != selectedSubscriptionGroup))
                    {
                        unSelectedSubscriptionIds.AddRange(groupedSubscription.Select(s => s.Id));
                    }

                    // Locking runs before unlocking and is not wrapped, so an exception here skips
                    // the unlock and the local update.
                    await this.DataService.LockSubscriptionsAsync(unSelectedSubscriptionIds.ToArray());

                    // Unlock selected subscription (use sandboxing to suppress exceptions)
                    await
                        Invoker.InvokeSafe(
                            async () => await this.DataService.UnlockSubscriptionsAsync(localSubscriptionGroup.Select(s => s.Id).ToArray()));

                    // Update view model
                    foreach (var sub in this.Subscriptions)
                    {
                        // The local flags are set this way whether or not the unlock call
                        // succeeded.
                        sub.LockedFromUsage = !selectedSubscriptionGroup.Contains(sub);
                    }

                    // Close app in order to prevent inconsistent state
                    await Invoker.InvokeSafeAction(() => this.ChangePresentation(new CloseApplicationNavigationHint()));
                }
            }
        }

        #endregion

        #region Remove Command

        /// <summary>
        /// Determine wether remove command is available.
        /// </summary>
        /// <returns>Availability indicator.</returns>
        private bool CanExecuteRemoveSubscriptionCommand()
        {
            // Removing needs no refresh in progress, Selection mode and at least one selected
            // item, because RemoveSubscriptions acts only on SelectedItems.
            return this.Status != ViewModelStatus.Busy && this.CurrentMode == SubscriptionsViewModelMode.Selection && this.Subscriptions != null && this.Subscriptions.Count > 0 && this.Subscriptions.SelectedItems.Count > 0;
        }

        /// <summary>
        /// When the last item is deselected in Selection mode, falls back to Default mode, then
        /// re-evaluates the remove command, which CommandsRaiseCanExecuteChanged does not cover.
        /// </summary>
        private void Subscriptions_SelectedItemChanged(object sender, EventArgs e)
        {
            if (this.CurrentMode == SubscriptionsViewModelMode.Selection && this.Subscriptions.SelectedItems.Count == 0)
            {
                this.SwitchMode(SubscriptionsViewModelMode.Default);
            }

            this.RemoveSubscriptionsCommand.RaiseCanExecuteChanged();
        }
        #endregion

        #region InitializeAsync / OnXxx

        /// <summary>
        /// If the navigation bundle carries Command = "AddSubscription", starts the import flow and
        /// skips loading the list and InitFromBundle. Otherwise it loads the list without forcing a
        /// refresh, suppressing errors, and then applies the bundle.
        /// </summary>
        protected override async Task InitializeAsync(IMvxBundle parameters)
        {
            if (parameters != null
                && parameters.Data.TryGetValue("Command", out string command)
                && command == "AddSubscription")
            {
                await this.AddSubscriptionAsync();
            }
            else
            {
                // Load View
                await Invoker.InvokeSafe(
                    async () =>
                        {
                            await this.RefreshSubscriptionAsync(false);
                        });

                this.InitFromBundle(parameters);
            }
        }

        /// <summary>
        /// Refreshes on the main thread because the refresh changes the collection and raises
        /// property changes that bindings observe; it forces a fresh fetch, then re-evaluates
        /// command availability.
        /// </summary>
        protected override void OnNewCertificateImportedMessageReceived(NewCertificateImportedMessage message)
        {
            Dalveno.Logger.LogVerbose(
                "SubscriptionsViewModel: OnNewCertificateImportedMessageReceived - Message-subscription triggered. Will refresh subscriptions now...");

            this.Dispatcher.RequestMainThreadAction(
                async () =>
                    {
                        await Invoker.InvokeSafe(async () =>
                            {
                                await this.RefreshSubscriptionAsync(true);
                            });

                        this.CommandsRaiseCanExecuteChanged();
                    });
        }

        /// <summary>
        /// Same flow as for an imported certificate: a forced refresh on the main thread with
        /// errors suppressed, then command availability is re-evaluated.
        /// </summary>
        protected override void OnCertificateGotRemovedMessageReceived(CertificateGotRemovedMessage message)
        {
            Dalveno.Logger.LogVerbose(
                "SubscriptionsViewModel: CertificateGotRemovedMessageReceived - Message-subscription triggered. Will refresh subscriptions now...");

            this.Dispatcher.RequestMainThreadAction(async () =>
                {
                    await Invoker.InvokeSafe(async () =>
                        {
                            await this.RefreshSubscriptionAsync(true);
                        });
                    this.CommandsRaiseCanExecuteChanged();
                });
        }

        #endregion

        #region AddSubscription Command

        /// <summary>
        /// Execute import flow.
        /// </summary>
        private async Task AddSubscriptionAsync()
        {
            Dalveno.Logger.LogInformation("{0}.AddSubscriptionAsync", this.GetType().Name);

            // Invoke import
            await this._publishSettingsService.StartNewCertificateImportProcedure();
        }

        #endregion

        #region SelectAll Command

        /// <summary>
        /// Toggle SelectAll.
        /// </summary>
        private void ToggleSelectAll()
        {
            // With a null collection there is nothing to select, and the count comparison below
            // would throw.
            if (this.Subscriptions == null)
            {
                return;
            }
            // Example: 2 of 3 selected selects all; 3 of 3 selected clears the selection.
            if (this.Subscriptions.SelectedItems.Count == this.Subscriptions.Count)
            {
                this.Subscriptions.UnSelectAll();
            }
            else
            {
                this.Subscriptions.SelectAll();
            }
        }

        #endregion

        #region Refresh Subscription Command

        /// <summary>
        /// Refresh subscription.
        /// </summary>
        private async Task RefreshSubscriptionAsync()
        {
            // Entry point for the refresh command; a user-triggered refresh always forces a new
            // fetch.
            await this.RefreshSubscriptionAsync(true);
        }

        /// <summary>
        /// Refresh subscriptions list.
        /// </summary>
        /// <param name="forceRefresh">Refresh indicator.</param>
        private async Task RefreshSubscriptionAsync(bool forceRefresh)
        {
            Dalveno.Logger.LogInformation("{0}.RefreshSubscriptionAsync => forceRefresh={1}", this.GetType().Name, forceRefresh);

            // Set current "Busy" state
            this.Status = ViewModelStatus.Busy;

            // The finally block resets Status even when the fetch throws; the exception still
            // reaches the caller, and callers here wrap it in InvokeSafe.
            try
            {
                // Get subscriptions to populate list
                var subscriptions = await this.DataService.GetSubscriptionsAsync(forceRefresh);

                // Save original list
                var source = subscriptions;

                // Assigning through the property also attaches the SelectedItemChanged handler.
                if (this.Subscriptions == null)
                {
                    // Initialize selectable list
                    this.Subscriptions = new SelectableCollection<Subscription>();
                }

                // Make a copy of the current subscriptions
                var toBeRemovedSubscriptions = new List<Subscription>(this.Subscriptions);
                var toBeAddedSubscriptions = new List<Subscription>();

                foreach (var newSub in source)
                {
                    // If the subscription exists - update info
                    var currentSub =
                        this.Subscriptions.FirstOrDefault(s => s.Id == newSub.Id);

                    // If the subscription is new, add it
                    if (currentSub == null)
                    {
                        toBeAddedSubscriptions.Add(newSub);
                    }
                    else
                    {
                        toBeRemovedSubscriptions.Remove(currentSub);
                        // Only Status, Admin, Name and LockedFromUsage are copied from the fetched
                        // item.
                        currentSub.Status = newSub.Status;
                        currentSub.Admin = newSub.Admin;
                        currentSub.Name = newSub.Name;
                        currentSub.LockedFromUsage = newSub.LockedFromUsage;
                    }
                }

                // Remove all potentially outdated subscriptions
                foreach (var sub in toBeRemovedSubscriptions)
                {
                    // Removal is guarded by a membership check.
                    if (this.Subscriptions.Contains(sub))
                    {
                        this.Subscriptions.Remove(sub);
                    }
                }

                // Add new subscription
                foreach (var sub in toBeAddedSubscriptions)
                {
                    this.Subscriptions.Add(sub);
                }

                // Update for listview
                this.RaisePropertyChanged(() => this.Subscriptions);

                // Refresh grouped subscriptions
                this.RaisePropertyChanged(() => this.GroupedSubscriptions);

                // Refresh commands
                this.CommandsRaiseCanExecuteChanged();
            }
            finally
            {
                // Reset usual "Nothing" state
                this.Status = ViewModelStatus.Nothing;
            }
        }

        /// <summary>
        /// Re-evaluates the commands that depend on list contents; the remove command is
        /// re-evaluated from the selection handler instead.
        /// </summary>
        private void CommandsRaiseCanExecuteChanged()
        {
            // Raise can execute
            this.ToggleSelectAllCommand.RaiseCanExecuteChanged();
            this.RefreshSubscriptionCommand.RaiseCanExecuteChanged();
            this.SwitchModeCommand.RaiseCanExecuteChanged();
        }

        #endregion

        #region Remove Subscriptions Command

        /// <summary>
        /// Remove selected subscriptions.
        /// </summary>
        private async Task RemoveSubscriptions()
        {
            Dalveno.Logger.LogInformation("{0}.RemoveSubscriptions", this.GetType().Name);

            // The plural message is used when more than one subscription is selected.
            if (this.Subscriptions.SelectedItems != null && this.Subscriptions.SelectedItems.Count > 0)
            {
                // Show confirmation message before really executing remove command
                await Dalveno.MessageDialog.ShowConfirmDialogAsync(
                    CoreStrings.UserMessage_DeleteSubscriptionConfirmation_Title,
                    this.Subscriptions.SelectedItems.Count > 1 ? CoreStrings.UserMessage_DeleteSubscriptionConfirmation_Message_Plural : CoreStrings.UserMessage_DeleteSubscriptionConfirmation_Message_Singular,
                    CoreStrings.Global_Ok,
                    CoreStrings.Global_Cancel,
                    this.StartRemoveSubscriptions);
            }
        }

        /// <summary>
        /// Dialog callback; removes the selected subscriptions through the data service only when
        /// the user confirms, and leaves the local collection unchanged here.
        /// </summary>
        private async Task StartRemoveSubscriptions(bool deleteConfirmed)
        {
            if (deleteConfirmed && this.Subscriptions.SelectedItems != null && this.Subscriptions.SelectedItems.Count > 0)
            {
                await this.DataService.RemoveSubscriptionsAsync(this.Subscriptions.SelectedItems.ToArray());
            }
        }
        #endregion

        #region License changed
        /// <summary>
        /// Runs the base handling first, then forces a refresh with errors suppressed, since this
        /// async void handler has no caller to observe exceptions.
        /// </summary>
        protected override async void OnLicenseChangedMessageReceived(LicenseChangedMessage message)
        {
            base.OnLicenseChangedMessageReceived(message);

            await Invoker.InvokeSafe(async () => await this.RefreshSubscriptionAsync(true), null);
        }

        /// <summary>
        /// Determine wether mode switch is available.
        /// </summary>
        /// <returns>Availability indicator.</returns>
        protected override bool CanExecuteSwitchModeCommand(SubscriptionsViewModelMode requestedMode)
        {
            // Selection mode can only be entered from Default with a non-empty list; Default is
            // always allowed, and any other mode value is refused.
            switch (requestedMode)
            {
                case SubscriptionsViewModelMode.Selection:
                    return this.CurrentMode == SubscriptionsViewModelMode.Default && this.Subscriptions != null && this.Subscriptions.Count > 0;

                case SubscriptionsViewModelMode.Default:
                    // Since available modes are binary, we could use "CanSwitch to SubscriptionsViewModelMode.Default" without constraints
                    // => always true
                    return true;
            }

            return false;
        }
        #endregion
    }
}
