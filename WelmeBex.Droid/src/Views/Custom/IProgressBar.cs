/*
 * A centered layout that shows one image and spins it without end, serving as a loading indicator.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Android.Graphics;
using Xamarin.Forms;

namespace WelmeBex.Droid.Views.Custom
{
    public class IProgressBar: LinearLayout
    {
        /// <summary>
        /// Each constructor passes Forms.Context to the base rather than its context argument, then
        /// builds the content through Init.
        /// </summary>
        public IProgressBar(Context context) : base(Forms.Context)
        {
            Init();
        }

        public IProgressBar(Context context, IAttributeSet attrs) : base(Forms.Context, attrs)
        {
            Init();
        }

        public IProgressBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(Forms.Context, attrs, defStyleAttr)
        {
            Init();
        }

        void Init()
        {
            ImageView iProgress = new ImageView(Forms.Context);
            iProgress.SetImageResource(Resource.Drawable.tinh_loading);

            iProgress.LayoutParameters = new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
            SetGravity(GravityFlags.Center);
            AddView(iProgress);

            // Pivots at half of the image's own width and height, so it turns about its center,
            // one full 0 to 360 degree turn every 1000 ms, restarting from 0 each time.
            Android.Views.Animations.Animation animation = new RotateAnimation(0f, 360f, Dimension.RelativeToSelf, 0.5f, Dimension.RelativeToSelf, 0.5f);
            animation.Duration = 1000;
            animation.RepeatCount = Android.Views.Animations.Animation.Infinite;
            animation.RepeatMode = RepeatMode.Restart;
            iProgress.StartAnimation(animation);
        }
    }
}
