/*
 * Draws a horizontal scroll indicator: a rounded grey track and a darker thumb sized and placed
 * from the values passed to UpdateOffset, which invalidates to redraw. GraphView_Droid supplies
 * the offset fraction, content range and viewport width on each scroll.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Widget;
using WelmeBex.Models;

namespace WelmeBex.Droid
{
    public class ScrollBar_Droid : LinearLayout
    {
        const int HORIZONTAL_PADDING = 1;
        const int VERTICAL_PADDING = 1;
        const int MAX_THUMB_WIDTH = 50; //in pixel
        const int MIN_THUMB_WIDTH = 15; //in pixel

        double _offsetPosition;
        int _contentRange;
        int _viewportRange;

        Canvas _canvas;
        Context _context;
        DrawingUtils_Android _drawer;

        #region Constructor
        public ScrollBar_Droid(Context context) :
            base(context)
        {
            Initialize(context);
        }

        public ScrollBar_Droid(Context context, IAttributeSet attrs) :
            base(context, attrs)
        {
            Initialize(context);
        }
        #endregion

        #region Event handlers
        void Initialize(Context context)
        {
            _context = context;
            // As a view group, LinearLayout skips OnDraw by default. Clearing this flag lets the
            // track and thumb be drawn.
            SetWillNotDraw(false);
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);

            _canvas = canvas;
            _drawer = new DrawingUtils_Android(_canvas, _context);

            DrawBackGround();
            DrawThumb();
        }
        #endregion

        #region DRAWING
        private void DrawBackGround()
        {
            RectF rect = new RectF(HORIZONTAL_PADDING, VERTICAL_PADDING, Width - HORIZONTAL_PADDING, Height - VERTICAL_PADDING);

            var color = Color.ParseColor("#D6D6D6");
            _drawer.DrawRounedRect(rect, color, 5);
        }

        private void DrawThumb()
        {
            var thumbWidth = CalculateThumbWidth();
            var left = CaclculateThumbPosition();
            var right = left + thumbWidth;

            var color = Color.ParseColor("#888888");

            RectF rect = new RectF(left, VERTICAL_PADDING, right, Height - VERTICAL_PADDING);
            _drawer.DrawRounedRect(rect, color, 5);
        }
        #endregion

        #region Calculate for drawing
        private int CalculateThumbWidth()
        {
            // The thumb width is the visible share of the content times the bar width: 1000 of
            // 4000 px on a 200 px bar gives 50 px. With no content range, the thumb fills the bar.
            var ratio = (_contentRange > 0) ? ((double)_viewportRange) / ((double)_contentRange) : 1;
            var calculated = (int)(ratio * Width);

            return calculated;
        }

        private int CaclculateThumbPosition()
        {
            var thumbWidth = CalculateThumbWidth();
            var scollWidth = Width - 2 * HORIZONTAL_PADDING;
            // The offset marks the viewport's right end, so the thumb's left edge is that point
            // minus the thumb width. An offset of 0.5 with width 202 gives 100 − 50 = 50, and
            // results at or below zero are pinned to 0.
            var leftPosition = (int)(_offsetPosition * scollWidth) - thumbWidth;
            leftPosition = leftPosition <= 0 ? 0 : leftPosition;

            return leftPosition;
        }
        #endregion

        #region Public API
        public void UpdateOffset(double offset, int contentRange, int viewportRange)
        {
            _offsetPosition = offset;
            _contentRange = contentRange;
            _viewportRange = viewportRange;

            this.Invalidate();
        }
        #endregion
    }
}
