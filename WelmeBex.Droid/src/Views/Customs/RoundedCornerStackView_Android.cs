/*
 * Paints a RoundedCornerStackView's background as a rectangle with only the flagged corners
 * rounded. After the base drawing it reads the element's background colour, clears the native
 * background, fills a rounded rectangle of the view's size, then squares each unflagged corner
 * with a radius-sized rectangle. With no corner flagged, or an element of another type, the base
 * drawing is left as is.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using WelmeBex.Views.Customs;
using Xamarin.Forms.Platform.Android;
using Paint = Android.Graphics.Paint;

[assembly: Xamarin.Forms.ExportRenderer(typeof(RoundedCornerStackView), typeof(WelmeBex.Droid.Views.Customs.RoundedCornerStackView_Android))]
namespace WelmeBex.Droid.Views.Customs
{
    /// <summary>
    /// Custom Rounded corner view android
    /// </summary>
    public class RoundedCornerStackView_Android : SelectedStackView_Android
    {
        public RoundedCornerStackView_Android() : base() { }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);

            var stackView = Element as RoundedCornerStackView;
            if (stackView == null || (!stackView.BottomLeft && !stackView.TopLeft && !stackView.TopRight && !stackView.BottomRight))
                return;

            //Convert size native to dp
            var desity = global::Xamarin.Forms.Forms.Context.Resources.DisplayMetrics.Density;

            // The colour is read before the native background is cleared, so the element's colour
            // can still be painted by hand below.
            var bkgroud = Element.BackgroundColor.ToAndroid();

            //Set background color == trasparent and restore when draw rect
            this.SetBackgroundColor(global::Android.Graphics.Color.Transparent);

            //Create rect style
            var rect = new RectF(0, 0, this.Width, this.Height);

            //Create paint with cosmetic color
            var paint = new Paint(PaintFlags.AntiAlias);
            paint.Color = bkgroud;

            //Size radius corner
            float radius = ((float)stackView.RoundedCornerRadius) * desity;

            //Draw rect radius 
            canvas.DrawRoundRect(rect, radius, radius, paint);

            //Fill corner
            if (!stackView.TopLeft)
            {
                // Each fill is a radius-by-radius square in its corner, covering that corner's arc
                // and restoring a square corner.
                var fillRectTopLeft = new RectF(0, 0, radius, radius);
                canvas.DrawRect(fillRectTopLeft, paint);
            }

            if (!stackView.BottomLeft)
            {
                var fillRectBottomLeft = new RectF(0, this.Height - radius, radius, this.Height);
                canvas.DrawRect(fillRectBottomLeft, paint);
            }

            if (!stackView.TopRight)
            {
                var fillRectTopRight = new RectF(this.Width - radius, 0, this.Width, radius);
                canvas.DrawRect(fillRectTopRight, paint);
            }

            if (!stackView.BottomRight)
            {
                var fillRectBottomRight = new RectF(this.Width - radius, this.Height - radius, this.Width, this.Height);
                canvas.DrawRect(fillRectBottomRight, paint);
            }
        }
    }
}
