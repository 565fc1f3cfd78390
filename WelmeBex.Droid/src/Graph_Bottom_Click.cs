/*
 * A touchable Android view that covers its whole area with a light, see-through grey while a
 * finger is down, stays transparent otherwise, and raises DidClickArea when the press starts.
 * Initialize makes the view its own touch listener. OnTouch sets or clears the shared _onTouch
 * flag and calls Invalidate. That leads to OnDraw, which wraps the current canvas in a new drawing
 * helper, and DrawBackground reads the flag to choose the fill colour.
 */
using System;
using Android.App;
using Android.Content;
using Android.Provider;
using WelmeBex.Views;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Android.OS;
using Android.Views;
using Java.Lang;

namespace WelmeBex.Droid
{
    public class Graph_Bottom_Click : View, View.IOnTouchListener
    {
        /// <summary>
        /// Raised on touch-down, not on release, so it fires even if the gesture is later
        /// cancelled. The null-conditional invoke makes a subscriber optional.
        /// </summary>
        public Action DidClickArea;
        private Context _context;
        private DrawingUtils_Android _drawer;
        private bool _onTouch;

        public Graph_Bottom_Click(Context context, ColumnSelectedHandle callback = null) : base(context)
        {
            Initialize(context);
        }

        public Graph_Bottom_Click(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context);
        }

        public Graph_Bottom_Click(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize(context);
        }

        private void Initialize(Context context)
        {
            _context = context;
            SetOnTouchListener(this);
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
            // The helper wraps the canvas passed to this draw pass, so it is rebuilt on every
            // OnDraw rather than kept from an earlier one.
            _drawer = new DrawingUtils_Android(canvas, _context);
            DrawBackground();
        }

        private void DrawBackground()
        {
            var color = new Color();
            if(_onTouch)
            {
                // An alpha of 100 out of 255 gives about 39% opacity over the light grey.
                color = Color.Argb(100, 214,214,214);
            }
            else
            {
                color = Color.Transparent;
            }

            int bL = 0;
            int bR = this.Width;
            int bB = this.Height;
            int bT = 0;

            // The path runs from the bottom-left corner up the left edge, across the top and down
            // the right edge, spanning the full current Width and Height. DrawRect is given this
            // path and the chosen colour.
            Path path = new Path();
            path.MoveTo(bL, bB);
            path.LineTo(bL, bT);
            path.LineTo(bR, bT);
            path.LineTo(bR, bB);

            _drawer.DrawRect(path, color);
        }

        public bool OnTouch(View v, MotionEvent e)
        {
            switch(e.Action)
            {
                case MotionEventActions.Down:
                    _onTouch = true;
                    DidClickArea?.Invoke();
                    Invalidate();
                    break;

                case MotionEventActions.Up:
                case MotionEventActions.Cancel:
                    _onTouch = false;
                    Invalidate();
                    break;

                default:
                    break;
            }

            // Returning true claims every event, Move included, so the view keeps getting the Up
            // or Cancel that clears the highlight.
            return true;
        }

    }
}
