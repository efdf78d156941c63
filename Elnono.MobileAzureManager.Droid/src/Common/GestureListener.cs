using System;
using Android.Views;

namespace Elnono.MobileAzureManager.Droid.Common
{
    // Reports horizontal flings as swipes: a fling to the left raises SwipeLeftEvent, to the right SwipeRightEvent.
    public class GestureListener : GestureDetector.SimpleOnGestureListener
    {
        public event Action<MotionEvent, MotionEvent> SwipeLeftEvent;
        public event Action<MotionEvent, MotionEvent> SwipeRightEvent;

        public override bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
        {
            if (Math.Abs(velocityX) <= Math.Abs(velocityY)) return false;
            var handler = velocityX < 0 ? SwipeLeftEvent : SwipeRightEvent;
            if (handler != null) handler(e1, e2);
            return true;
        }
    }
}
