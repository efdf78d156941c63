/*
 * A SwitchCompat subclass that adds no behaviour of its own and can be placed in layout XML.
 */
using Android.Content;
using Android.Support.V7.Widget;
using Android.Util;

namespace Elnono.MobileAzureManager.Droid.Controls
{
    // The app's switch; bound through "CheckedSilent" (MamSwitchV2TargetBinding).
    public class MamSwitchV2 : SwitchCompat
    {
        /// <summary>
        /// Android layout inflation calls this constructor, so without it inflating the switch from
        /// XML fails.
        /// </summary>
        public MamSwitchV2(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }
    }
}
