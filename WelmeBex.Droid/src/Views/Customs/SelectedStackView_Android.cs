/*
 * Renders SelectedStackView with a transparent native overlay whose behaviour depends on the
 * element's Selector flag, read when the element is set. With Selector on, a touch handler shows
 * the overlay at half opacity on press and resets it on lift or cancel. On lift it also runs
 * OnClicked with the touch arguments. With Selector off, the overlay gets click and long-click
 * listeners that run OnClicked and OnLongClicked with null. In that mode AddView keeps the overlay
 * in front of the children so it receives the taps. _mView is shared by these paths, so it must be
 * stored before any of them run.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Views;
using Android.OS;
using Android.Support.V4.Graphics.Drawable;
using Android.Graphics;
using System;


[assembly: ExportRenderer(typeof(WelmeBex.Views.Customs.SelectedStackView), typeof(WelmeBex.Droid.Views.Customs.SelectedStackView_Android))]
namespace WelmeBex.Droid.Views.Customs
{
    public class SelectedStackView_Android : ViewRenderer, Android.Views.View.IOnTouchListener
    {
        WelmeBex.Views.Customs.SelectedStackView _mView;

        Android.Views.View nativeView;

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.View> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                nativeView = new Android.Views.View(global::Android.App.Application.Context);
                nativeView.Alpha = 0;
                _mView = (WelmeBex.Views.Customs.SelectedStackView)e.NewElement;

                // Selector is checked only here, so changing it later does not switch between the
                // touch mode and the click mode.
                if (_mView.Selector)
                {
                    nativeView.Touch += OnTouch;
                }
                else
                {
                    // These listeners are used only without Selector; in selector mode taps reach
                    // the element only through OnTouch.
                    nativeView.SetOnClickListener(new OnClick(_mView));
                    nativeView.SetOnLongClickListener(new ILongClick(_mView));
                }

                base.SetNativeControl(nativeView);
            }
        }

        private class ILongClick :
            Java.Lang.Object,
            Android.Views.View.IOnLongClickListener
        {
            WelmeBex.Views.Customs.SelectedStackView view;
            public ILongClick(WelmeBex.Views.Customs.SelectedStackView control)
            {
                view = control;
            }

            public bool OnLongClick(Android.Views.View v)
            {
                if (view != null && view.OnLongClicked != null)
                {
                    view.OnLongClicked.Execute(null);
                }
                // Returning true consumes the long press, so a normal click is not also delivered
                // after it.
                return true;
            }
        }

        private class OnClick :
            Java.Lang.Object,
            Android.Views.View.IOnClickListener
        {
            WelmeBex.Views.Customs.SelectedStackView view;
            public OnClick(WelmeBex.Views.Customs.SelectedStackView control)
            {
                view = control;
            }

            void Android.Views.View.IOnClickListener.OnClick(Android.Views.View v)
            {
                if (view != null && view.OnClicked != null)
                {
                    view.OnClicked.Execute(null);
                }
            }
        }

        public override void AddView(Android.Views.View child, int index, ViewGroup.LayoutParams @params)
        {
            base.AddView(child, index, @params);
            // This reads _mView.Selector, so it relies on OnElementChanged having stored the
            // element before a child is added. In selector mode, children added later stay above
            // the overlay.
            if (!_mView.Selector && nativeView != null)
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
                    // Selected is this renderer's own selected state, not the overlay's. When it
                    // is false, the press only raises the alpha, so the overlay shows whatever
                    // background it already has: none at first, white after any earlier release.
                    if (Selected)
                    {
                        nativeView.SetBackgroundColor(Android.Graphics.Color.Gray);
                    }
                    break;

                case MotionEventActions.Cancel:
                case MotionEventActions.Up:
                    nativeView.SetBackgroundColor(Android.Graphics.Color.White);
                    // Cancel resets the overlay without running the command; only Up counts as a
                    // click.
                    nativeView.Alpha = 0;
                    if (e.Event.Action == MotionEventActions.Up)
                    {
                        if (_mView.OnClicked != null)
                        {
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
