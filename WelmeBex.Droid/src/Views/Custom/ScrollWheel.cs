/*
 * Draws a sixteen-slot circular dial and turns it in 22.5° steps. ScrollWheel paints concentric
 * rings, one coloured dot per counter and the labels 16 down to 1, with dot colours chosen by the
 * current height state; its Update methods swap that state or list and call Invalidate.
 * ScrollWheelLayout centres a ScrollWheel, pre-rotates it so slot 0 sits at the top, and reports
 * flings through OnRotateNotify without turning anything itself. Turning happens only in OnRotate
 * and OnRotateByPosition, which both animate from the shared _angle; only OnRotateByPosition also
 * updates _currentPosition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using WelmeBex.Droid.Utils;
using WelmeBex.Models;
using WelmeBex.Utils;
using Xamarin.Forms.Platform.Android;
using static WelmeBex.Utils.Constants;
using Color = Android.Graphics.Color;

namespace WelmeBex.Droid.Views.Custom
{
    public class ScrollWheel : View
    {
        int _width;
        int _height;
        /// <summary>
        /// Slot i shows counter 15 - i, so a non-empty list needs at least 16 entries; a shorter
        /// one indexes past its end on the first slot, while null or empty lists draw no dots.
        /// </summary>
        List<Counter> _counters;
        HeightPositionState _heightState;
        Context _context;

        //roChu
        const string colorMidCircle = "#203855";

        //1. LayerTotal
        const string colorTotalCircle = "#031a3a";

        //2. LayerCenter
        const string colorCenter = "#ffffff";
        const string colorCenterCircle = "#374c66";
        const string colorNumber = "#abb4be";

        //3. LayerCircle
        //1. Bien dem
        const string colorUnUsed = "#82d6fd";
        //2.Bien khong gioi han
        const string colorNotLimit = "#7cff93";
        //3. Trong pham vi gioi han
        const string colorLimited = "#fff191";

        /// <summary>
        /// These sizes drive every coordinate in OnDraw, whatever size the view is later measured
        /// at.
        /// </summary>
        public ScrollWheel(Context context, int width, int height, List<Counter> counters, HeightPositionState heightState) : base(context)
        {
            _width = width;
            _height = height;
            _counters = counters;
            _heightState = heightState;
            _context = context;
        }

        protected override void OnDraw(Canvas canvas)
        {
            Paint paint = new Paint();

            paint.Flags = PaintFlags.AntiAlias;
            paint.Color = Color.ParseColor(colorTotalCircle);
            paint.SetStyle(Paint.Style.Fill);
            //Top Circle

            int padding = 0;
            // Layers go back to front with one Paint: the full oval, a disc inset by a sixth of
            // the width, then a centre dot; at width 600 the dot inset is (int)293.7 = 293,
            // leaving a 14 px dot.
            canvas.DrawOval(padding, padding, _width - padding, _height - padding, paint);

            paint.Color = Color.ParseColor(colorCenterCircle);

            padding = _width / 6;
            canvas.DrawOval(padding, padding, _width - padding, _height - padding, paint);

            paint.Color = Color.ParseColor(colorCenter);

            padding = (int)(_width * 0.4895f);
            canvas.DrawOval(padding, padding, _width - padding, _height - padding, paint);

            paint.SetStyle(Paint.Style.Stroke);
            paint.Color = Color.ParseColor(colorMidCircle);
            // The stroke straddles its oval: at width 600 a 100 px stroke around an oval inset 50
            // + 18 = 68 px covers 18 to 118 px from the edge.
            paint.StrokeWidth = _width / 6;

            Path pathOval = new global::Android.Graphics.Path();

            padding = _width / 12 + 18 /*width circle left*/;

            pathOval.AddOval(padding, padding, _width - padding, _height - padding, Path.Direction.Ccw);
            canvas.DrawPath(pathOval, paint);

            if (_counters != null && _counters.Count > 0)
            {
                for (int i = 0; i < _counters.Count && i < 16; i++)
                {
                    var index = 15 - i;

                    // Unlisted height states fall back to the low colour, as Low does.
                    switch (_heightState)
                    {
                        case HeightPositionState.Low:
                            paint.Color = Color.ParseColor(GetColor(_counters[index].ColorLow));
                            break;

                        case HeightPositionState.Middle:
                            paint.Color = Color.ParseColor(GetColor(_counters[index].ColorMiddle));
                            break;

                        case HeightPositionState.High:
                            paint.Color = Color.ParseColor(GetColor(_counters[index].ColorHigh));
                            break;

                        default:
                            paint.Color = Color.ParseColor(GetColor(_counters[index].ColorLow));
                            break;
                    }

                    paint.SetStyle(Paint.Style.Fill);

                    // Angles grow clockwise from the positive x axis because canvas y points down;
                    // slot centres are 11.25° for i = 0 and 33.75° for i = 1.
                    var angle = 22.5f * i + 11.25f;
                    // At width 600 the dot radius is 300 - 293.7 = 6.3 px, about the centre dot's
                    // size, on a circle 10 px inside the outer edge (childRadius 290).
                    var radius = (_width / 2) - this._width * 0.4895f;
                    var childRadius = _width / 2 - 10;

                    double cx = (_width / 2) + childRadius * Math.Cos(angle * Math.PI / 180);
                    double cy = (_height / 2) + childRadius * Math.Sin(angle * Math.PI / 180);

                    canvas.DrawCircle((float)cx, (float)cy, radius, paint);
                }
            }
            for (int i = 0; i < 16; i++)
            {
                Rect textBounds = new Rect();
                // Label i reads 16 - i on arc i, the same 22.5° span as slot i, so label 16 shares
                // slot 0 with counter 15.
                var itemStr = (16 - i).ToString();

                paint.Color = Color.ParseColor(colorNumber);
                paint.StrokeWidth = 1;
                paint.SetStyle(Paint.Style.Fill);
                paint.TextSize = _context.Resources.GetDimensionPixelSize(Resource.Dimension.textLogo);
                paint.GetTextBounds(itemStr, 0, itemStr.Length, textBounds);

                padding = _width / 8;
                Path path = new Path();
                path.AddArc(padding, padding, _width - padding, _height - padding, i * 22.5f, 22.5f);

                // sin(11.25°) ≈ 0.195 approximates half the arc's sweep in radians, so the
                // horizontal offset centres the text along its arc: at width 600 (radius 225)
                // about 43.9 px minus half the text width. The vertical offset of half the text
                // height moves the glyphs off the arc toward the centre.
                canvas.DrawTextOnPath(itemStr, path, (float)((_width / 2 - padding) * Math.Sin(360.0 / 32 * Math.PI / 180)) - textBounds.Width() / 2, (float)(textBounds.Height() / 2), paint);
            }
        }

        internal void UpdateBlaleHeight(HeightPositionState heightState)
        {
            _heightState = heightState;
            Invalidate();
        }

        /// <summary>
        /// The list is kept by reference, so later edits to it show on the next redraw; it must
        /// meet the 16-entry rule of _counters.
        /// </summary>
        internal void UpdateItemSoure(List<Counter> itemsSource)
        {
            _counters = itemsSource;
            Invalidate();
        }

        private string GetColor(ColorBlade colorBlade)
        {
            switch (colorBlade)
            {
                case ColorBlade.UnUsed:
                    return colorUnUsed;

                case ColorBlade.Limited:
                    return colorLimited;

                case ColorBlade.NotLimit:
                    return colorNotLimit;

                default:
                    return colorUnUsed;
            }
        }
    }

    public class ScrollWheelLayout : RelativeLayout, GestureDetector.IOnGestureListener
    {
        int _width;
        int _height;

        GestureDetector _gestureDetector;
        ScrollWheel _scrollWheel;

        /// <summary>
        /// End angle in degrees of the last rotation animation and start of the next; it acts only
        /// through animations, never through the Rotation property.
        /// </summary>
        float _angle;
        /// <summary>
        /// OnFling calls this without a null check, so it must be assigned before the first fling
        /// arrives.
        /// </summary>
        public Action<RotateStatus> OnRotateNotify;

        /// <summary>
        /// Starts at 15, the counter that slot 0 shows at the top after the initial rotation.
        /// </summary>
        int _currentPosition = 15;

        public ScrollWheelLayout(Context context, int w, int h, List<Counter> counters, HeightPositionState heightState) : base(context)
        {
            this._width = w;
            this._height = h;

            _scrollWheel = new ScrollWheel(context, w, h, counters, heightState);
            var layoutParams = new LayoutParams(w, h);
            layoutParams.AddRule(LayoutRules.CenterInParent);

            this.AddView(_scrollWheel, layoutParams);
            // Rotating by -(4 × 22.5 + 11.25) = -101.25° moves slot 0's centre from 11.25° to
            // -90°, straight up, so slot i's centre lies at 22.5i - 90°.
            _scrollWheel.Rotation = _scrollWheel.Rotation - 22.5f * 4 - 11.25f /* half child angle */;

            _gestureDetector = new GestureDetector(this.Context, this);
        }

        /// <summary>
        /// Touch event
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public override bool OnTouchEvent(MotionEvent e)
        {
            return _gestureDetector.OnTouchEvent(e);
        }

        /// <summary>
        /// check direction event OnFling
        /// </summary>
        /// <param name="e1"></param>
        /// <param name="e2"></param>
        /// <param name="velocityX"></param>
        /// <param name="velocityY"></param>
        /// <returns></returns>
        public bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
        {
            Log.Debug("OnFling_Event", "OnFling");

            // The four branches below read a swipe as clockwise or anticlockwise per half of
            // the wheel.
            float up1 = this.Height / 2f - e1.GetY();
            // up is positive above the centre and right is positive right of it, for the fling's
            // start (1) and end (2).
            float up2 = this.Height / 2f - e2.GetY();

            float right1 = e1.GetX() - this.Width / 2f;
            float right2 = e2.GetX() - this.Width / 2f;

            // Both ends in the upper half: moving right is clockwise, reported as Right.
            if ((up1 > 0 && up2 > 0))
            {
                if ((e1.GetX() - e2.GetX()) < 0)
                {
                    Log.Debug("OnFling_Event", "Right");
                    OnRotateNotify(RotateStatus.Right);
                }
                else
                {
                    Log.Debug("OnFling_Event", "Left");
                    OnRotateNotify(RotateStatus.Left);
                }
            }
            else if (up1 < 0 && up2 < 0)
            {
                // In the lower half the mapping flips, so moving left is Right.
                if ((e1.GetX() - e2.GetX()) > 0)
                {
                    Log.Debug("OnFling_Event", "Right");
                    OnRotateNotify(RotateStatus.Right);
                }
                else
                {
                    Log.Debug("OnFling_Event", "Left");
                    OnRotateNotify(RotateStatus.Left);
                }
            }
            else if (up1 < 0 && up2 > 0)
            {
                // An upward swipe across the centre is Left on the right side and Right on the
                // left side; one that also crosses the vertical centre line notifies nothing.
                if (right1 > 0 && right2 > 0)
                {
                    Log.Debug("OnFling_Event", "Left");
                    OnRotateNotify(RotateStatus.Left);
                }
                else if (right1 < 0 && right2 < 0)
                {
                    Log.Debug("OnFling_Event", "Right");
                    OnRotateNotify(RotateStatus.Right);
                }
            }
            else
            {
                // Catches downward swipes across the centre and any start or end exactly on the
                // centre line: Right on the right side, Left on the left.
                if (right1 > 0 && right2 > 0)
                {
                    Log.Debug("OnFling_Event", "Right");
                    OnRotateNotify(RotateStatus.Right);
                }
                else if (right1 < 0 && right2 < 0)
                {
                    Log.Debug("OnFling_Event", "Left");
                    OnRotateNotify(RotateStatus.Left);
                }
            }
            return true;
        }

        internal void UpdateItemSoure(IEnumerable<Counter> itemsSource)
        {
            // ToList copies the sequence into a new list; a null source stays null and the wheel
            // then draws no dots.
            _scrollWheel.UpdateItemSoure(itemsSource?.ToList());
        }

        internal void UpdateBlaleHeight(HeightPositionState heightState)
        {
            _scrollWheel.UpdateBlaleHeight(heightState);
        }

        internal void OnRotate(RotateStatus res)
        {
            if (_scrollWheel == null)
                return;

            switch (res)
            {
                case RotateStatus.None:
                    Log.Debug("OnRotate", "None");
                    break;

                case RotateStatus.Right:
                    Log.Debug("OnRotate", "Right");
                    // Animates +22.5° over 1000 ms, with FillAfter holding the last frame. At
                    // exactly 360 it restarts from 0, so sixteen Rights reach 360 and the
                    // seventeenth animates 0 to 22.5. Multiples of 22.5 are exact in float, so the
                    // == test holds.
                    var animationRight = new RotateAnimation(_angle == 360 ? 0 : _angle, _angle == 360 ? 22.5f : _angle + 22.5f, Dimension.RelativeToSelf, 0.5f, Dimension.RelativeToSelf, 0.5f)
                    {
                        Duration = 1000,
                        Interpolator = new LinearInterpolator(),
                        FillAfter = true,
                        FillEnabled = true
                    };

                    _scrollWheel.StartAnimation(animationRight);
                    _angle = _angle == 360 ? 22.5f : _angle + 22.5f;
                    break;

                case RotateStatus.Left:
                    Log.Debug("OnRotate", "Left");
                    // Mirrors Right, wrapping at -360 to an animation from 0 to -22.5.
                    var animationLeft = new RotateAnimation(_angle == -360 ? 0 : _angle, _angle == -360 ? -22.5f : _angle - 22.5f, Dimension.RelativeToSelf, 0.5f, Dimension.RelativeToSelf, 0.5f)
                    {
                        Duration = 1000,
                        Interpolator = new LinearInterpolator(),
                        FillAfter = true,
                        FillEnabled = true
                    };

                    _scrollWheel.StartAnimation(animationLeft);
                    _angle = _angle == -360 ? -22.5f : _angle - 22.5f;
                    break;
            }
        }

        internal void OnRotateByPosition(int position)
        {
            // Positions outside 0 to 15, or a missing wheel, are ignored.
            if (_scrollWheel == null || position < 0 || position > 15)
                return;

            var y = position - _currentPosition;
            //portion = 15
            float angle;
            // Moving between the range ends takes one step: 0 to 15 (y = 15) turns -22.5° and 15
            // to 0 turns +22.5°; otherwise each unit of y turns 22.5°, so 15 to 12 (y = -3) turns
            // -67.5°.
            if (y == 15)
            {
                angle = _angle - 22.5f;
            }
            else if (y == -15)
            {
                angle = _angle + 22.5f;
            }
            else
            {
                angle = _angle + (22.5f * y);
            }


            var animation = new RotateAnimation(_angle, angle, Dimension.RelativeToSelf, 0.5f, Dimension.RelativeToSelf, 0.5f)
            {
                Duration = 1000,
                Interpolator = new LinearInterpolator(),
                FillAfter = true,
                FillEnabled = true
            };

            _scrollWheel.StartAnimation(animation);
            // C# % keeps the dividend's sign, so -382.5 becomes -22.5; the orientation is
            // unchanged and the next animation starts from the reduced value.
            _angle = angle % 360;
            _currentPosition = position;
        }

        internal void NotifyDataSetChanged()
        {
            // Redraws with the same list, so in-place changes to the counters become visible.
            _scrollWheel?.Invalidate();
        }

        /// <summary>
        /// Returning true on down lets the detector keep receiving the gesture; otherwise no fling
        /// would be reported.
        /// </summary>
        public bool OnDown(MotionEvent e)
        {
            return true;
        }

        public void OnLongPress(MotionEvent e) { }

        /// <summary>
        /// Drags are not consumed, so only flings produce notifications.
        /// </summary>
        public bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
        {
            return false;
        }

        public void OnShowPress(MotionEvent e){ }

        public bool OnSingleTapUp(MotionEvent e)
        {
            return false;//Tap without move
        }
    }
}
