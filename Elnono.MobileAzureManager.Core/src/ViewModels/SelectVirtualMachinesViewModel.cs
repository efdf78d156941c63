/*
 * Drives a screen where the user picks virtual machines to assign to one custom group tag passed
 * in at navigation. InitializeAsync reads the tag and a stored ignore-grouped flag, loads unlocked
 * subscriptions, then refreshes the inherited grouped list, whose filtering calls back into
 * DontGroupThisVirtualMachine using both values. Toggling the flag stores it and refreshes again.
 * Confirming gathers the selected machines from every group, warns if any already carry a tag,
 * saves the tag onto all of them and closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Platform;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Plugins.Messenger;
using static Elnono.AppFactory.Framework.Core.Dalveno;
using Elnono.AppFactory.Framework.Mvvm;
using Elnono.MobileAzureManager.Core.Messages;
using Elnono.MobileAzureManager.Core.Models;
using Elnono.MobileAzureManager.Core.Services;
using Elnono.MobileAzureManager.Core.Providers;
using Elnono.MobileAzureManager.Core.Resources;

namespace Elnono.MobileAzureManager.Core.ViewModels
{
    public class SelectVirtualMachinesViewModel : VirtualMachinesViewModel
    {
        private readonly ILocalStorageProvider _localStorageProvider;
        private string _groupTag;
        /// <summary>
        /// Written directly by bool.TryParse during initialization; it is false when the stored
        /// text is missing or unparsable.
        /// </summary>
        private bool _ignoreGrouped;

        public SelectVirtualMachinesViewModel(IDataService dataService, IExtendedPurchaseService purchaseService, IMvxMessenger messenger, IAzurePriceService azurePriceService, ILocalStorageProvider localStorageProvider)
            : base(dataService, purchaseService, messenger, azurePriceService)
        {
            this._localStorageProvider = localStorageProvider;

            ToggleIgnoreGroupedCommand = new InvokerCommandAsync(ToggleIgnoreGroupedAsync);
            // Enabled only while there are groups and no load is in progress. It is re-evaluated
            // through CommandsCanExecuteChanged.
            ConfirmSelectionCommand = new InvokerCommandAsync(ConfirmSelectionAsync, () => AreGroupsNotEmpty && Groups.SelectedItems.Count >= 0 && Status != ViewModelStatus.Loading);
            AbortSelectionCommand = new InvokerCommandAsync(AbortSelectionAsync);
        }

        #region Commands
        public ICommand ToggleIgnoreGroupedCommand { get; set; }

        public InvokerCommandAsync ConfirmSelectionCommand { get; set; }

        public ICommand AbortSelectionCommand { get; set; }
        #endregion

        #region Parent class method overrides
        protected override void CommandsCanExecuteChanged()
        {
            base.CommandsCanExecuteChanged();

            // The confirm predicate depends on Status and Groups, so it is re-checked whenever the
            // base signals a change.
            ConfirmSelectionCommand.RaiseCanExecuteChanged();
        }

        public bool IgnoreGrouped
        {
            get
            {
                return this._ignoreGrouped;
            }

            set
            {
                this._ignoreGrouped = value;
                RaisePropertyChanged(() => IgnoreGrouped);
            }
        }

        public string GroupTag
        {
            get
            {
                return this._groupTag;
            }

            set
            {
                this._groupTag = value;
                RaisePropertyChanged(() => GroupTag);
            }
        }
        #endregion

        #region Protected and private members
        private async Task ToggleIgnoreGroupedAsync()
        {
            IgnoreGrouped = !IgnoreGrouped;
            // Stored as bool.ToString() text, which InitializeAsync parses back with
            // bool.TryParse.
            _localStorageProvider.SaveIgnoreGrouped(IgnoreGrouped.ToString());
            // The refresh is needed because the filter reads the flag only when items are rebuilt.
            await RefreshItemsAsync();
        }

        private async Task AbortSelectionAsync()
        {
            await CloseAsync();
        }

        private async Task ConfirmSelectionAsync()
        {
            List<VirtualMachine> selectedVms = new List<VirtualMachine>();

            // Counts selected machines whose existing tag the save would overwrite.
            int modifiedVmGroupCount = 0;

            foreach (var group in Groups)
            {
                foreach (var vm in group.SelectedItems)
                {
                    selectedVms.Add(vm);

                    if (!String.IsNullOrEmpty(vm.CustomGroupTag))
                        modifiedVmGroupCount++;
                }
            }

            // With nothing selected, a message is shown and the screen stays open without saving.
            if (selectedVms.Count < 1)
            {
                await MessageDialog.ShowAsync(CoreStrings.UserMessage_VMSelectionCantSelectNone_Message);
                return;
            }

            if (modifiedVmGroupCount > 0)
            {
                // Stays false if the dialog callback is never invoked, so saving then stops.
                bool willUserContinue = false;
                await MessageDialog.ShowConfirmDialogAsync(CoreStrings.UserMessage_VMSelectionOverwriteGroups_Title, CoreStrings.UserMessage_VMSelectionOverwriteGroups_Message, CoreStrings.UserMessage_VMSelectionOverwriteGroups_Command_Yes, CoreStrings.Global_NoCancel, (m) =>
                {
                    willUserContinue = m; return Task.FromResult<Task>(null);
                });

                if (!willUserContinue)
                    return;
            }

            // After confirmation, every selected machine gets GroupTag, including machines that
            // had another tag.
            await DataService.SaveVirtualMachineCustomGroupTag(GroupTag, selectedVms.ToArray());
            await CloseAsync();
        }

        /// <summary>
        /// Returns true for machines to leave out. With the flag on, any machine that already has a
        /// tag is left out. Otherwise only machines already in this group are left out. Example
        /// with GroupTag "A": a machine tagged "A" gives true either way, and one tagged "B" gives
        /// true only with the flag on.
        /// </summary>
        protected override bool DontGroupThisVirtualMachine(VirtualMachine virtualMachine)
        {
            if (_ignoreGrouped)
                return !String.IsNullOrEmpty(virtualMachine.CustomGroupTag);
            else
                return GroupTag == virtualMachine.CustomGroupTag;
        }
        #endregion

        #region Navigation methods
        protected async override Task InitializeAsync(IMvxBundle parameters)
        {
            string groupTag;
            // A missing groupTag parameter stops initialization with an ArgumentException before
            // anything loads.
            if (!parameters.Data.TryGetValue("groupTag", out groupTag))
                throw new ArgumentException("groupKey");

            GroupTag = groupTag;
            // GroupTag and the flag are set before the first refresh because the filter reads
            // both. The next line goes through the property to raise change notification.
            bool.TryParse(_localStorageProvider.LoadIgnoreGrouped(), out _ignoreGrouped);
            IgnoreGrouped = _ignoreGrouped;

            InitializeGroupedBy();
            SelectionMode = true;
            EnforceSelectionMode = true; // to prevent the user from manualy changing the property at run time

            var all = await DataService.GetUnlockedSubscriptionsAsync(false);
            Subscriptions = all;

            // Periodic updates start only after this first refresh completes.
            await RefreshItemsAsync();

            StartPeriodicUpdate();
        }

        protected async override Task RefreshItemsAsync(bool forceRefresh = false)
        {
            await base.RefreshItemsAsync(forceRefresh);

            // Reapplied after every base refresh, so selection mode holds whatever state the base
            // leaves.
            SelectionMode = true;
        }
        #endregion
    }
}
