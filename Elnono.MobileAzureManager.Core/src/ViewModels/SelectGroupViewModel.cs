/*
 * Lets the user pick a custom group for one virtual machine or for a batch of them, on top of the
 * group list that the base view model loads. Initialization reads the navigation bundle. If a
 * "uniqKeys" entry is present, it switches to multi-VM mode and loads every VM of every cloud
 * service in the loaded subscriptions. Otherwise it builds one VM from four required entries and
 * reloads it through the data service. The commands select an existing group, save a new group and
 * then assign it, or cancel. A confirmed assignment or removal is stored and then the view closes.
 * Whether _uniqKeys is null is the shared state that routes every assignment to the single-VM or
 * multi-VM flow.
 */
namespace Elnono.MobileAzureManager.Core.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using AppFactory.Framework.Core;
    using AppFactory.Framework.Mvvm;
    using Cirrious.MvvmCross.Plugins.Messenger;
    using Cirrious.MvvmCross.ViewModels;
    using Elnono.MobileAzureManager.Core.Models;
    using Elnono.MobileAzureManager.Core.Resources;
    using Elnono.MobileAzureManager.Core.Services;

    public class SelectGroupViewModel : GroupsViewModel
    {
        /// <summary>
        /// Backs CurrentGroupTag: the VM's tag in single-VM mode, and set to empty in multi-VM
        /// mode.
        /// </summary>
        private string _currentGroupTag;

        /// <summary>
        /// In multi-VM mode this is a placeholder whose only set field is a display label, not a
        /// real machine.
        /// </summary>
        private VirtualMachine _virtualMachine;

        /// <summary>
        /// Filled only in multi-VM mode, with the VMs of all cloud services; it is the lookup table
        /// for GetVirtualMachineByUniqKey.
        /// </summary>
        private List<VirtualMachine> _virtualMachines;

        /// <summary>
        /// Null in single-VM mode. Any non-null list, even an empty one (for example from a
        /// "uniqKeys" value of ";;"), selects the multi-VM dialogs.
        /// </summary>
        private IList<string> _uniqKeys; // if there are more than one VM...

        public SelectGroupViewModel(
            IDataService dataService,
            IExtendedPurchaseService purchaseService,
            IMvxMessenger messenger,
            IAzurePriceService azurePriceService)
            : base(dataService, purchaseService, messenger, azurePriceService)
        {
            this.SelectGroupCommand = new InvokerCommandAsync<SelectableGroupCollection<string, VirtualMachine>.Group>(this.SelectGroupAsync);
            this.CancelSelectionCommand = new InvokerCommandAsync(this.CancelSelectionAsync);
            this.SaveNewGroupAndSelectGroupCommand = new InvokerCommandAsync(this.SaveGroupAndSelectGroupAsync);
        }

        public InvokerCommandAsync<SelectableGroupCollection<string, VirtualMachine>.Group> SelectGroupCommand { get; set; }

        public InvokerCommandAsync CancelSelectionCommand { get; set; }

        public InvokerCommandAsync SaveNewGroupAndSelectGroupCommand { get; set; }

        public VirtualMachine VirtualMachine
        {
            get
            {
                return this._virtualMachine;
            }

            set
            {
                this._virtualMachine = value;
                this.RaisePropertyChanged(() => this.VirtualMachine);
            }
        }

        public string CurrentGroupTag
        {
            get
            {
                return this._currentGroupTag;
            }

            set
            {
                this._currentGroupTag = value;
                this.RaisePropertyChanged(() => this.CurrentGroupTag);
            }
        }

        /// <summary>
        /// SaveNewGroupAsync comes from the base class. If it returns false, nothing else happens.
        /// If it returns true, a bare Group whose only value is NewGroupTag as its key goes through
        /// the assignment flow with showNewGroupDialog true, so a notice about the new group can
        /// follow the save.
        /// </summary>
        private async Task SaveGroupAndSelectGroupAsync()
        {
            var result = await this.SaveNewGroupAsync();
            if (result)
            {
                var g = new SelectableGroupCollection<string, VirtualMachine>.Group();
                g.Key = this.NewGroupTag;

                // if there are more than 2 VMs, ask if all VMs must change group
                await this.GroupAssignmentDialog(g, true);
            }
        }

        /// <summary>
        /// A null group is ignored. Picking the group the VM already has means removing it from
        /// that group rather than reassigning it.
        /// </summary>
        private async Task SelectGroupAsync(SelectableGroupCollection<string, VirtualMachine>.Group group)
        {
            if (group != null)
            {
                // the current group, unassign VM
                if (group.Key == this.CurrentGroupTag)
                {
                    // Ask (list VMs)
                    await this.GroupUnassignmentDialog();
                }
                else
                {
                    // if there are more than 2 VMs, ask if all VMs must change group
                    await this.GroupAssignmentDialog(group, false);
                }
            }
        }

        /// <summary>
        /// After the base reload, the group whose key equals CurrentGroupTag is highlighted; when
        /// no key matches, FirstOrDefault gives null and the selection is cleared.
        /// </summary>
        protected override async Task RefreshItemsAsync(bool forceRefresh)
        {
            await base.RefreshItemsAsync(forceRefresh);
            if (!string.IsNullOrEmpty(this.CurrentGroupTag) && this.Groups != null)
            {
                var g = this.Groups.FirstOrDefault(x => x.Key == this.CurrentGroupTag);
                this.Groups.SelectedItem = g;
            }
        }

        private async Task GroupUnassignmentDialog()
        {
            var title = CoreStrings.UserMessage_GroupSelectionRemoveVMFromGroup_Title;
            var message = CoreStrings.UserMessage_GroupSelectionRemoveVMFromGroup_Message;
            var btnYes = CoreStrings.UserMessage_GroupSelectionRemoveVMFromGroup_Command_Yes;
            var btnNo = CoreStrings.Global_NoCancel;
            var unassignGroup = false;

            // The callback copies the user's answer into unassignGroup and returns a completed
            // task. The flag is read only after the awaited dialog, so the removal and the close
            // happen only when that answer is yes.
            await Dalveno.MessageDialog.ShowConfirmDialogAsync(title, string.Format(message, this.VirtualMachine.RoleInstanceName), btnYes, btnNo, (m) => { unassignGroup = m; return Task.FromResult<Task>(null); });
            if (unassignGroup)
            {
                await this.DataService.RemoveFromGroup(this.VirtualMachine);
                await this.CloseAsync();
            }
        }

        /// <summary>
        /// The mode is decided only by _uniqKeys having been set during initialization, not by the
        /// group that was passed in.
        /// </summary>
        private async Task GroupAssignmentDialog(SelectableGroupCollection<string, VirtualMachine>.Group group, bool showNewGroupDialog)
        {
            if (this._uniqKeys != null)
            {
                // Multi VMs
                await this.AssignMultipleVmsToGroupDialog(group, showNewGroupDialog);
            }
            else
            {
                // Single VM
                await this.AssignSingleVmToGroupDialog(group, showNewGroupDialog);
            }
        }

        private async Task AssignSingleVmToGroupDialog(SelectableGroupCollection<string, VirtualMachine>.Group group, bool showNewGroupDialog)
        {
            var message = string.Empty;
            var title = string.Empty;

            var assignToGroup = false;

            // VM has already a Group
            if (!string.IsNullOrEmpty(this.VirtualMachine.CustomGroupTag))
            {
                // With CurrentGroupTag "Test", VM "web_0" and group "Prod", the three-argument
                // singular message names all three. With an empty CurrentGroupTag, the
                // two-argument ungrouped message names only the VM and "Prod".
                message = !string.IsNullOrEmpty(this.CurrentGroupTag) ? string.Format(CoreStrings.UserMessage_GroupSelectionAssignGroupedVMsToGroup_Message_Singular, this.VirtualMachine.RoleInstanceName, group.Key, this.CurrentGroupTag) : string.Format(CoreStrings.UserMessage_GroupSelectionAssignUngroupedVMToGroup_Message, this.VirtualMachine.RoleInstanceName, group.Key);

                // Besides storing the answer, the callback clears showNewGroupDialog, so once this
                // confirmation has been shown the new-group notice below is skipped.
                await Dalveno.MessageDialog.ShowConfirmDialogAsync(CoreStrings.UserMessage_GroupSelectionAssignGroupedVMsToGroup_Title, string.Format(message, this.VirtualMachine.RoleInstanceName), CoreStrings.UserMessage_GroupSelectionAssignGroupedVMsToGroup_Command_Yes, CoreStrings.Global_NoCancel, (m) => { assignToGroup = m; showNewGroupDialog = false; return Task.FromResult<Task>(null); });
            }
            else
            {
                // A VM that has no group yet is assigned without asking.
                assignToGroup = true;
            }

            if (assignToGroup)
            {
                // The tag is saved before the optional notice and the close, so a failure here
                // leaves the view open.
                await this.DataService.SaveVirtualMachineCustomGroupTag(group.Key, this.VirtualMachine);
                if (showNewGroupDialog)
                {
                    title = CoreStrings.UserMessage_GroupSelectionNewGroup_Title;
                    message = string.Format(CoreStrings.UserMessage_GroupSelectionNewGroupSingleVM_Message, this.NewGroupTag);
                    await Dalveno.MessageDialog.ShowAsync(title, message);
                }

                await this.CloseAsync();
            }
        }

        private async Task AssignMultipleVmsToGroupDialog(SelectableGroupCollection<string, VirtualMachine>.Group group, bool showNewGroupDialog)
        {
            var message = string.Empty;
            var title = string.Empty;

            var assignToGroup = false;

            // Maps each key to a loaded VM and silently drops keys that match none. For keys A;B;C
            // with C not loaded, two VMs remain. Despite its name, the list holds grouped and
            // ungrouped VMs alike.
            var vmsWithGroup = this._uniqKeys.Select(x => this.GetVirtualMachineByUniqKey(x)).Where(vm => vm != null).ToList();

            // A single grouped VM among the selection is enough to ask once for the whole batch;
            // with none grouped, the assignment goes ahead without a prompt.
            var nbVmsWithGroup = vmsWithGroup.Count(vm => !string.IsNullOrEmpty(vm.CustomGroupTag));

            if (nbVmsWithGroup > 0)
            {
                message = string.Format(CoreStrings.UserMessage_GroupSelectionAssignGroupedVMsToGroup_Message_Plural, group.Key);
                await Dalveno.MessageDialog.ShowConfirmDialogAsync(CoreStrings.UserMessage_GroupSelectionAssignGroupedVMsToGroup_Title, message, CoreStrings.UserMessage_GroupSelectionAssignGroupedVMsToGroup_Command_Yes, CoreStrings.Global_NoCancel, (m) => { assignToGroup = m; showNewGroupDialog = false; return Task.FromResult<Task>(null); });
            }
            else
            {
                assignToGroup = true;
            }

            if (assignToGroup)
            {
                // Every found VM gets the new tag in one call, whether or not it already had a
                // group.
                await this.DataService.SaveVirtualMachineCustomGroupTag(group.Key, vmsWithGroup.ToArray());
                if (showNewGroupDialog)
                {
                    title = CoreStrings.UserMessage_GroupSelectionNewGroup_Title;
                    message = string.Format(CoreStrings.UserMessage_GroupSelectionNewGroup_Message, this.NewGroupTag);
                    await Dalveno.MessageDialog.ShowAsync(title, message);
                }

                await this.CloseAsync();
            }
        }

        private async Task CancelSelectionAsync()
        {
            await this.CloseAsync();
        }

        /// <summary>
        /// Only the presence of the "uniqKeys" entry is checked; its value is parsed later.
        /// </summary>
        protected override async Task InitializeAsync(IMvxBundle parameters)
        {
            if (parameters.Data.TryGetValue("uniqKeys", out var uniqKeys))
            {
                // load for multiple VMs
                await this.InitializeGroupSelectionForMultipleVm(parameters, uniqKeys);
            }
            else
            {
                // load for single VM
                await this.InitializeGroupSelectionForSingleVm(parameters);
            }
        }

        private async Task InitializeGroupSelectionForSingleVm(IMvxBundle parameters)
        {
            string subscriptionId;
            string cloudServiceName;
            string roleInstanceName;
            string customGroupTag;

            // Each of the four entries must exist or an ArgumentNullException is thrown. A present
            // but empty value passes, so currentGroupTag may be empty.
            if (!parameters.Data.TryGetValue("subscriptionId", out subscriptionId)) throw new ArgumentNullException("subscriptionId is null or empty");
            if (!parameters.Data.TryGetValue("cloudServiceName", out cloudServiceName)) throw new ArgumentNullException("CloudServiceName is null or empty");
            if (!parameters.Data.TryGetValue("roleInstanceName", out roleInstanceName)) throw new ArgumentNullException("RoleInstanceName is null or empty");
            if (!parameters.Data.TryGetValue("currentGroupTag", out customGroupTag)) throw new ArgumentNullException("customGroupTag is null or empty");

            this.CurrentGroupTag = customGroupTag;
            // This instance only carries the identifying fields; it is replaced by the
            // data-service copy before the base initialization runs.
            this.VirtualMachine = new VirtualMachine { SubsriptionId = subscriptionId, CloudServiceName = cloudServiceName, RoleInstanceName = roleInstanceName, CustomGroupTag = customGroupTag };

            await this.UpdateVirtualMachineSilentAsync(false);
            await base.InitializeAsync(parameters);
        }

        private async Task InitializeGroupSelectionForMultipleVm(IMvxBundle parameters, string uniqKeys)
        {
            this.CurrentGroupTag = string.Empty;

            this._uniqKeys = new List<string>();
            // Splitting "a;;b;" yields "a", "", "b", "", and the filter keeps only "a" and "b".
            // Duplicates are kept.
            var uniqKeyArray = uniqKeys.Split(';');
            foreach (var uniqKey in uniqKeyArray.Where(key => !string.IsNullOrEmpty(key)))
            {
                this._uniqKeys.Add(uniqKey);
            }

            // Subscriptions is read only after the base initialization completes, which the loop
            // below relies on.
            await base.InitializeAsync(parameters);

            this._virtualMachines = new List<VirtualMachine>();
            var vms = from subscription in this.Subscriptions from cloudService in subscription.CloudServices select cloudService;
            foreach (var cloudService in vms)
            {
                // Loaded with force set to false, one cloud service at a time; null or empty
                // results add nothing.
                var virtualMachines = await this.DataService.GetVirtualMachinesAsync(cloudService.SubscriptionId, cloudService.Name, false);
                if (virtualMachines != null && virtualMachines.Count > 0)
                {
                    this._virtualMachines.AddRange(virtualMachines);
                }
            }

            // Gives the view a label to show in place of a single VM name.
            this.VirtualMachine = new VirtualMachine { RoleInstanceName = CoreStrings.View_GroupSelection_Label_MultiVMs };
        }

        private async Task UpdateVirtualMachineSilentAsync(bool force)
        {
            // Replaces the whole VirtualMachine with the result looked up by its subscription,
            // cloud service and role instance names.
            this.VirtualMachine = await this.DataService.GetVirtualMachineAsync(this.VirtualMachine.SubsriptionId, this.VirtualMachine.CloudServiceName, this.VirtualMachine.RoleInstanceName, force);
        }

        private VirtualMachine GetVirtualMachineByUniqKey(string uniqKey)
        {
            // Matches on UniqueKey; the first match wins when keys repeat, and null is returned
            // when none match.
            return this._virtualMachines.FirstOrDefault(v => v.UniqueKey == uniqKey);
        }
    }
}
