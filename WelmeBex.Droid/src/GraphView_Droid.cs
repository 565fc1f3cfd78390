/*
 * Hosts the scrolling graph: a horizontal RecyclerView of bar columns, a scroll bar, a y-axis view
 * and a bottom click area, all found by id among this layout's children. UpdateData is the entry
 * point. It estimates the new scroll range, stores the list and its maximum, finds the children on
 * first use, then refreshes the adapter, scroll bar and axis in that order. Scroll events arrive
 * through ScrollListener, which reports the direction. The handler moves the scroll bar thumb,
 * raises ScrollToEdgeCallback near either end and redraws the bottom area. The appearing animation
 * is loaded once and guarded by a flag that the animation listener methods set and clear.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;
using Android.Graphics;
using Android.Views.Animations;

using WelmeBex.Models;
using WelmeBex.Utils;
using WelmeBex.Views;
using static Android.Views.GestureDetector;
using static Android.Support.V4.View.ViewPager;
using Android.Util;
using static Android.Support.V7.Widget.RecyclerView;
using WelmeBex.Droid.Utils;
using Android.Net;
using Java.Security;
using Android.Support.V4.View;

namespace WelmeBex.Droid
{
    public class GraphView_Droid : RelativeLayout, Android.Views.Animations.Animation.IAnimationListener
    {
        #region Properties
        public List<GraphDatatPoint> ListData
        {
            get
            {
                return _listData;
            }
            set
            {
                _listData = value;
            }
        }
        /// <summary>
        /// DidItemClick and DidClickBottomArea are copied into the adapter and bottom area only
        /// when Init first creates or finds them. They must therefore be set before the first
        /// UpdateData, and later changes do not reach those children.
        /// </summary>
        public ColumnSelectedHandle DidItemClick;
        public Action<bool> ScrollToEdgeCallback;
        public Action DidClickBottomArea;

        int MaxValueInRange
        {
            get
            {
                return _maxValueInRange;
            }
        }

        /// <summary>
        /// Scroll range in pixels. It is read from the recycler only when the stored value is zero
        /// or less, then kept until UpdateData sets it again.
        /// </summary>
        int _contentRange
        {
            get
            {
                if (_range <= 0)
                {
                    _range = _recyclerGraph?.ComputeHorizontalScrollRange() ?? 0;
                }

                return _range;
            }
        }

        private List<GraphDatatPoint> _listData = new List<GraphDatatPoint>();
        /// <summary>
        /// Distance in pixels from either end within which a scroll counts as reaching the edge.
        /// </summary>
        private const int SCROLL_TO_END_OFFSET_THRESHOLD = 200;
        #endregion

        #region UI
        GraphAdapter _grapAdater;
        ScrollBar_Droid _scrollbar;
        RecyclerView _recyclerGraph;
        Graph_Axis _yAxis;
        Graph_Bottom_Click _bttomArea;
        LayoutManager _recyclerLayoutManager;
        Context _context;
        Animation _appearAnimation;
        #endregion

        #region Internal & private variables
        int _maxValueInRange;
        int _range;
        bool _animating;
        /// <summary>
        /// Cached count of columns that fit the recycler width; zero means not yet computed.
        /// </summary>
        int _columVisiableCount;
        bool _leftScroll;
        #endregion

        #region Contructor
        public GraphView_Droid(Context context, ColumnSelectedHandle callback = null) : base(context)
        {
            _context = context;
        }

        public GraphView_Droid(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            _context = context;
        }
        #endregion

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
        }

        #region Public API
        public void InvalidateUI()
        {
            if (_grapAdater != null)
            {
                _grapAdater.NotifyDataSetChanged();
            }
        }

        /// <summary>
        /// Returns early while the animation is running. The flag is set only once the animation
        /// actually starts.
        /// </summary>
        public void ExecuteAppearingAnimation()
        {
            if (_animating)
            {
                return;
            }

            if (_appearAnimation == null)
            {
                _appearAnimation = AnimationUtils.LoadAnimation(_context, Resource.Animation.scaleUpAndDown);
                _appearAnimation.SetAnimationListener(this);
            }

            // Posting with zero delay starts the animation from the message queue, after the
            // current call returns.
            PostDelayed(() => { StartAnimation(_appearAnimation); }, 0);
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Runs on each UpdateData but finds each child only once. The layout must already contain
        /// views with these ids.
        /// </summary>
        private void Init()
        {
            if (_recyclerGraph == null)
            {
                _recyclerGraph = FindViewById<RecyclerView>(Resource.Id.recylerGraph);
                _recyclerGraph.AddOnScrollListener(new ScrollListener(DidScrollHandle, DidScrollStateChangeHandle));

                // Horizontal and not reversed, so list index 0 is the leftmost column.
                _recyclerLayoutManager = new LinearLayoutManager(Android.App.Application.Context, LinearLayoutManager.Horizontal, false);
                _recyclerGraph.SetLayoutManager(_recyclerLayoutManager);
                _grapAdater = new GraphAdapter();
                _recyclerGraph.SetAdapter(_grapAdater);

                // The adapter passes this handler on to each column as it binds it.
                _grapAdater.ItemClickCallback = DidItemClick;
            }

            if (_scrollbar == null)
            {
                _scrollbar = FindViewById<ScrollBar_Droid>(Resource.Id.scroll_bar);
            }

            if (_yAxis == null)
            {
                _yAxis = FindViewById<Graph_Axis>(Resource.Id.graph_axis);
            }

            if (_bttomArea == null)
            {
                _bttomArea = FindViewById<Graph_Bottom_Click>(Resource.Id.bottom_click_area);
                _bttomArea.DidClickArea = DidClickBottomArea;
            }
        }

        public void UpdateData(List<GraphDatatPoint> datas, bool insertTop, int insertedItemsCount)
        {
            // Estimates the range for the new list before the recycler lays out the new items, by
            // scaling the current range by the item count ratio: 2000 px for 20 items becomes 2000
            // × 30 / 20 = 3000 px for 30. On the first call the list is empty, so the null-safe
            // branch runs before Init has found the recycler. The range is then 0, and
            // _contentRange reads it again later.
            if (ListData != null && ListData.Count > 0 && datas != null && datas.Count > 0)
            {
                _range = _recyclerGraph.ComputeHorizontalScrollRange() * datas.Count / ListData.Count;
            }
            else
            {
                _range = _recyclerGraph?.ComputeHorizontalScrollRange() ?? 0;
            }
            
            ListData = datas;

            // The same maximum goes to the adapter, each column and the axis, so bars and grid
            // lines share one scale.
            _maxValueInRange = (int)DrawingUtils.GetMaxYaxisValue(ListData);

            Init();

            UpdateRecylerView(insertTop, insertedItemsCount);
            UpdateScrollBar();

            UpdateAxis();
        }

        private void UpdateAxis()
        {
            if (_yAxis != null)
            {
                _yAxis.UpdateData(ListData, MaxValueInRange);
            }
        }

        /// <summary>
        /// Counts the columns that fit the recycler width, using the column width dimension: 1080
        /// px / 90 px gives 12. While the recycler has no width, the result stays 0 and is computed
        /// again on the next read.
        /// </summary>
        int _graphColumnVivisble
        {
            get
            {
                if (_recyclerGraph != null && _columVisiableCount == 0)
                {
                    var columWidth = (int)Android.App.Application.Context.Resources.GetDimension(Resource.Dimension.width_graph_colum);
                    _columVisiableCount = _recyclerGraph.Width / columWidth;
                }

                return _columVisiableCount;
            }
        }

        /// <summary>
        /// Either reloads everything or reports only the inserted range. A range notification tells
        /// RecyclerView which positions are new instead of rebinding every item.
        /// </summary>
        private void UpdateRecylerView(bool insertTop, int itemsCount)
        {
            // Init creates the adapter and UpdateData calls Init before this method, so the lock
            // object is already set here.
            lock (_grapAdater)
            {
                if (_grapAdater != null)
                {
                    int old = _grapAdater.ItemCount;
                    _grapAdater.SetData(ListData, MaxValueInRange);

                    // A first fill, or a list shorter than two screens of columns, is reloaded in
                    // full and stacked from the end, so the last items sit at the right edge.
                    if (old == 0 || (ListData != null && ListData.Count < (2 * _graphColumnVivisble)))
                    {
                        _grapAdater.NotifyDataSetChanged();

                        if (_recyclerLayoutManager is LinearLayoutManager)
                        {
                            (_recyclerLayoutManager as LinearLayoutManager).StackFromEnd = true;
                        }
                    }
                    else
                    {
                        // Items added at the start of the list are reported as inserted at
                        // position 0.
                        if (insertTop)
                        {
                            _grapAdater.NotifyItemRangeInserted(0, itemsCount);
                        }
                        else
                        {
                            // Appended items occupy the last itemsCount positions: 50 items with
                            // 10 new gives position 40. The start is clamped to 0 when itemsCount
                            // covers the whole list.
                            var index = ListData?.Count ?? 0;
                            index = index - itemsCount > 0 ? index - itemsCount : 0;
                            _grapAdater.NotifyItemRangeInserted(index, itemsCount);

                            var count = ListData?.Count ?? 0;
                            // When the last item is highlighted and more than one older item
                            // precedes the new ones, positions 0 up to the insertion point are
                            // rebound, so those columns redraw with the current data.
                            if (count > 0 && ListData[count - 1].IsHighLight && index > 1 && itemsCount > 0)
                            {
                                _grapAdater.NotifyItemRangeChanged(0, index);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scrolls to the last position, which is the right end of the horizontal list.
        /// </summary>
        public void ScrollToTop()
        {
            if (_listData != null && _listData.Count > 0)
            {
                _recyclerGraph.ScrollToPosition(_listData.Count - 1);
            }
        }

        void InvokeScrollToEdgeCallback(bool isLeftScrolled)
        {
            if (_recyclerGraph == null)
            {
                return;
            }

            _leftScroll = isLeftScrolled;

            // A left scroll reaches the edge when offset ≤ 200. A right scroll reaches it when
            // offset + width + 200 is at least the range: offset 1800, width 1000 and range 3000
            // give 3000 ≥ 3000. The callback runs on every scroll event inside that band, not once
            // per arrival.
            var offset = _recyclerGraph.ComputeHorizontalScrollOffset();
            bool didScrollToEdge = false;
            if (isLeftScrolled)
            {
                if (offset <= GraphView_Droid.SCROLL_TO_END_OFFSET_THRESHOLD)
                {
                    didScrollToEdge = true;
                }
            }
            else
            {
                if (offset + _recyclerGraph.Width + GraphView_Droid.SCROLL_TO_END_OFFSET_THRESHOLD >= _contentRange)
                {
                    didScrollToEdge = true;
                }
            }

            if (didScrollToEdge && ScrollToEdgeCallback != null)
            {
                ScrollToEdgeCallback(isLeftScrolled);
            }
        }

        private void UpdateScrollBar()
        {
            if (_recyclerGraph != null && _scrollbar != null)
            {
                // Fraction of the content up to the viewport's right edge: offset 1000, width 1000
                // and range 4000 give 0.5. The scroll bar places the thumb's right end at this
                // fraction.
                var position = (double)(_recyclerGraph.ComputeHorizontalScrollOffset() + _recyclerGraph.Width) / _contentRange;
                _scrollbar.UpdateOffset(position, _contentRange, _recyclerGraph.Width);
            }
        }
        #endregion

        #region Event handers
        void UpdateBottomArea()
        {
            if (_bttomArea != null)
            {
                _bttomArea.Invalidate();
            }
        }

        /// <summary>
        /// Called on every scroll step, with the direction from ScrollListener.
        /// </summary>
        private void DidScrollHandle(bool isLeftScrolled)
        {
            UpdateScrollBar();
            InvokeScrollToEdgeCallback(isLeftScrolled);
            
            UpdateBottomArea();
        }

        private void DidScrollStateChangeHandle(int state)
        {
        }

        #endregion

        #region Internal classes
        public class GraphAdapter : RecyclerView.Adapter
        {
            public ColumnSelectedHandle ItemClickCallback { get; set; }

            List<GraphDatatPoint> _listData;
            int _maxValueInRange;

            public GraphAdapter() { }

            public GraphAdapter(List<GraphDatatPoint> listData, ColumnSelectedHandle itemClickCallback)
            {
                ItemClickCallback = itemClickCallback;
                _listData = listData;
            }

            public void SetData(List<GraphDatatPoint> listData, int maxValue)
            {
                _listData = listData;
                _maxValueInRange = maxValue;
            }

            public override int ItemCount
            {
                get
                {
                    if (_listData == null)
                    {
                        return 0;
                    }

                    return _listData.Count;
                }
            }

            /// <summary>
            /// Holders are reused, so the callback and data are set again on every bind.
            /// </summary>
            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                if (holder is CustomHolder)
                {
                    var column = (holder as CustomHolder)?.GetView()?.FindViewById<GraphColumn>(Resource.Id.column);
                    if (column != null && position < _listData.Count)
                    {
                        column.DidColumnClick = ItemClickCallback;
                        column.UdpateData(_listData[position], _maxValueInRange);
                    }
                }
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                // Each column comes from column_layout, which must contain a GraphColumn with id
                // column for binding to find it.
                return new CustomHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.column_layout, parent, false));
            }
        }

        public class CustomHolder : RecyclerView.ViewHolder
        {
            View _view;

            public CustomHolder(View view) : base(view)
            {
                _view = view;
            }

            public void UpdateBackgroundColor(Color color)
            {
                _view.SetBackgroundColor(color);
            }

            public View GetView()
            {
                return _view;
            }
        }

        public class ScrollListener : RecyclerView.OnScrollListener
        {
            Action<bool> DidScroll;
            Action<int> DidScrollStateChange;

            public ScrollListener(Action<bool> didScroll, Action<int> didScrollStateChange)
            {
                DidScroll = didScroll;
                DidScrollStateChange = didScrollStateChange;
            }

            public override void OnScrolled(RecyclerView recyclerView, int dx, int dy)
            {
                base.OnScrolled(recyclerView, dx, dy);

                if (DidScroll != null)
                {
                    // A zero or negative dx is reported as a left scroll. RecyclerView also calls
                    // this with dx 0 after a layout change, and that call therefore counts as
                    // left.
                    DidScroll.Invoke(dx <= 0);
                }
            }

            public override void OnScrollStateChanged(RecyclerView recyclerView, int newState)
            {
                base.OnScrollStateChanged(recyclerView, newState);

                if (DidScrollStateChange != null)
                {
                    DidScrollStateChange.Invoke(newState);
                }
            }
        }
        #endregion

        #region Animation listener
        /// <summary>
        /// Cleared when the animation ends, so ExecuteAppearingAnimation can run it again.
        /// </summary>
        public void OnAnimationEnd(Animation animation)
        {
            _animating = false;
        }

        public void OnAnimationRepeat(Animation animation)
        {
        }

        public void OnAnimationStart(Animation animation)
        {
            _animating = true;
        }
        #endregion

    }
}
