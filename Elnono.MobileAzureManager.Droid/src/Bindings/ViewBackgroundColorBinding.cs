/*
 * One-way binding that paints a View's background with a Color pushed from the view model,
 * replacing any background drawable on each update.
 */
using Android.Widget;
using Cirrious.MvvmCross.Binding;
using Android.Graphics;
using Android.Views;

namespace Elnono.MobileAzureManager.Droid.Bindings
{
    public class ViewBackgroundColorBinding : ElnonoAndroidTargetBindingBase<Android.Views.View, Color>
    {
        public ViewBackgroundColorBinding(View view) 
            : base(view, MvxBindingMode.OneWay)
        {
        }

        protected override void SetTargetValue(View targetControl, Color value)
        {
            targetControl.SetBackgroundColor (value);
        }
    }
}
