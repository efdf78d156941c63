/*
 * Screen for choosing or creating a group, built on the EditEntryView layout. Its text field and
 * save button run SelectGroupViewModel's save-and-select command, and an add-group menu item runs
 * the create command. While GroupingStatus is NewGroupingOpen, the add item is disabled and Back
 * cancels the new group instead of leaving. Pressing Done or Enter in the editor also saves,
 * through a handler attached in OnStart. The title shows the current group tag when one is set.
 */
using Android.App;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Cirrious.MvvmCross.Binding.BindingContext;
using Elnono.AppFactory.Framework.Droid.Extensions;
using Elnono.MobileAzureManager.Core.Models;
using Elnono.MobileAzureManager.Core.ViewModels;
using Elnono.MobileAzureManager.Droid.Activities;

namespace Elnono.MobileAzureManager.Droid.Views
{
    [Activity]
    public class SelectGroupView : MamActivity
    {
        private EditText _editText;
        private IMenuItem _addGroupItem;
        private Button _newGroupAcceptButton;

        /// <summary>
        /// Yields null when DataContext is not a SelectGroupViewModel; OnOptionsItemSelected and
        /// OnBackPressed use it without checking.
        /// </summary>
        public new SelectGroupViewModel ViewModel
        {
            get { return DataContext as SelectGroupViewModel; }
        }

        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.EditEntryView);

            _editText = FindView<EditText>(Resource.Id.editTextValue);
            // Tints the field's background in the complementary colour; SrcAtop keeps the
            // drawable's own shape and alpha.
            _editText.Background.SetColorFilter(Resources.GetColor(Resource.Color.complementary), Android.Graphics.PorterDuff.Mode.SrcAtop);
            _newGroupAcceptButton = FindView<Button>(Resource.Id.buttonSave);
        }

        protected override void OnPostCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnPostCreate(savedInstanceState);

            CreateBindings();
        }

        protected override void OnStart()
        {
            base.OnStart();
            // Passes both an attach and a matching detach action for the editor-action handler.
            Events.Subscribe(
                () => _editText.EditorAction += EditTextOnKeyDown,
                () => _editText.EditorAction -= EditTextOnKeyDown);
        }

        protected override void CreateCustomMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.SelectGroupMenu, menu);
            // Kept so later status changes can enable or disable it. The current status is applied
            // at once when a view model already exists.
            _addGroupItem = menu.FindItem(Resource.Id.menu_addGroup);

            if (ViewModel != null)
                EnableAddGroupButton(ViewModel.GroupingStatus);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.menu_addGroup:
                    ViewModel.CreateNewGroupCommand.Execute(null);
                    break;
            }
            // The base handler still runs after the add command.
            return base.OnOptionsItemSelected(item);
        }

        private void EditTextOnKeyDown(object sender, TextView.EditorActionEventArgs editorActionEventArgs)
        {
            // Done always saves, while a key event with Enter saves only if a view model exists.
            // For example, a hardware Enter arriving with an unspecified action id still saves.
            // Every other action sets Handled to false so the editor's default handling continues.
            if (editorActionEventArgs.ActionId == ImeAction.Done || (editorActionEventArgs.Event != null && editorActionEventArgs.Event.KeyCode == Android.Views.Keycode.Enter && ViewModel != null))
            {
                ViewModel.SaveNewGroupAndSelectGroupCommand.Execute(null);
            }
            else
            {
                editorActionEventArgs.Handled = false;
            }
        }

        private void CreateBindings()
        {
            var set = this.CreateBindingSet<SelectGroupView, SelectGroupViewModel>();

            set.Bind(_newGroupAcceptButton).To(vm => vm.SaveNewGroupAndSelectGroupCommand);
            set.BindTrigger<SelectGroupView, SelectGroupViewModel, GroupsViewModelStatus>(vm => vm.GroupingStatus, EnableAddGroupButton, false);

            set.Apply();
        }

        private void EnableAddGroupButton(GroupsViewModelStatus status)
        {
            // Only NewGroupingOpen disables the add item; every other status enables it.
            switch (status)
            {
                case GroupsViewModelStatus.NewGroupingOpen:
                    _addGroupItem.SetEnabled(false);
                    break;
                default:
                    _addGroupItem.SetEnabled(true);
                    break;
            }
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            if (ViewModel != null)
            {
                // A null or empty tag falls back to the Cloud_Services string; otherwise the tag
                // itself becomes the title.
                Title = string.IsNullOrEmpty(ViewModel.CurrentGroupTag) ? GetString(Resource.String.Cloud_Services) : ViewModel.CurrentGroupTag;
            }
        }

        public override void OnBackPressed()
        {
            // While a new group is being entered, the first Back cancels it and keeps the screen;
            // a later Back leaves normally.
            if (ViewModel.GroupingStatus == GroupsViewModelStatus.NewGroupingOpen)
            {
                ViewModel.CancelNewGroupCommand.Execute(null);
            }
            else
            {
                base.OnBackPressed();
            }
        }
    }
}
