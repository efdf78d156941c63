using System.Collections;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.Views;
using Elnono.MobileAzureManager.Droid.Controls.Adapter;

namespace Elnono.MobileAzureManager.Droid.Controls
{
    // Adapter of the selectable lists. In selection mode each row shows its check mark (checkViewId), ticked when the
    // row's item is selected, and a row tap toggles the item in the selection instead of running the list's command.
    // With a group template, ItemsSource holds groups, each shown as a header row (if visible) followed by its items.
    public class SelectionModeMvxAdapter : MvxAdapter, IMamListViewAdapter
    {
        private readonly int _checkViewId;
        private bool _isInSelectionMode;

        // secondViewId names the row's other mark (radio mark, name); rows keep it as their layout shows it.
        public SelectionModeMvxAdapter(Context context, IMvxAndroidBindingContext bindingContext, int itemTemplateId, int checkViewId, int secondViewId)
            : base(context, bindingContext)
        {
            ItemTemplateId = itemTemplateId;
            _checkViewId = checkViewId;
        }

        public IList SelectedItems { get; set; }

        public bool IsInSelectionMode
        {
            get { return _isInSelectionMode; }
            set
            {
                _isInSelectionMode = value;
                NotifyDataSetChanged();
            }
        }

        protected int GroupTemplateId { get; set; }

        protected bool GroupHeadersVisible { get; set; } = true;

        public void ActionModeChanged(bool selectionMode)
        {
            IsInSelectionMode = selectionMode;
        }

        // The selection a row's item belongs to.
        protected virtual IList SelectionOf(object item, IEnumerable group)
        {
            return SelectedItems;
        }

        // Each row: its item, the group it belongs to (null without groups) and whether it is a group header.
        private List<(object Item, IEnumerable Group, bool IsHeader)> Rows()
        {
            var rows = new List<(object, IEnumerable, bool)>();
            foreach (var item in ItemsSource ?? new object[0])
            {
                if (GroupTemplateId == 0)
                {
                    rows.Add((item, null, false));
                    continue;
                }
                if (GroupHeadersVisible) rows.Add((item, (IEnumerable)item, true));
                foreach (var child in (IEnumerable)item) rows.Add((child, (IEnumerable)item, false));
            }
            return rows;
        }

        public override int Count
        {
            get { return Rows().Count; }
        }

        public override object GetRawItem(int position)
        {
            var rows = Rows();
            return position < 0 || position >= rows.Count ? null : rows[position].Item;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var rows = Rows();
            if (position < 0 || position >= rows.Count) return base.GetView(position, convertView, parent);
            var row = rows[position];
            var view = GetBindableView(convertView, row.Item, row.IsHeader ? GroupTemplateId : ItemTemplateId);
            var mark = row.IsHeader ? null : view.FindViewById(_checkViewId) as CompoundButton;
            if (mark != null)
            {
                var selection = SelectionOf(row.Item, row.Group);
                mark.Visibility = IsInSelectionMode ? ViewStates.Visible : ViewStates.Gone;
                mark.Checked = selection != null && selection.Contains(row.Item);
            }
            return view;
        }

        // In selection mode a tap on an item row toggles its selection (true); anything else is left to the list.
        public bool ExecuteCommandOnItem(int position)
        {
            var rows = Rows();
            if (!IsInSelectionMode || position < 0 || position >= rows.Count || rows[position].IsHeader) return false;
            var row = rows[position];
            var selection = SelectionOf(row.Item, row.Group);
            if (selection == null) return false;
            if (selection.Contains(row.Item)) selection.Remove(row.Item);
            else selection.Add(row.Item);
            NotifyDataSetChanged();
            return true;
        }
    }

    // Rows of the subscription list; selection mode follows the subscriptions screen's mode.
    public class SubscriptionMvxAdapter : SelectionModeMvxAdapter
    {
        public SubscriptionMvxAdapter(Context context, IMvxAndroidBindingContext bindingContext)
            : base(context, bindingContext, 0, Resource.Id.subscription_check, 0)
        {
        }

        public void ActionModeChanged(Core.ViewModels.SubscriptionsViewModelMode mode)
        {
            ActionModeChanged(mode == Core.ViewModels.SubscriptionsViewModelMode.Selection);
        }
    }

    // Virtual machines separated by their groups: a header row per group, then its VMs; a VM is selected in its group.
    public class VmsSeparatedListAdapter : SelectionModeMvxAdapter
    {
        public VmsSeparatedListAdapter(Context context, IMvxAndroidBindingContext bindingContext)
            : base(context, bindingContext, 0, Resource.Id.cb_isSelected, Resource.Id.tv_Name)
        {
            GroupTemplateId = Resource.Layout.listitem_group_header;
        }

        protected override IList SelectionOf(object item, IEnumerable group)
        {
            var selectable = group as AppFactory.Framework.Mvvm.SelectableCollection<Core.Models.VirtualMachine>;
            return selectable == null ? null : selectable.SelectedItems;
        }
    }
}
