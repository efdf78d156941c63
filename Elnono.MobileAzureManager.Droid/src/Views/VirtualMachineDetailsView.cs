/*
 * Android activity that shows one virtual machine's details and custom fields, bound to a
 * VirtualMachineDetailsViewModel. OnCreate sets up the layout and styles the custom-fields editor.
 * OnPostCreate then creates bindings against those views. Menu choices, editor Done/Enter and the
 * back key are turned into view-model commands. The two delete menu items are enabled only while
 * the machine's status is one of the stopped states.
 */
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Elnono.AppFactory.Framework.Droid.Extensions;
using Cirrious.MvvmCross.Binding.BindingContext;
using Elnono.AppFactory.Framework.Mvvm;
using Elnono.MobileAzureManager.Core.Models;
using Elnono.MobileAzureManager.Core.ViewModels;
using Elnono.MobileAzureManager.Droid.Activities;
using Elnono.MobileAzureManager.Droid.Common;

namespace Elnono.MobileAzureManager.Droid.Views
{
    [Activity]
    public class VirtualMachineDetailsView : MamActivity
    {
        /// <summary>
        /// Kept so the status trigger can toggle them later; both stay null until CreateCustomMenu
        /// inflates the menu.
        /// </summary>
        private IMenuItem _deleteVmKeppDiskItem;
        private IMenuItem _deleteVmDeleteDisksItem;

        private ListView _endpointsListView;
        private EditText _editText;

        /// <summary>
        /// Hides the base property with a typed view; it yields null if the base view model is of
        /// another type.
        /// </summary>
        public new VirtualMachineDetailsViewModel ViewModel
        {
            get { return base.ViewModel as VirtualMachineDetailsViewModel; }
            set { base.ViewModel = value; }
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            this.SetContentView(Resource.Layout.VirtualMachineDetails_View);
            // Starts blank; the VirtualMachine trigger later sets the role instance name as title.
            Title = string.Empty;

            _endpointsListView = FindViewById<ListView>(Resource.Id.EndpointsListView);
            _editText = FindViewById<EditText>(Resource.Id.EditText);
            // Tints the editor background with the app's blue while keeping its shape (SrcAtop).
            _editText.Background.SetColorFilter(this.Resources.GetColor(Resource.Color.xamBlue), PorterDuff.Mode.SrcAtop);
            // Disabling horizontal scrolling makes long text wrap, shown in up to five lines.
            _editText.SetHorizontallyScrolling(false);
            _editText.SetMaxLines(5);
        }

        protected override void CreateCustomMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.VirtualMachineDetails_Menu, menu);
            _deleteVmKeppDiskItem = menu.FindItem(Resource.Id.DeleteVmKeepDisk);
            _deleteVmDeleteDisksItem = menu.FindItem(Resource.Id.DeleteVmAndDisks);
            // The status trigger may have run before the menu existed.
            if (ViewModel != null && ViewModel.VirtualMachine != null)
                EnableDeleteItems(ViewModel.VirtualMachine.VirtualMachineStatus);
        }

        protected override void OnStart()
        {
            base.OnStart();

            // Both the attach and the matching detach action go to Events, so the handler can be
            // removed by the same helper that added it.
            Events.Subscribe(() => { _editText.EditorAction += EditTextOnKeyDown; }, () => { _editText.EditorAction -= EditTextOnKeyDown; });
        }

        private void EditTextOnKeyDown(object sender, TextView.EditorActionEventArgs e)
        {
            // Saves on the keyboard's Done action or on a hardware Enter key event, then returns
            // without marking the event unhandled.
            if (e.ActionId == ImeAction.Done
                || (e.Event != null && e.Event.KeyCode == Keycode.Enter && ViewModel != null))
            {
                ViewModel.SaveMachineCustomFieldsCommand.Execute(null);
                return;
            }

            // Any other editor action is left unhandled so the default editor behaviour applies.
            e.Handled = false;
        }

        protected override void OnPostCreate(Bundle savedInstanceState)
        {
            base.OnPostCreate(savedInstanceState);
            // Runs after OnCreate so the list and editor fields are already assigned when triggers
            // fire.
            CreateBindings();
        }

        public override void OnBackPressed()
        {
            // In edit mode the first back press cancels editing instead of closing the activity.
            if (ViewModel.IsInEditMode)
            {
                ViewModel.CancelEditingCommand.Execute(null);
                return;
            }

            base.OnBackPressed();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.Group:
                    ViewModel.ShowGroupSelectionCommand.Execute(null);
                    break;
                case Resource.Id.EditCustomFields:
                    ViewModel.EditMachineCustomFieldsCommand.Execute(null);
                    break;
                case Resource.Id.DeleteVmKeepDisk:
                    ((InvokerCommandAsync<bool>)ViewModel.DeleteCommand).Execute(false);
                    break;
                case Resource.Id.DeleteVmAndDisks:
                    ((InvokerCommandAsync<bool>)ViewModel.DeleteCommand).Execute(true);
                    break;
            }
            // Even after a handled item, the result comes from the base implementation.
            return base.OnOptionsItemSelected(item);
        }

        private void CreateBindings()
        {
            var set = this.CreateBindingSet<VirtualMachineDetailsView, VirtualMachineDetailsViewModel>();

            // Re-evaluates the delete items whenever the machine status changes.
            set.BindTrigger(vm => vm.VirtualMachine.VirtualMachineStatus, EnableDeleteItems);

            set.BindTrigger(vm => vm.VirtualMachine,
                virtualMachine =>
                {
                    if (_endpointsListView != null)
                    {
                        _endpointsListView.Expand();
                    }
                    // The title changes only for a non-empty name that differs from the current
                    // one.
                    if (!string.IsNullOrEmpty(virtualMachine.RoleInstanceName)
                        && Title != virtualMachine.RoleInstanceName)
                    {
                        Title = virtualMachine.RoleInstanceName;
                    }
                });

            set.Apply();
        }

        private void EnableDeleteItems(VirtualMachineStatus status)
        {
            // For example, Stoped or StopedDeallocated enables both items; any other status
            // disables them. A null item is skipped.
            var enabled = status == VirtualMachineStatus.Stoped || status == VirtualMachineStatus.StopedDeallocated;
            if (_deleteVmKeppDiskItem != null)
            {
                _deleteVmKeppDiskItem.SetEnabled(enabled);
            }
            if (_deleteVmDeleteDisksItem != null)
            {
                _deleteVmDeleteDisksItem.SetEnabled(enabled);
            }
        }
    }
}
