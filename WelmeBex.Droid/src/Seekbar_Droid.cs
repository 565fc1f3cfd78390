/*
 * A seek bar that writes its current progress number on the track at the thumb's position in white
 * Roboto text, and ignores touches unless Active is true.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

using Xamarin.Forms;
using Rect = Android.Graphics.Rect;

namespace WelmeBex.Droid
{
    public class Seekbar_Droid: SeekBar
    {
        Paint mTextPaint;
        public bool Active;

        public Seekbar_Droid(Context context) :
            base(context)
        {
            InitComponent(context);
        }

        public Seekbar_Droid(Context context, IAttributeSet attrs) :
            base(context, attrs)
        {
            InitComponent(context);
        }

        void InitComponent(Context context)
        {
            mTextPaint = new Paint();
            // The text size is 12 scaled by the display density read through Forms.Context.
            mTextPaint.TextSize = 12 * Forms.Context.Resources.DisplayMetrics.Density;
            mTextPaint.Color = Android.Graphics.Color.White;
            var typeface = Typeface.CreateFromAsset(context.Assets, "Roboto-Regular.ttf");
            mTextPaint.SetTypeface(typeface);
            mTextPaint.AntiAlias = true;
        }

        private int _previousValue = 0;
        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);



            if (System.Math.Abs(Progress - _previousValue) >= 1 || System.Math.Abs(Progress - _previousValue) == 0)
            {
                _previousValue = Progress;

                int offset = (int)(15 * Forms.Context.Resources.DisplayMetrics.Density);
                String myText = Progress.ToString();
                Rect bounds = new Rect();
                mTextPaint.GetTextBounds(myText, 0, myText.Length, bounds);

                int width = Width - offset * 2;


                // Maps the progress onto the track inset by offset on each side and centres the
                // text there. With Max 100, progress 50, width 330 and offset 15, x is 0.5 × 300 +
                // 15 = 165, minus half the text width. Adding half the text height to mid-height
                // centres the text vertically.
                float x = ((float)Progress) / (float)Max * width + offset - bounds.Width() / 2;
                float y = Height / 2f + bounds.Height() / 2f;

                canvas.DrawText(myText, x, y, mTextPaint);
            }
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            if (!Active)
            {
                // Returning false leaves the event unconsumed, so an inactive bar neither moves
                // nor takes the gesture.
                return false;
            }

            return base.OnTouchEvent(e);
        }
    }
}
