/*
 * Hosts a custom Seekbar_Droid, inflated from a layout, as the native view for an ExtendSeekBar
 * and keeps the thumb position and the element's Value in step in both directions. Native progress
 * changes are written to Value, and the element calls back through DidValueChange to move the
 * thumb. While the user drags, element-side updates leave the thumb alone so it stays under the
 * finger. Dispose detaches the seek listener and clears the callback set on attach.
 */
using System;
using WelmeBex.Droid.Views.Customs;
using WelmeBex.Views.Customs;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Widget;
using Android.App;
using Android.Views;
using static Android.Widget.SeekBar;

[assembly: ExportRenderer(typeof(ExtendSeekBar), typeof(ExtendSeekBarRender_Droid))]
namespace WelmeBex.Droid.Views.Customs
{
    public class ExtendSeekBarRender_Droid : ViewRenderer<ExtendSeekBar, Android.Views.View>, IOnSeekBarChangeListener, Android.Views.View.IOnTouchListener
    {
        Seekbar_Droid _seekbarDroid;
        ExtendSeekBar _extendSeekbar;
        /// <summary>
        /// True between OnStartTrackingTouch and OnStopTrackingTouch; HandleValueChanged reads it.
        /// </summary>
        bool _isDragging = false;
        public void OnProgressChanged(SeekBar seekBar, int progress, bool fromUser)
        {
            // Runs for both user and programmatic changes, since fromUser is not checked.
            _extendSeekbar.Value = progress;
        }

        public void OnStartTrackingTouch(SeekBar seekBar)
        {
            _isDragging = true;
        }

        public void OnStopTrackingTouch(SeekBar seekBar)
        {
            _isDragging = false;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<ExtendSeekBar> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                _extendSeekbar = e.NewElement;
                // Gives the element a way to push its Value into the native bar; Dispose clears it
                // again.
                _extendSeekbar.DidValueChange = HandleValueChanged;

                var view = Android.Views.View.Inflate(Android.App.Application.Context, Resource.Layout.ExtendSeekBarLayout, null);
                view.SetOnTouchListener(this);
                _seekbarDroid = view.FindViewById<Seekbar_Droid>(Resource.Id.leadingSlider);
                // Max is set before the initial progress because a SeekBar clamps progress to its
                // max.
                _seekbarDroid.Max = _extendSeekbar.MaxValue;
                _seekbarDroid.Active = _extendSeekbar.AllowSeek;
                _seekbarDroid.SetOnSeekBarChangeListener(this);

                _seekbarDroid.SetOnTouchListener(this);

                // Syncs the initial Value before the view is shown; _isDragging is still false
                // here, so the value is applied.
                HandleValueChanged(_extendSeekbar.Value);

                _seekbarDroid.Invalidate();

                SetNativeControl(view);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _seekbarDroid.SetOnSeekBarChangeListener(null);
                _seekbarDroid.Dispose();
                _extendSeekbar.DidValueChange = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Reads the element's Value at call time, and moves the thumb only when no drag is in
        /// progress.
        /// </summary>
        private void HandleValueChanged(int newValue)
        {
            if (!_isDragging)
            {
                _seekbarDroid.Progress = _extendSeekbar.Value;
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
