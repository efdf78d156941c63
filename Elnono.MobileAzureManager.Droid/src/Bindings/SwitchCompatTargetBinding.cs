using Android.Support.V7.Widget;
using Android.Widget;
using Cirrious.MvvmCross.Binding;
using Elnono.MobileAzureManager.Droid.Controls;

namespace Elnono.MobileAzureManager.Droid.Bindings
{
    // "Checked" of a SwitchCompat, two-way: the user's toggles go back to the source.
    public class SwitchCompatTargetBinding : ElnonoAndroidTargetBindingBase<SwitchCompat, bool>
    {
        private bool _setting;

        public SwitchCompatTargetBinding(SwitchCompat view)
            : this(view, MvxBindingMode.TwoWay)
        {
        }

        protected SwitchCompatTargetBinding(SwitchCompat view, MvxBindingMode mode)
            : base(view, mode)
        {
            view.CheckedChange += OnCheckedChange;
        }

        protected override void SetTargetValue(SwitchCompat target, bool value)
        {
            _setting = true;
            try { target.Checked = value; }
            finally { _setting = false; }
        }

        private void OnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            if (!_setting) FireValueChanged(e.IsChecked);
        }

        protected override void Dispose(bool isDisposing)
        {
            ((SwitchCompat)Target).CheckedChange -= OnCheckedChange;
            base.Dispose(isDisposing);
        }
    }

    // "CheckedSilent" of a MamSwitchV2: the source sets the switch; the switch's own toggles are not reported back.
    public class MamSwitchV2TargetBinding : SwitchCompatTargetBinding
    {
        public MamSwitchV2TargetBinding(MamSwitchV2 view)
            : base(view, MvxBindingMode.OneWay)
        {
        }
    }
}
