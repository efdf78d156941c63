/*
 * Shows a list of virtual machines whose rows can be selected, backed by a
 * SelectionModeMvxAdapter. The two-argument constructor builds its own adapter from the check-box
 * row layout. It takes the binding context from the hosting activity, so the context must be an
 * MvxActionBarActivity.
 */
using Android.Content;
using Android.Util;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.Views;
using Elnono.MobileAzureManager.Core.Droid.Activities;
using Elnono.MobileAzureManager.Core.Models;

namespace Elnono.MobileAzureManager.Droid.Controls
{
  public class VirtualMachineSelectableListView : MvxSelectableBaseListView<VirtualMachine>
  {
    public VirtualMachineSelectableListView(Context context, IAttributeSet attrs)
      : base(context, attrs, new SelectionModeMvxAdapter(context, (context as MvxActionBarActivity).BindingContext,
        Resource.Layout.VirtualMachineSelectableListView_CheckBox, Resource.Id.cb_isSelected, Resource.Id.tv_Name))
    {
    }

    public VirtualMachineSelectableListView(Context context, IAttributeSet attrs, SelectionModeMvxAdapter adapter)
      : base(context, attrs, adapter)
    {
    }

    /// <summary>
    /// Hides the base property so callers get the adapter already typed. It returns null if the
    /// base adapter is of some other type.
    /// </summary>
    public new SelectionModeMvxAdapter Adapter
    {
      get { return base.Adapter as SelectionModeMvxAdapter; }
      set { base.Adapter = value; }
    }
  }
}
