/*
 * A single bar of the graph, as a custom view bound to one data point and the range maximum
 * through UdpateData. On each draw it wraps the canvas in a new drawing helper and fills a bar
 * whose height is the point's share of the maximum. It then writes the point's name below the axis
 * and, for highlighted points, the year and the highlight text. A touch listener records where a
 * press lands so the bar redraws dimmed while pressed; a release clears that position and passes
 * the point to the click callback. Padding sizes are read lazily and cached in fields that start
 * at -1.
 */
using System;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Support.V4.Graphics.Drawable;
using Android.Util;
using Android.Views;
using Android.Widget;

using WelmeBex.Droid.Utils;
using WelmeBex.Models;
using WelmeBex.Utils;
using WelmeBex.Views;

using Java.Util.Jar;

namespace WelmeBex.Droid
{
    public class GraphColumn : View, View.IOnTouchListener
    {
        #region Proepties
        public ColumnSelectedHandle DidColumnClick;
        #endregion

        #region UI
        Context _context;
        DrawingUtils_Android _drawer;
        #endregion

        #region Internal varibles
        /// <summary>
        /// Last press position in view pixels. A value of -1 after a release or cancel means no
        /// press, and both are 0 before any touch.
        /// </summary>
        int _xPosTouch;
        int _yPosTouch;
        GraphDatatPoint _point;
        /// <summary>
        /// A value of -1 marks each of these as not yet loaded. The matching property fills it on
        /// first read and keeps it.
        /// </summary>
        int _maxValueInRange = -1;
        int _verticalPadding = -1;
        int _topPadding = -1;
        int _horizontalPadding = -1;
        int _drawAreaHeight = -1;
        #endregion

        public GraphColumn(Context context, ColumnSelectedHandle callback = null) : base(context)
        {
            Initialize(context);
            DidColumnClick = callback;
        }

        public GraphColumn(Context context, IAttributeSet attrs) :
            base(context, attrs)
        {
            Initialize(context);
        }

        public GraphColumn(Context context, IAttributeSet attrs, int defStyle) :
            base(context, attrs, defStyle)
        {
            Initialize(context);
        }

        void Initialize(Context context)
        {
            ClipToOutline = true;
            _context = context;
            // The view handles its own touches, so OnTouch below receives each press and release
            // on the bar.
            SetOnTouchListener(this);
        }

        /// <summary>
        /// Does not invalidate. The adapter calls this while binding, before the column is drawn.
        /// </summary>
        public void UdpateData(GraphDatatPoint point, int maxValue)
        {
            _point = point;
            _maxValueInRange = maxValue;
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);

            _drawer = new DrawingUtils_Android(canvas, _context);

            DrawColumn(_point, 0);
            DrawXAxisValue();

            DrawHighlight();
        }

        int MaxAxisY
        {
            get
            {
                return Height;
            }
        }

        int BottomPadding
        {
            get
            {
                if (_verticalPadding < 0)
                {
                    _verticalPadding = (int)Application.Context.Resources.GetDimension(Resource.Dimension.bottom_padding);
                }

                return _verticalPadding;
            }
        }

        int TopPadding
        {
            get
            {
                if (_topPadding < 0)
                {
                    _topPadding = (int)Application.Context.Resources.GetDimension(Resource.Dimension.top_padding_in_graphview);
                }

                return _topPadding;
            }
        }

        int HorizontalPadding
        {
            get
            {
                if (_horizontalPadding < 0)
                {
                    _horizontalPadding = (int)(10 * NativeApp_Android.DeviceDensity);
                }

                return _horizontalPadding;
            }
        }

        /// <summary>
        /// Height left for bars after removing the bottom and top padding. It is cached at first
        /// read, so it reflects the view height at that moment.
        /// </summary>
        int DrawAreaHeight
        {
            get
            {
                if (_drawAreaHeight < 0)
                {
                    _drawAreaHeight = MaxAxisY - BottomPadding - TopPadding;
                }

                return _drawAreaHeight;
            }
        }

        /// <summary>
        /// Scales a value to pixels by its share of the maximum: value 30 with max 120 and a 400 px
        /// draw area gives 0.25 × 400 = 100 px.
        /// </summary>
        int GetColumnHeight(int inputValue)
        {
            return (int)((double)inputValue / _maxValueInRange * DrawAreaHeight);
        }

