/*
 * One-way binding that turns an int color resource id into a color through the application
 * context's resources and sets it as the TextView's text color.
 */
using Android.Widget;
using Cirrious.MvvmCross.Binding;
using Android.Graphics;

namespace Elnono.MobileAzureManager.Droid.Bindings
{
    public class TextViewTextColorBinding : ElnonoAndroidTargetBindingBase<Android.Widget.TextView, int>
    {
		public TextViewTextColorBinding (TextView textView) :base(textView, MvxBindingMode.OneWay)
        {
        }

		protected override void SetTargetValue(TextView targetControl, int value)
        {
            // Zero is never a valid resource id, so the text keeps its current color.
            if (value == 0) { return; }
			var color = global::Android.App.Application.Context.Resources.GetColor (value);
			targetControl.SetTextColor (color);
        }
    }
}
