using System.Collections.ObjectModel;
using System.Windows.Input;
using Android.Content;
using Android.Views;
using Android.Widget;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Elnono.MobileAzureManager.Core.Models;
using Elnono.MobileAzureManager.Core.ViewModels;

namespace Elnono.MobileAzureManager.Droid.Controls.Adapter
{
    // The web apps list: WebSiteGroups as group header rows (when visible) followed by their web apps. It handles the
    // list's row taps itself: in selection mode a web app tap toggles it in SelectedWebSites, else it opens the details;
    // a header tap runs the group's primary command, long taps the secondary ones (selection mode with that row).
    public class WebSitesListAdapter : SelectionModeMvxAdapter
    {
        private AdapterView _list;

        public WebSitesListAdapter(Context context, IMvxAndroidBindingContext bindingContext)
            : base(context, bindingContext, 0, Resource.Id.website_check, 0)
        {
            GroupTemplateId = Resource.Layout.listitem_website_group;
        }

        public ObservableCollection<AzureWebSite> SelectedWebSites
        {
            get { return SelectedItems as ObservableCollection<AzureWebSite>; }
            set
            {
                SelectedItems = value;
                NotifyDataSetChanged();
            }
        }

        public bool IsGroupHeaderVisible
        {
            get { return GroupHeadersVisible; }
            set
            {
                GroupHeadersVisible = value;
                NotifyDataSetChanged();
            }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var list = parent as AdapterView;
            if (list != null && list != _list)
            {
                _list = list;
                list.ItemClick += (s, e) => OnRowTapped(e.Position, false);
                list.ItemLongClick += (s, e) => OnRowTapped(e.Position, true);
            }
            return base.GetView(position, convertView, parent);
        }

        private void OnRowTapped(int position, bool longTap)
        {
            if (!longTap && ExecuteCommandOnItem(position)) return;
            var item = GetRawItem(position);
            var viewModel = BindingContext.DataContext as WebSitesListViewModel;
            var group = item as ModelGroup<AzureWebSite>;
            ICommand command = group != null ? (longTap ? group.SecondaryCommand : group.PrimaryCommand)
                : viewModel == null ? null : longTap ? viewModel.SwitchToSelectionModeAndSelectWebSiteCommand : (ICommand)viewModel.ShowDetailsCommand;
            if (item != null && command != null && command.CanExecute(item)) command.Execute(item);
        }
    }
}
