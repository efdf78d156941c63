/*
 * An Android screen showing one web site's details, bound to its view model through MvvmCross.
 * OnCreate inflates the layout, caches the host-name list and then builds the bindings. These
 * bindings show or dismiss the full-screen loading dialog as the view model's status changes, and
 * they expand the host-name list when the enabled host names arrive. The delete menu item, the
 * home button and the back key all go to view model commands, so the view model decides whether
 * the screen closes.
 */
using System;
using System.Linq.Expressions;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Elnono.AppFactory.Framework.Droid.Extensions;
using Elnono.MobileAzureManager.Core.ViewModels;
using Android.Widget;
using Cirrious.MvvmCross.Binding.BindingContext;
using Elnono.AppFactory.Framework.Mvvm;
using Elnono.MobileAzureManager.Droid.Common;
using Elnono.MobileAzureManager.Droid.Controls;
using Elnono.MobileAzureManager.Droid.Controls.Adapter;
using Cirrious.MvvmCross.Binding.Droid.Views;
using Cirrious.MvvmCross.Binding.Droid.ViewModel;
using Elnono.MobileAzureManager.Core.Models;
using Elnono.MobileAzureManager.Droid;
using Elnono.MobileAzureManager.Droid.Activities;

namespace Elnono.MobileAzureManager.Droid.Views
{
    [Activity]
    public class WebSiteDetailsView : MultiModeViewActivity
    {
        private IMenuItem _menuItemDelete;
        private ListView _enabledHostNamesListView;

        /// <summary>
        /// Hides the base ViewModel with a typed one. The `as` cast gives null if the data context
        /// is of another type.
        /// </summary>
        public new WebSiteDetailsViewModel ViewModel
        {
            get { return DataContext as WebSiteDetailsViewModel; }
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // set view
            SetContentView(Resource.Layout.WebSiteDetailsActivityView);
            SetTitle(Resource.String.WebSiteDetails);

            // Looked up before CreateBindings, because the host-name trigger reads this field.
            _enabledHostNamesListView = FindViewById<ListView>(Resource.Id.EnabledHostNamesList);


            // Build a binding tree
            CreateBindings();
        }

        MvxFluentBindingDescriptionSet<WebSiteDetailsView, WebSiteDetailsViewModel> _set;

        private void CreateBindings()
        {
            _set = this.CreateBindingSet<WebSiteDetailsView, WebSiteDetailsViewModel>();

            _set.BindTrigger(vm => vm.Status, HandleViewModelStatus);

            _set.BindTrigger(vm => vm.WebSite.EnabledHostNames, HandleListViewHeight, singleShot: false);

            _set.Apply();
        }

        /// <summary>
        /// Does nothing when the list view was not found or the host names are null. Only the
        /// array's presence matters; its contents are not read.
        /// </summary>
        private void HandleListViewHeight(string[] endpointArray)
        {
            if (_enabledHostNamesListView != null && endpointArray != null)
                _enabledHostNamesListView.Expand();
        }

        private void HandleViewModelStatus(ViewModelStatus status)
        {
            // Returns quietly when the base activity has no loading dialog, so those status
            // changes are ignored.
            if (FullScreenLoadingDialog == null)
                return;
            // Every status other than Busy dismisses the dialog.
            if (status == ViewModelStatus.Busy)
                FullScreenLoadingDialog.Show();
            else
                FullScreenLoadingDialog.Dismiss();
        }

        protected override void CreateCustomMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.webSiteDetailsMenu, menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    OnGoBack();
                    break;
                case Resource.Id.miDelete:
                    ViewModel.DeleteCommand.Execute();
                    break;
            }

            // Returns true for every item, including unhandled ids, which reports the selection as
            // consumed.
            return true;
        }

        /// <summary>
        /// Skips base.OnBackPressed, so the back key ends the activity only if the close command
        /// does so.
        /// </summary>
        public override void OnBackPressed()
        {
            OnGoBack();
        }

        private void OnGoBack()
        {
            ViewModel.CloseCommand.Execute();
        }
    }
}
