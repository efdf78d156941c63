/*
 * Two list views bind selectable collections through MvvmCross. One lists subscriptions, and the
 * other lists grouped virtual machines with check-mark and radio-mark indicators. Each has a
 * constructor for inflation from layout, which builds its adapter from the hosting activity's
 * binding context, and another constructor that takes an adapter already built.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Cirrious.MvvmCross.Binding.Attributes;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.Views;
using Elnono.AppFactory.Framework.Core;
using Elnono.MobileAzureManager.Core.Droid.Activities;
using Elnono.MobileAzureManager.Core.Models;
using Java.Lang;
using ApplicationException = System.ApplicationException;
using ArgumentException = System.ArgumentException;
using ArgumentNullException = System.ArgumentNullException;
using Exception = System.Exception;

namespace Elnono.MobileAzureManager.Droid.Controls
{
    public class SubscriptionSelectableListView : MvxSelectableBaseListView<Subscription>
    {
        /// <summary>
        /// Used when the view is inflated from layout. The context must be an MvxActionBarActivity;
        /// otherwise the cast yields null and reading BindingContext throws.
        /// </summary>
        public SubscriptionSelectableListView(Context context, IAttributeSet attrs) : base(context, attrs, new SubscriptionMvxAdapter(context, (context as MvxActionBarActivity).BindingContext))
        {
        }

        public SubscriptionSelectableListView(Context context, IAttributeSet attrs, SubscriptionMvxAdapter adapter) : base(context, attrs, adapter)
        {
        }

        /// <summary>
        /// Hides the base Adapter with a typed one, which is null when the base adapter is not a
        /// SubscriptionMvxAdapter.
        /// </summary>
        public new SubscriptionMvxAdapter Adapter
        {
            get { return base.Adapter as SubscriptionMvxAdapter; }
        }
    }

    public class GroupSelectableListView : MvxSelectableBaseListView<AppFactory.Framework.Mvvm.SelectableGroupCollection<string, VirtualMachine>.Group>
    {
        /// <summary>
        /// The adapter inflates each row from the selectable virtual machine item layout and
        /// receives the ids of the row's check-mark and radio-mark views.
        /// </summary>
        public GroupSelectableListView(Context context, IAttributeSet attrs) : base(context, attrs, new SelectionModeMvxAdapter(context, (context as MvxActionBarActivity).BindingContext, Resource.Layout.listitem_virtualmachine_selectable, Resource.Id.Select_VirtualMachine_ListItem_CheckMarkView, Resource.Id.Select_VirtualMachine_ListItem_RadioMarkView))
        {
        }

        public GroupSelectableListView(Context context, IAttributeSet attrs, SelectionModeMvxAdapter adapter) : base(context, attrs, adapter)
        {
        }
    }
}
