/*
 * Wraps one Android Canvas and a single shared Paint so views can draw rounded rectangles, ovals,
 * lines, filled paths and text with one call each, and measure text width. Each draw method sets
 * the paint colour and any other properties it needs, then draws. Most of them then call Reset, so
 * the paint keeps no settings from those calls. The views in this document create a new instance
 * in every OnDraw, so the canvas and cached typeface last for one draw pass.
 */
using System;
using Android.Content;
using Android.Graphics;

using Color = Android.Graphics.Color;
using Android.Text;
using Android.Views;

using WelmeBex.Utils;

namespace WelmeBex.Droid
{
    public class DrawingUtils_Android : DrawingUtils
    {
        private Canvas _canvas;
        private Paint _paint;
        private Context _context;

        private Typeface _defaultTypeFace;

        public Canvas Canvas
        {
            get
            {
                return _canvas;
            }
        }

        public Paint Paint
        {
            get
            {
                return _paint;
            }
        }

        /// <summary>
        /// Blue and stroke width 5 are starting values only. The first method that calls Reset
        /// returns the paint to Android defaults, so later calls depend on each method setting its
        /// own colour.
        /// </summary>
        public DrawingUtils_Android(Canvas canvas, Context context)
        {
            _paint = new Paint();
            _paint.Color = Color.Blue;
            _paint.AntiAlias = false;
            _paint.StrokeWidth = 5;

            _canvas = canvas;
            _context = context;
        }

        public void DrawRounedRect(RectF rect, Color color, int connerRadius)
        {
            _paint.Color = color;
            _canvas.DrawRoundRect(rect, connerRadius, connerRadius, _paint);

            _paint.Reset();
        }

        public void DrawOval(RectF rect, Color color)
        {
            _paint.Color = color;
            _canvas.DrawOval(rect, _paint);

            _paint.Reset();
        }

        public void DrawLine(Point start, Point end, Color lineColor, int lineWidth)
        {
            _paint.Color = lineColor;
            _paint.StrokeWidth = lineWidth;

            _canvas.DrawLine((float)start.X, (float)start.Y, (float)end.X, (float)end.Y, _paint);
        }

        public void DrawText(string text, Point start, Color textColor, int textSize, int strokeWidth, string fontName = null, Rect canvasClipRect = null)
        {
            _paint.AntiAlias = true;
            _paint.Color = textColor;
            _paint.TextSize = (float)textSize;
            _paint.StrokeWidth = (float)strokeWidth;
            if (!String.IsNullOrEmpty(fontName))
            {
                // A non-empty fontName is loaded from the app's assets on every call. A null or
                // empty name falls back to the cached default face.
                _paint.SetTypeface(Typeface.CreateFromAsset(_context.Assets, fontName));
            }
            else
            {
                _paint.SetTypeface(DefaultTypeFace);
            }
           
            if (canvasClipRect != null)
            {
                // Replace swaps the canvas clip for this rect instead of intersecting with it, and
                // the clip stays on the canvas after the text is drawn.
                _canvas.ClipRect(canvasClipRect, Region.Op.Replace);
            }

            _canvas.DrawText(text, (float)start.X, (float)start.Y, _paint);

            _paint.Reset();
        }

        /// <summary>
        /// Loads the bundled Roboto asset on first read and reuses it for the rest of this
        /// instance's life.
        /// </summary>
        private Typeface DefaultTypeFace
        {
            get
            {
                if (_defaultTypeFace == null)
                {
                    _defaultTypeFace = Typeface.CreateFromAsset(_context.Assets, "Roboto-Regular.ttf");
                }

                return _defaultTypeFace;
            }
        }

        public void DrawRect(Path path, Color rectColor)
        {
            _paint.Color = rectColor;
            _paint.SetStyle(Paint.Style.Fill);
            _canvas.DrawPath(path, _paint);
        }

        /// <summary>
        /// Uses a separate paint that holds only the text size, so the shared paint's state neither
        /// affects nor is affected by the measurement. The float width is truncated to int.
        /// </summary>
        public int MeasureTextWidth(string text, int textSize)
        {
            Paint paint = new Paint()
            {
                TextSize = textSize
            };
            return (int)paint.MeasureText(text);
        }
    }
}
