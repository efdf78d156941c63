using System.Collections;
using System.Windows.Input;
using Android.Content;
using Android.Util;
using Cirrious.MvvmCross.Binding.Droid.Views;
using Elnono.MobileAzureManager.Droid.Controls.Adapter;

namespace Elnono.MobileAzureManager.Droid.Controls
{
    // A list of TItem rows that can be selected: its SelectionModeMvxAdapter keeps SelectedItems and, in selection mode,
    // a row tap toggles the row's item there instead of running ItemClick. A row that holds no TItem (a group header)
    // runs ItemLongClick (quick select) with its group.
    public class MvxSelectableBaseListView<TItem> : MvxListView
    {
        public MvxSelectableBaseListView(Context context, IAttributeSet attrs, IMvxAdapter adapter)
            : base(context, attrs, adapter)
        {
        }

        public IList SelectedItems
        {
            get { return base.Adapter is SelectionModeMvxAdapter adapter ? adapter.SelectedItems : null; }
            set { if (base.Adapter is SelectionModeMvxAdapter adapter) adapter.SelectedItems = value; }
        }

        protected override void ExecuteCommandOnItem(ICommand command, int position)
        {
            var adapter = base.Adapter;
            if (adapter is IMamListViewAdapter selectable && selectable.ExecuteCommandOnItem(position)) return;
            base.ExecuteCommandOnItem(adapter != null && adapter.GetRawItem(position) is TItem ? command : ItemLongClick, position);
        }
    }
}