        void DrawColumn(GraphDatatPoint point, int index, bool isDrawValue = false)
        {
            int left = HorizontalPadding;
            int right = Width - HorizontalPadding;
            int bottom = MaxAxisY - BottomPadding;
            int top = bottom - GetColumnHeight((int)point.Value);

            // The path runs from bottom-left up, across and down. The fill style set in DrawRect
            // closes it into a rectangle as wide as the view less HorizontalPadding on each side.
            Path path = new Path();


            path.MoveTo(left, bottom);
            path.LineTo(left, top);
            path.LineTo(right, top);
            path.LineTo(right, bottom);

            var color = point.IsHighLight ? Color.ParseColor("#03AAD6") : Color.ParseColor("#064380");

            // While a press lies inside the bar, the same colour is drawn with alpha 100 of 255,
            // so the pressed bar shows partly transparent.
            if (_xPosTouch >= left && _xPosTouch <= right && _yPosTouch >= top && _yPosTouch <= bottom)
            {
                color = Color.Argb(100, color.R, color.G, color.B);
            }

            _drawer.DrawRect(path, color);


            // The value label is drawn only when isDrawValue is true, centred over the bar 50 px
            // above its top. With left 10, right 90 and text 20 px wide, startX is 10 + 40 − 10 =
            // 40.
            if (isDrawValue)
            {
                var textSize = (int)(15 * NativeApp_Android.DeviceDensity);
                var textColor = Color.ParseColor("#D6D6D6");
                var textWidth = _drawer.MeasureTextWidth(point.Value.ToString(), textSize);
                var startX = left + (right - left) / 2 - textWidth / 2;
                var startY = top - 50; //depend on device resolution
                var start = new Point(startX, startY);

                _drawer.DrawText(point.Value.ToString(), start, textColor, textSize, 1);
            }
        }

        private void DrawHighlight()
        {
            if(_point.IsHighLight)
            {
                var textSize = (int)(10 * NativeApp_Android.DeviceDensity);
                var textColor = Color.ParseColor("#888888");
                // The year is centred on the column width and placed 50 density units below the
                // axis line, under the point name, which sits at 35.
                var textWidth = _drawer.MeasureTextWidth(_point.PointDate.Year.ToString(), textSize);
                var startX = (Width - textWidth) / 2;
                var startY = (int)(MaxAxisY - BottomPadding + 50 * NativeApp_Android.DeviceDensity); //depend on device resolution
                var start = new Point(startX, startY);

                _drawer.DrawText(_point.PointDate.Year.ToString(), start, textColor, textSize, 1);

                textWidth = _drawer.MeasureTextWidth(_point.HightLightInfo.ToString(), textSize);
                startX = (Width - textWidth) / 2;
                textColor = Color.ParseColor("#03AAD6");
                startY = (int)(MaxAxisY - BottomPadding + 65 * NativeApp_Android.DeviceDensity); //depend on device resolution
                start = new Point(startX, startY);

                // When the highlight text is wider than the column, centring gives a negative
                // startX. The clip is then replaced by the canvas bounds grown by that overflow:
                // startX −12 gives a rect from (−12, −12) to (W + 24, H + 24).
                Rect rect = null;
                if (startX < 0)
                {
                    rect = new Rect(-Math.Abs(startX), -Math.Abs(startX), _drawer.Canvas.Width + 2 * Math.Abs(startX), _drawer.Canvas.Height + 2 * Math.Abs(startX));
                }

                _drawer.DrawText(_point.HightLightInfo.ToString(), start, textColor, textSize, 1, null, rect);
            }
        }

        private void DrawXAxisValue()
        {
            // If no point is bound yet, or its name is flagged hidden, nothing is written under
            // the bar.
            if (_point == null || !_point.IsShowPointName)
            {
                return;
            }

            var textSize = (int)(12 * NativeApp_Android.DeviceDensity);
            var textWidth = _drawer.MeasureTextWidth(_point.PointName, textSize);
            var startX = (Width - textWidth) / 2;
            var startY = (int)(MaxAxisY - BottomPadding + 35* NativeApp_Android.DeviceDensity); //depend on device resolution

            var textColor = Color.ParseColor("#888888");

            Rect rect = null;
            if(startX < 0)
            {
                rect = new Rect(-Math.Abs(startX), -Math.Abs(startX), _drawer.Canvas.Width + 2 * Math.Abs(startX), _drawer.Canvas.Height + 2 * Math.Abs(startX));
            }
            _drawer.DrawText(_point.PointName, new Point(startX, startY), textColor, textSize, 1, null, rect);
        }

        #region Event handlers
        /// <summary>
        /// Returning true for every action keeps this view receiving the rest of the gesture. Moves
        /// are not handled, so the stored position stays at the press point until release or
        /// cancel.
        /// </summary>
        public bool OnTouch(View v, MotionEvent e)
        {
            switch (e.Action)
            {
                case MotionEventActions.Up:
                    _xPosTouch = -1;
                    _yPosTouch = -1;

                    // The callback runs on every release, including releases outside the bar, and
                    // receives the bound point.
                    if (DidColumnClick != null)
                    {
                        DidColumnClick(_point);
                    }
                    // Redraws so the bar loses its dimmed colour.
                    Invalidate();
                    break;
                case MotionEventActions.Down:
                    _xPosTouch = (int)e.GetX();
                    _yPosTouch = (int)e.GetY();

                    Invalidate();
                    break;
                case MotionEventActions.Cancel:
                    _xPosTouch = -1;
                    _yPosTouch = -1;
                    Invalidate();
                    break;
            }

            return true;
        }
        #endregion
    }
}
