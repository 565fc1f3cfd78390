// Stand-in for Mono.Android's Android.Views.Animations and GestureDetector: shells that animate nothing.
using Android.Content;

namespace Android.Views.Animations
{
    public enum Dimension
    {
        Absolute = 0,
        RelativeToSelf = 1,
        RelativeToParent = 2,
    }

    public enum RepeatMode
    {
        Restart = 1,
        Reverse = 2,
    }

    public class Animation : Java.Lang.Object
    {
        public const int Infinite = -1;

        public long Duration { get; set; }

        public bool FillAfter { get; set; }

        public bool FillEnabled { get; set; }

        public IInterpolator Interpolator { get; set; }

        public int RepeatCount { get; set; }

        public RepeatMode RepeatMode { get; set; }

        /// <summary>
        /// The listener is dropped, so its OnAnimationStart and OnAnimationEnd never run, unlike
        /// Android.
        /// </summary>
        public void SetAnimationListener(IAnimationListener listener)
        {
        }

        public interface IAnimationListener : Android.Runtime.IJavaObject
        {
            void OnAnimationEnd(Animation animation);

            void OnAnimationRepeat(Animation animation);

            void OnAnimationStart(Animation animation);
        }
    }

    public interface IInterpolator : Android.Runtime.IJavaObject
    {
    }

    public class LinearInterpolator : Java.Lang.Object, IInterpolator
    {
    }

    public class RotateAnimation : Animation
    {
        public RotateAnimation(float fromDegrees, float toDegrees, Dimension pivotXType, float pivotXValue, Dimension pivotYType, float pivotYValue)
        {
        }
    }

    public static class AnimationUtils
    {
        /// <summary>
        /// The id is ignored and a plain Animation comes back; Android loads that resource and
        /// throws when it is missing.
        /// </summary>
        public static Animation LoadAnimation(Context context, int id) => new Animation();
    }
}

namespace Android.Views
{
    public class GestureDetector : Java.Lang.Object
    {
        public GestureDetector(Context context, IOnGestureListener listener)
        {
        }

        public bool OnTouchEvent(MotionEvent ev) => false;

        public interface IOnGestureListener : Android.Runtime.IJavaObject
        {
            bool OnDown(MotionEvent e);

            bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);

            void OnLongPress(MotionEvent e);

            bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);

            void OnShowPress(MotionEvent e);

            bool OnSingleTapUp(MotionEvent e);
        }
    }
}
