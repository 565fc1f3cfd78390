/*
 * Renders SelectedBackgroundView as a plain native view that starts fully transparent and acts as
 * a press overlay. Pressing down shows it in grey at half opacity. Lifting or cancelling makes it
 * transparent again, and a lift also runs the element's OnClicked command with the touch
 * arguments. AddView keeps the overlay on top whenever the renderer gains a child.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Views;
using Android.OS;
using Android.Support.V4.Graphics.Drawable;
using Android.Graphics;
using System;
using WelmeBex.Views.Customs;

[assembly: ExportRenderer(typeof(SelectedBackgroundView), typeof(WelmeBex.Droid.Views.Customs.SelectedBackgroundView_Android))]
namespace WelmeBex.Droid.Views.Customs
{
    public class SelectedBackgroundView_Android : ViewRenderer<SelectedBackgroundView, Android.Views.View>, Android.Views.View.IOnTouchListener
    {
        SelectedBackgroundView _mView;

        Android.Views.View nativeView;
        protected override void OnElementChanged(ElementChangedEventArgs<WelmeBex.Views.Customs.SelectedBackgroundView> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                nativeView = new Android.Views.View(global::Android.App.Application.Context);
                // Alpha 0 hides the overlay while it still takes part in layout and touch
                // handling.
                nativeView.Alpha = 0;
                _mView = e.NewElement;
                nativeView.Touch += OnTouch;
                base.SetNativeControl(nativeView);
            }


        }

        /// <summary>
        /// BringToFront moves the overlay to the end of the child order, so it draws above the
        /// child just added and sees touches first.
        /// </summary>
        public override void AddView(Android.Views.View child, int index, ViewGroup.LayoutParams @params)
        {
            base.AddView(child, index, @params);
            if (nativeView != null)
            {
                nativeView.BringToFront();
            }
        }

        private void OnTouch(object sender, Android.Views.View.TouchEventArgs e)
        {
            switch (e.Event.Action)
            {
                case MotionEventActions.Down:
                    nativeView.Alpha = 0.5f;
                    nativeView.SetBackgroundColor(Android.Graphics.Color.Gray);
                    break;

                case MotionEventActions.Cancel:
                case MotionEventActions.Up:
                    // The white background at alpha 0 is invisible. Cancel only resets the
                    // overlay, so a gesture that the parent takes over does not run the command.
                    nativeView.SetBackgroundColor(Android.Graphics.Color.White);
                    nativeView.Alpha = 0;
                    if (e.Event.Action == MotionEventActions.Up)
                    {
                        if (_mView.OnClicked != null)
                        {
                            // The command gets the TouchEventArgs as its parameter, unlike the
                            // null passed by the click listeners in the sibling renderers.
                            _mView.OnClicked.Execute(e);
                        }
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Forms 5's renderer base no longer listens to touches, so this renderer does; the touch
        /// is not consumed and goes on to the view's own handling.
        /// </summary>
        public bool OnTouch(Android.Views.View v, MotionEvent e)
        {
            return false;
        }
    }
}
