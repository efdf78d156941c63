using Android.Content;
using Android.Util;
using Elnono.MobileAzureManager.Core.Droid.Activities;
using Elnono.MobileAzureManager.Core.Models;

namespace Elnono.MobileAzureManager.Droid.Controls
{
    // The cloud services (deployments) list; its rows come from the layout's item template.
    public class CloudServiceSelectableListView : MvxSelectableBaseListView<Deployment>
    {
        public CloudServiceSelectableListView(Context context, IAttributeSet attrs)
            : base(context, attrs, new SelectionModeMvxAdapter(context, (context as MvxActionBarActivity).BindingContext, 0, Resource.Id.deployment_check, 0))
        {
        }
    }

    // Virtual machines under their group headers (ItemsSource: the groups).
    public class VirtualMachineGroupsSelectableListView : MvxSelectableBaseListView<VirtualMachine>
    {
        public VirtualMachineGroupsSelectableListView(Context context, IAttributeSet attrs)
            : base(context, attrs, new VmsSeparatedListAdapter(context, (context as MvxActionBarActivity).BindingContext))
        {
        }

        public new VmsSeparatedListAdapter Adapter
        {
            get { return base.Adapter as VmsSeparatedListAdapter; }
        }
    }

    // The grouped virtual machines of the select screen, which the screen keeps in selection mode.
    public class SelectVirtualMachinesSelectableListView : VirtualMachineGroupsSelectableListView
    {
        public SelectVirtualMachinesSelectableListView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public bool InSelectionMode
        {
            get { return Adapter.IsInSelectionMode; }
            set { Adapter.ActionModeChanged(value); }
        }
    }
}
