// Stand-in for Mono.Android's Android.Widget: views that keep their text, images, adapters and
// listeners, and draw nothing; Toast writes to the console. A list asks its adapter for each row
// when the adapter is set or changes; a seek bar reports its changes to its listener.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1,
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    public enum LayoutRules
    {
        AlignParentBottom = 12,
        CenterHorizontal = 14,
        CenterInParent = 13,
        CenterVertical = 15,
    }

    public enum ScrollState
    {
        Idle = 0,
        TouchScroll = 1,
        Fling = 2,
    }

    public class Toast : Java.Lang.Object
    {
        readonly string _text;

        Toast(string text)
        {
            _text = text;
        }

        /// <summary>
        /// The context and duration are ignored here, whereas Android's Toast uses the duration to
        /// decide how long it shows.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        /// <summary>
        /// Writes a console line instead of showing a message on screen as Android does.
        /// </summary>
        public void Show() => Console.WriteLine("TOAST " + _text);
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public Orientation Orientation { get; set; }

        /// <summary>
        /// Ignores the gravity, unlike Android, where it places the children.
        /// </summary>
        public void SetGravity(GravityFlags gravity)
        {
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }

        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            /// <summary>
            /// Ignores the rule, unlike Android, where it positions the child within its parent.
            /// </summary>
            public void AddRule(LayoutRules verb)
            {
            }
        }
    }

    public class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context) : base(context)
        {
        }

        /// <summary>
        /// Does not scroll, unlike Android.
        /// </summary>
        public void SmoothScrollTo(int x, int y)
        {
        }
    }

    public class TextView : View
    {
        public TextView(Context context) : base(context)
        {
        }

        public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public string Text { get; set; }

        public float TextSize { get; set; }

        public GravityFlags Gravity { get; set; }

        /// <summary>
        /// Ignores the color, unlike Android, which draws the text in it.
        /// </summary>
        public void SetTextColor(Color color)
        {
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }

        public EditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }

        public Button(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public Drawable Drawable { get; private set; }

        public void SetImageBitmap(Bitmap bm) => Drawable = new BitmapDrawable(bm);

        /// <summary>
        /// Loads no resource: the id is ignored and an empty drawable is kept, unlike Android,
        /// which loads that image.
        /// </summary>
        public void SetImageResource(int resId) => Drawable = new Drawable();
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context)
        {
        }

        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        int _progress;

        public int Max { get; set; } = 100;

        public int Progress
        {
            get => _progress;
            set => SetProgress(value, false);
        }

        internal void SetProgress(int value, bool fromUser)
        {
            value = Math.Max(0, Math.Min(Max, value));
            if (value != _progress)
            {
                _progress = value;
                OnProgressChanged(fromUser);
            }
        }

        internal virtual void OnProgressChanged(bool fromUser)
        {
        }
    }

    public class AbsSeekBar : ProgressBar
    {
        public AbsSeekBar(Context context) : base(context)
        {
        }

        public AbsSeekBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class SeekBar : AbsSeekBar
    {
        IOnSeekBarChangeListener _listener;

        public SeekBar(Context context) : base(context)
        {
        }

        public SeekBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public void SetOnSeekBarChangeListener(IOnSeekBarChangeListener l) => _listener = l;

        internal override void OnProgressChanged(bool fromUser) => _listener?.OnProgressChanged(this, Progress, fromUser);

        /// <summary>A drag of the thumb. Nothing is laid out here, so the track counts one pixel a step: a touch at x sets progress x.</summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            if (!Enabled)
            {
                return false;
            }

            if (e.Action == MotionEventActions.Down)
            {
                _listener?.OnStartTrackingTouch(this);
            }

            SetProgress((int)Math.Round(e.GetX()), true);
            if (e.Action == MotionEventActions.Up || e.Action == MotionEventActions.Cancel)
            {
                _listener?.OnStopTrackingTouch(this);
            }

            return true;
        }

        public interface IOnSeekBarChangeListener : Android.Runtime.IJavaObject
        {
            void OnProgressChanged(SeekBar seekBar, int progress, bool fromUser);

            void OnStartTrackingTouch(SeekBar seekBar);

            void OnStopTrackingTouch(SeekBar seekBar);
        }
    }

    public interface IAdapter : Android.Runtime.IJavaObject
    {
        int Count { get; }

        Java.Lang.Object GetItem(int position);

        long GetItemId(int position);

        View GetView(int position, View convertView, ViewGroup parent);
    }

    public interface IListAdapter : IAdapter
    {
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        public abstract int Count { get; }

        public abstract Java.Lang.Object GetItem(int position);

        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        /// <summary>Raised by <see cref="NotifyDataSetChanged"/>: the lists that show this adapter ask it for their rows again.</summary>
        internal event Action Changed;

        public virtual void NotifyDataSetChanged() => Changed?.Invoke();
    }

    public class AdapterView : ViewGroup
    {
        public AdapterView(Context context) : base(context)
        {
        }

        /// <summary>A tap on the row at this position: its ItemClick handlers run.</summary>
        public bool PerformItemClick(View view, int position, long id)
        {
            ItemClick?.Invoke(this, new ItemClickEventArgs(this, view, position, id));
            return ItemClick != null;
        }

        /// <summary>Stand-in: a long press on the row at this position, which runs its ItemLongClick handlers.</summary>
        public bool PerformItemLongClick(View view, int position, long id)
        {
            var args = new ItemLongClickEventArgs(true, this, view, position, id);
            ItemLongClick?.Invoke(this, args);
            return ItemLongClick != null && args.Handled;
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                // Keeps only the position, dropping the parent, view and id, unlike Mono.Android's
                // args, which expose them.
                Position = position;
            }

            public int Position { get; }
        }

        public class ItemLongClickEventArgs : EventArgs
        {
            public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id)
            {
                // As with ItemClickEventArgs, the parent, view and id are dropped here.
                Handled = handled;
                Position = position;
            }

            public bool Handled { get; set; }

            public int Position { get; }
        }
    }

    public class AbsListView : AdapterView
    {
        public AbsListView(Context context) : base(context)
        {
        }

        /// <summary>
        /// Ignores the listener, so no scroll callbacks ever come, unlike Android.
        /// </summary>
        public void SetOnScrollListener(IOnScrollListener l)
        {
        }

        public interface IOnScrollListener : Android.Runtime.IJavaObject
        {
            void OnScroll(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount);

            void OnScrollStateChanged(AbsListView view, ScrollState scrollState);
        }
    }

    public class ListView : AbsListView
    {
        IListAdapter _adapter;

        public ListView(Context context) : base(context)
        {
        }

        public IListAdapter Adapter
        {
            get => _adapter;
            set
            {
                if (_adapter is BaseAdapter old)
                {
                    old.Changed -= Populate;
                }

                _adapter = value;
                if (value is BaseAdapter adapter)
                {
                    adapter.Changed += Populate;
                }

                Populate();
            }
        }

        /// <summary>The rows: the adapter's view for each position, each row of before handed back as its convert view.</summary>
        void Populate()
        {
            var rows = Children.ToList();
            Children.Clear();
            for (int i = 0; i < (_adapter?.Count ?? 0); i++)
            {
                // Builds a row for every position at once, unlike Android's ListView, which
                // creates only the visible rows and recycles scrapped ones.
                AddView(_adapter.GetView(i, i < rows.Count ? rows[i] : null, this));
            }
        }
    }
}
