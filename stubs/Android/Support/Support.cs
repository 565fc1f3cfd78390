// Stand-in for the Xamarin.Android.Support libraries (v4 ViewPager, PagerAdapter, FileProvider,
// v7 RecyclerView): they keep their adapters and positions, and draw nothing. A pager asks its
// adapter for every page when the adapter is set or changes.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;

namespace Android.Support.V4.View
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public const int PositionNone = -2;
        public const int PositionUnchanged = -1;

        public abstract int Count { get; }

        /// <summary>Raised by <see cref="NotifyDataSetChanged"/>: the pager that shows this adapter updates its pages.</summary>
        internal event Action Changed;

        public virtual void NotifyDataSetChanged() => Changed?.Invoke();

        public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
        }

        public virtual int GetItemPosition(Java.Lang.Object @object) => PositionUnchanged;

        /// <summary>
        /// This gives null when not overridden, and DestroyItem above does nothing; Android's
        /// PagerAdapter throws for both instead.
        /// </summary>
        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) => null;

        public abstract bool IsViewFromObject(Android.Views.View view, Java.Lang.Object @object);
    }

    public class ViewPager : ViewGroup
    {
        readonly List<KeyValuePair<int, Java.Lang.Object>> _pages = new List<KeyValuePair<int, Java.Lang.Object>>();
        PagerAdapter _adapter;

        public ViewPager(Context context) : base(context)
        {
        }

        public PagerAdapter Adapter
        {
            get => _adapter;
            set
            {
                if (_adapter != null)
                {
                    _adapter.Changed -= Populate;
                    _pages.ForEach(p => _adapter.DestroyItem(this, p.Key, p.Value));
                    _pages.Clear();
                }

                _adapter = value;
                if (value != null)
                {
                    value.Changed += Populate;
                }

                Populate();
            }
        }

        public int CurrentItem { get; private set; }

        /// <summary>
        /// Neither this nor PageScrollStateChanged is ever raised here, since nothing scrolls;
        /// Android raises both while a page moves.
        /// </summary>
        public event EventHandler<PageScrolledEventArgs> PageScrolled;

        public event EventHandler<PageScrollStateChangedEventArgs> PageScrollStateChanged;

        public event EventHandler<PageSelectedEventArgs> PageSelected;

        /// <summary>Shows the page; when it is another page, PageSelected is raised, as after a swipe.</summary>
        public void SetCurrentItem(int item, bool smoothScroll)
        {
            // With no adapter, or an empty one, the item clamps to 0, and PageSelected fires if
            // another page was shown; Android's ViewPager ignores the call then.
            item = Math.Max(0, Math.Min(item, (_adapter?.Count ?? 1) - 1));
            if (item != CurrentItem)
            {
                CurrentItem = item;
                PageSelected?.Invoke(this, new PageSelectedEventArgs(item));
            }
        }

        /// <summary>Every page is kept: a page the adapter no longer holds (PositionNone, or past its count) is destroyed, and a missing one instantiated.</summary>
        void Populate()
        {
            foreach (var page in _pages.Where(p => p.Key >= _adapter.Count || _adapter.GetItemPosition(p.Value) == PagerAdapter.PositionNone).ToList())
            {
                _pages.Remove(page);
                _adapter.DestroyItem(this, page.Key, page.Value);
            }

            for (int i = 0; i < (_adapter?.Count ?? 0); i++)
            {
                if (!_pages.Any(p => p.Key == i))
                {
                    _pages.Add(new KeyValuePair<int, Java.Lang.Object>(i, _adapter.InstantiateItem(this, i)));
                }
            }
        }

        public class PageScrolledEventArgs : EventArgs
        {
            /// <summary>
            /// positionOffsetPixels is dropped here; Android's event args also carry it.
            /// </summary>
            public PageScrolledEventArgs(int position, float positionOffset, int positionOffsetPixels)
            {
                Position = position;
                PositionOffset = positionOffset;
            }

            public int Position { get; }

            public float PositionOffset { get; }
        }

        public class PageScrollStateChangedEventArgs : EventArgs
        {
            public PageScrollStateChangedEventArgs(int state)
            {
                State = state;
            }

            public int State { get; }
        }

        public class PageSelectedEventArgs : EventArgs
        {
            public PageSelectedEventArgs(int position)
            {
                Position = position;
            }

            public int Position { get; }
        }
    }
}

namespace Android.Support.V4.Content
{
    /// <summary>Gives content URIs for files, as the manifest's provider does.</summary>
    public class FileProvider : Java.Lang.Object
    {
        /// <summary>
        /// The URI is built from the file name alone, with no check; Android maps the file through
        /// the provider's configured paths and throws for a file outside them.
        /// </summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) => Android.Net.Uri.Parse("content://" + authority + "/" + file.Name);
    }
}

namespace Android.Support.V4.App
{
    public class ActivityCompat : Java.Lang.Object
    {
    }
}

namespace Android.Support.V4.Widget
{
    public class NestedScrollView : Android.Widget.FrameLayout
    {
        public NestedScrollView(Context context) : base(context)
        {
        }
    }
}

namespace Android.Support.V4.Graphics.Drawable
{
    public static class DrawableCompat
    {
    }
}

namespace Android.Support.V7.Widget
{
    public class RecyclerView : ViewGroup
    {
        public RecyclerView(Context context) : base(context)
        {
        }

        /// <summary>
        /// The adapter is dropped, so OnCreateViewHolder and OnBindViewHolder are never called,
        /// unlike Android.
        /// </summary>
        public void SetAdapter(Adapter adapter)
        {
        }

        public void SetLayoutManager(LayoutManager layout)
        {
        }

        public void AddOnScrollListener(OnScrollListener listener)
        {
        }

        public int ComputeHorizontalScrollOffset() => 0;

        public int ComputeHorizontalScrollRange() => 0;

        public void ScrollToPosition(int position)
        {
        }

        public abstract class Adapter : Java.Lang.Object
        {
            public abstract int ItemCount { get; }

            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

            public void NotifyDataSetChanged()
            {
            }

            public void NotifyItemRangeChanged(int positionStart, int itemCount)
            {
            }

            public void NotifyItemRangeInserted(int positionStart, int itemCount)
            {
            }
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
        }

        public abstract class OnScrollListener : Java.Lang.Object
        {
            public virtual void OnScrolled(RecyclerView recyclerView, int dx, int dy)
            {
            }

            public virtual void OnScrollStateChanged(RecyclerView recyclerView, int newState)
            {
            }
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(Android.Views.View itemView)
            {
                ItemView = itemView;
            }

            public Android.Views.View ItemView { get; }
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = 0;

        public LinearLayoutManager(Context context, int orientation, bool reverseLayout)
        {
        }

        public bool StackFromEnd { get; set; }
    }
}
