/*
 * View model for one virtual machine's details page. InitializeAsync reads three navigation keys,
 * sets a placeholder machine holding only those keys, and then replaces it with the machine loaded
 * from the data service, priced if it is started. Commands edit, cancel and save Description
 * against that machine, open group selection, and confirm and run deletion. A messenger
 * subscription made in the constructor copies status, description and group tag from update
 * messages into the shown machine until UnsubscribeMessages disposes the token.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Mvvm;
using Elnono.MobileAzureManager.Core.Messages;
using Elnono.MobileAzureManager.Core.Models;
using Elnono.MobileAzureManager.Core.Resources;
using Elnono.MobileAzureManager.Core.Services;

namespace Elnono.MobileAzureManager.Core.ViewModels
{
    // The page of one virtual machine: shows it, edits its description, opens the group
    // selection and deletes it, keeping its disks or with them.
    public class VirtualMachineDetailsViewModel : MamViewModel
    {
        private readonly IAzurePriceService _priceService;
        /// <summary>
        /// Held so that UnsubscribeMessages can dispose the subscription.
        /// </summary>
        private MvxSubscriptionToken _vmUpdatedMessageToken;
        private VirtualMachine _virtualMachine;
        private bool _isInEditMode;
        private string _description;

        public VirtualMachineDetailsViewModel(IDataService dataService, IExtendedPurchaseService purchaseService, IMvxMessenger messenger, IAzurePriceService azurePriceService)
            : base(dataService, purchaseService, messenger)
        {
            _priceService = azurePriceService;
            // The can-execute checks read VirtualMachine, so these commands are disabled until a
            // machine is set.
            EditMachineCustomFieldsCommand = new InvokerCommand(EditMachineCustomFields, () => VirtualMachine != null);
            // Cancel discards the edited text by reloading Description from the machine.
            CancelEditingCommand = new InvokerCommand(() => { Description = VirtualMachine.Description; IsInEditMode = false; });
            SaveMachineCustomFieldsCommand = new InvokerCommandAsync(SaveMachineCustomFieldsAsync);
            ShowGroupSelectionCommand = new ProInvokerCommandAsync(ShowGroupSelectionAsync, () => VirtualMachine != null);
            // The view passes true for "delete with disks"; ConfirmDeleteAsync takes keepHarddisks.
            DeleteCommand = new ProInvokerCommandAsync<bool>(withDisks => ConfirmDeleteAsync(!withDisks), keepHarddisks => VirtualMachine != null);
            // The handler moves its changes to the main thread itself.
            _vmUpdatedMessageToken = messenger.Subscribe<VirtualMachineUpdatedMessage>(OnVirtualMachineUpdated);
        }

        public InvokerCommand EditMachineCustomFieldsCommand { get; private set; }

        public InvokerCommand CancelEditingCommand { get; private set; }

        public InvokerCommandAsync SaveMachineCustomFieldsCommand { get; private set; }

        public ProInvokerCommandAsync ShowGroupSelectionCommand { get; private set; }

        public ProInvokerCommandAsync<bool> DeleteCommand { get; private set; }

        public VirtualMachine VirtualMachine
        {
            get { return _virtualMachine; }
            set
            {
                // There is no equality check, so assigning the same instance still raises
                // PropertyChanged.
                _virtualMachine = value;
                RaisePropertyChanged(() => VirtualMachine);
            }
        }

        public bool IsInEditMode
        {
            get { return _isInEditMode; }
            set
            {
                _isInEditMode = value;
                RaisePropertyChanged(() => IsInEditMode);
            }
        }

        // The description shown and edited; it reaches the machine only on save.
        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                RaisePropertyChanged(() => Description);
            }
        }

        protected override async Task InitializeAsync(IMvxBundle parameters)
        {
            string subscriptionId, cloudServiceName, roleInstanceName;
            // Each of the three keys must be present in the bundle, or ArgumentException is thrown
            // before any loading.
            if (!parameters.Data.TryGetValue("subscriptionId", out subscriptionId))
                throw new ArgumentException("subscriptionId is null or empty");
            if (!parameters.Data.TryGetValue("cloudServiceName", out cloudServiceName))
                throw new ArgumentException("cloudServiceName is null or empty");
            if (!parameters.Data.TryGetValue("roleInstanceName", out roleInstanceName))
                throw new ArgumentException("roleInstanceName is null or empty");

            // The placeholder keeps VirtualMachine non-null while loading and also if the load
            // returns null, so the identifiers stay available to the commands.
            VirtualMachine = new VirtualMachine { SubsriptionId = Unescape(subscriptionId), CloudServiceName = Unescape(cloudServiceName), RoleInstanceName = Unescape(roleInstanceName) };
            var virtualMachine = await DataService.GetVirtualMachineAsync(VirtualMachine.SubsriptionId, VirtualMachine.CloudServiceName, VirtualMachine.RoleInstanceName);
            // The placeholder stays and Description stays unset when no machine is found.
            if (virtualMachine == null)
                return;
            // Only started machines get a price; the language is the current culture's two-letter
            // code, e.g. "de" for de-DE.
            if (virtualMachine.PowerStatus == PowerStatus.Started)
                virtualMachine.Price = _priceService.GetPrice(virtualMachine, CultureInfo.CurrentCulture.TwoLetterISOLanguageName);
            VirtualMachine = virtualMachine;
            Description = virtualMachine.Description;
        }

        private void EditMachineCustomFields()
        {
            // Editing always starts from the saved description, dropping any earlier unsaved text.
            Description = VirtualMachine.Description;
            IsInEditMode = true;
        }

        private async Task SaveMachineCustomFieldsAsync()
        {
            // The model is changed before saving; if SaveNewDescription throws, the machine
            // already holds the new text and edit mode stays on.
            VirtualMachine.Description = Description;
            await DataService.SaveNewDescription(VirtualMachine);
            IsInEditMode = false;
        }

        private async Task ShowGroupSelectionAsync()
        {
            // The anonymous object's property names become the navigation parameters for the group
            // selection page.
            await ShowViewModelAsync<SelectGroupViewModel>(new { subscriptionId = VirtualMachine.SubsriptionId, cloudServiceName = VirtualMachine.CloudServiceName, roleInstanceName = VirtualMachine.RoleInstanceName, currentGroupTag = VirtualMachine.CustomGroupTag });
        }

        private async Task ConfirmDeleteAsync(bool keepHarddisks)
        {
            // Example: the singular confirmation text, a blank line, then either the keep-disks or
            // the delete-disks sentence.
            var message = string.Format("{0}{1}{1}{2}", CoreStrings.UserMessage_DeleteVMConfirmation_Message_Singular, Environment.NewLine,
                keepHarddisks ? CoreStrings.UserMessage_DeleteVMConfirmation_Message_VHDKeep : CoreStrings.UserMessage_DeleteVMConfirmation_Message_VHDDeletion);
            // The dialog callback sets this flag; if the callback is never invoked, the flag stays
            // false and nothing is deleted.
            var delete = false;
            await Dalveno.MessageDialog.ShowConfirmDialogAsync(CoreStrings.UserMessage_DeleteVMConfirmation_Title, message, CoreStrings.Global_Ok, CoreStrings.Global_Cancel,
                confirmed => { delete = confirmed; return Task.FromResult<Task>(null); });
            if (!delete)
                return;

            // The success message and closing happen only after the delete completes; if it
            // throws, the page stays open.
            await DataService.DeleteVirtualMachineAsync(keepHarddisks, VirtualMachine);
            await Dalveno.MessageDialog.ShowAsync(CoreStrings.UserMessage_DeleteVMSuccess_Message_Singular);
            await CloseAsync();
        }

        private void OnVirtualMachineUpdated(VirtualMachineUpdatedMessage message)
        {
            var current = VirtualMachine;
            // The machine is matched by UniqueKey; nothing happens when there is no current
            // machine or no matching item.
            var updated = current == null ? null : message.GetItemsCopy().FirstOrDefault(vm => vm.UniqueKey == current.UniqueKey);
            if (updated == null)
                return;
            // Four fields are copied into the shown instance rather than replacing it, so its
            // price and other fields are kept and the VirtualMachine setter is not called.
            InvokeOnMainThread(() =>
            {
                current.PowerStatus = updated.PowerStatus;
                current.InstanceStatus = updated.InstanceStatus;
                // Only the model's Description changes, not the view model's Description, so an
                // edit in progress keeps its text.
                current.Description = updated.Description;
                current.CustomGroupTag = updated.CustomGroupTag;
            });
        }

        public override void UnsubscribeMessages()
        {
            base.UnsubscribeMessages();
            // The token is disposed once and then cleared, so repeated calls do nothing more.
            if (_vmUpdatedMessageToken != null)
                _vmUpdatedMessageToken.Dispose();
            _vmUpdatedMessageToken = null;
        }
    }
}
