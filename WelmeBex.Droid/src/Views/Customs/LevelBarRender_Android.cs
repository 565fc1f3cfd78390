/*
 * Lets a LevelBar decide, through its OnInterceptTouchEvent property, whether it takes touches
 * away from its children.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using WelmeBex.Views.Customs;
using WelmeBex.Droid.Views.Customs;
using Android.Content;
using Android.Views;

[assembly: ExportRenderer(typeof(LevelBar), typeof(LevelBarRender_Android))]
namespace WelmeBex.Droid.Views.Customs
{
    public class LevelBarRender_Android : ViewRenderer<LevelBar, Android.Views.View>
    {
        LevelBar _levelBar;
        protected override void OnElementChanged(ElementChangedEventArgs<LevelBar> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                _levelBar = e.NewElement;
            }
        }

        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            // Before an element is attached, touches are not intercepted and go to the children.
            if (_levelBar == null)
            {
                return false;
            }

            // True makes this view handle the touch stream itself; false leaves it to the child
            // views.
            return _levelBar.OnInterceptTouchEvent;
        }
    }
}
