/*
 * Gives target bindings a typed shape: the constructor fixes the default binding mode, TargetType
 * reports TValue, and SetValueImpl casts both arguments before passing them to the subclass's
 * SetTargetValue.
 */
using System;
using Cirrious.MvvmCross.Binding;
using Cirrious.MvvmCross.Binding.Droid.Target;

namespace Elnono.MobileAzureManager.Droid.Bindings
{
    // Typed Android target binding: the bound value, converted to TValue, is handed to SetTargetValue on the UI thread.
    public abstract class ElnonoAndroidTargetBindingBase<TView, TValue> : MvxAndroidTargetBinding where TView : class
    {
        private readonly MvxBindingMode _mode;

        protected ElnonoAndroidTargetBindingBase(TView target, MvxBindingMode mode)
            : base(target)
        {
            _mode = mode;
        }

        public override Type TargetType
        {
            get { return typeof(TValue); }
        }

        public override MvxBindingMode DefaultMode
        {
            get { return _mode; }
        }

        protected override void SetValueImpl(object target, object value)
        {
            // A value that is not a TValue makes the cast throw, as does null when TValue is a
            // value type such as bool.
            SetTargetValue((TView)target, (TValue)value);
        }

        protected abstract void SetTargetValue(TView target, TValue value);
    }
}
