/*
 * Draws the y-axis grid: evenly spaced horizontal lines across the view, each with its value
 * written at the left. UpdateData stores the list and range maximum, then invalidates. Each draw
 * wraps the canvas in a new helper, asks DrawingUtils how many divisions the list needs and draws
 * one line per step from zero up to the maximum. Padding sizes are read lazily into fields that
 * start at -1.
 */
using System.Collections.Generic;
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
using Java.Math;

namespace WelmeBex.Droid
{
    public class Graph_Axis : View
    {
        Context _context;
        DrawingUtils_Android _drawer;
        GraphDatatPoint _point;
        List<GraphDatatPoint> _listData;
        double _maxValueInRange;

        int _verticalPadding = -1;
        int _valueBottomPadding = -1;
        int _leftPadding = -1;
        int _drawAreaHeight = -1;

        #region Constructor
        public Graph_Axis(Context context, ColumnSelectedHandle callback = null) : base(context)
        {
            Initialize(context);
        }

        public Graph_Axis(Context context, IAttributeSet attrs) :
            base(context, attrs)
        {
            Initialize(context);
        }

        public Graph_Axis(Context context, IAttributeSet attrs, int defStyle) :
            base(context, attrs, defStyle)
        {
            Initialize(context);
        }


        void Initialize(Context context)
        {
            _context = context;
        }
        #endregion

        public void UpdateData(List<GraphDatatPoint> datas, int maxValueInRange)
        {
            _listData = datas;
            _maxValueInRange = maxValueInRange;

            Invalidate();
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);

            _drawer = new DrawingUtils_Android(canvas, _context);

            DrawGrid();
        }

        int MaxAxisY
        {
            get
            {
                return Height;
            }
        }

        int TopPadding
        {
            get
            {
                if (_verticalPadding < 0)
                {
                    _verticalPadding = (int)Application.Context.Resources.GetDimension(Resource.Dimension.top_padding_in_graphview);
                }

                return _verticalPadding;
            }
        }

        int ValueBottomPadding
        {
            get
            {
                if (_valueBottomPadding < 0)
                {
                    _valueBottomPadding = (int)(5 * NativeApp_Android.DeviceDensity);
                }

                return _valueBottomPadding;
            }
        }

        double MaxValueInRange
        {
            get
            {
                return _maxValueInRange;
            }
        }

        int LeftPadding
        {
            get
            {
                if (_leftPadding < 0)
                {
                    _leftPadding = (int)Application.Context.Resources.GetDimension(Resource.Dimension.left_padding_in_graphview);
                }

                return _leftPadding;
            }
        }

        /// <summary>
        /// Unlike a column, only the top padding is removed, so the zero line lies on the view's
        /// bottom edge. The value is cached at first read from the height at that time.
        /// </summary>
        int DrawAreaHeight
        {
            get
            {
                if (_drawAreaHeight < 0)
                {
                    _drawAreaHeight = MaxAxisY - TopPadding;
                }

                return _drawAreaHeight;
            }
        }


        int GetColumnHeight(int inputValue)
        {
            return (int)((double)DrawAreaHeight / MaxValueInRange * inputValue);
        }

        private void DrawGrid(int numberLines = 4)
        {
            // The count from DrawingUtils replaces the argument. Counts above 4 are halved until
            // they are at most 4, so 10 becomes 5, then 2.
            numberLines = DrawingUtils.NumberXAxisForDrawing(_listData);

            //reduce the number of lines on yAxis in case this number is greter than 4 => fast drawing
            while(numberLines > 4)
            {
                numberLines = numberLines / 2;
            }

            // A zero or negative count draws nothing, which also avoids dividing by zero in the
            // step below.
            if (numberLines <= 0)
            {
                return;
            }

            // Draws numberLines + 1 lines, including zero. The step is truncated before it is
            // multiplied: max 410 with 4 lines gives step 102, so the lines are labelled 0, 102,
            // 204, 306 and 408.
            for (int i = 0; i <= numberLines; i++)
            {
                var calValue = (int)(_maxValueInRange / numberLines) * i;

                var textColor = Color.ParseColor("#D6D6D6");
                // The line's y is the value's share of the draw area, measured up from the bottom.
                // With height 500, top padding 100 and max 400, value 100 lies at 500 − 0.25 × 400
                // = 400.
                Point start = new Point(0, (int)(MaxAxisY - (double)calValue/ _maxValueInRange * DrawAreaHeight));
                Point end = new Point(Width, start.Y);
                _drawer.DrawLine(start, end, textColor, 2);

                var textSize = (int)(12 * NativeApp_Android.DeviceDensity);
                var width = _drawer.MeasureTextWidth(calValue.ToString(), textSize);

                // The label is centred in the left padding strip and raised by ValueBottomPadding,
                // so it sits just above its line.
                start.X = (LeftPadding - width) / 2;
                start.Y = start.Y - ValueBottomPadding;
                _drawer.DrawText(calValue.ToString(), start, textColor, textSize, 1);
            }
        }
    }
}
