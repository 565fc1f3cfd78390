// Stand-in for the Xamarin.Android.Support libraries (v4 ViewPager, PagerAdapter, FileProvider,
// v7 RecyclerView): shells that keep their adapters and positions, and draw nothing.
using System;
using Android.Content;
using Android.Views;

namespace Android.Support.V4.View
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public const int PositionNone = -2;
        public const int PositionUnchanged = -1;

        public abstract int Count { get; }

        public virtual void NotifyDataSetChanged()
        {
        }

        public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
        }

        public virtual int GetItemPosition(Java.Lang.Object @object) => PositionUnchanged;

        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) => null;

        public abstract bool IsViewFromObject(Android.Views.View view, Java.Lang.Object @object);
    }

    public class ViewPager : ViewGroup
    {
        public ViewPager(Context context) : base(context)
        {
        }

        public PagerAdapter Adapter { get; set; }

        public event EventHandler<PageScrolledEventArgs> PageScrolled;

        public event EventHandler<PageScrollStateChangedEventArgs> PageScrollStateChanged;

        public event EventHandler<PageSelectedEventArgs> PageSelected;

        public void SetCurrentItem(int item, bool smoothScroll)
        {
        }

        public class PageScrolledEventArgs : EventArgs
        {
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
