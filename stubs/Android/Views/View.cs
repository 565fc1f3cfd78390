// Stand-in for Mono.Android's Android.Views.View, ViewGroup and Window: shells that keep their
// properties, children and listeners, and draw nothing.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    public enum WindowFeatures
    {
        NoTitle = 1,
    }

    [Flags]
    public enum SoftInput
    {
        AdjustResize = 16,
        AdjustPan = 32,
    }

    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0,
        Left = 3,
        Right = 5,
        Top = 48,
        Bottom = 80,
        CenterVertical = 16,
        CenterHorizontal = 1,
        Center = 17,
    }

    public class View : Java.Lang.Object
    {
        readonly List<View> _children = new List<View>();

        public View(Context context)
        {
            Context = context;
        }

        public View(Context context, IAttributeSet attrs) : this(context)
        {
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context)
        {
        }

        public View(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
        {
        }

        internal List<View> Children => _children;

        public Context Context { get; }

        public Android.Content.Res.Resources Resources => Context?.Resources ?? Android.App.Application.Context.Resources;

        public int Id { get; set; }

        public Java.Lang.Object Tag { get; set; }

        public ViewStates Visibility { get; set; }

        public bool Enabled { get; set; } = true;

        public bool Clickable { get; set; }

        public bool Selected { get; set; }

        public bool ClipToOutline { get; set; }

        public bool HorizontalScrollBarEnabled { get; set; }

        public float Alpha { get; set; } = 1f;

        public float Rotation { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public int PaddingLeft { get; private set; }

        public int PaddingTop { get; private set; }

        public int PaddingRight { get; private set; }

        public int PaddingBottom { get; private set; }

        public Drawable Background { get; set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public IViewParent Parent { get; internal set; }

        float _x;

        public float GetX() => _x;

        public void SetX(float x) => _x = x;

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);

        public void SetBackgroundDrawable(Drawable drawable) => Background = drawable;

        public void SetBackgroundResource(int resId) => Background = new Drawable();

        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        public View FindViewById(int id)
        {
            if (Id == id)
            {
                return this;
            }

            foreach (var child in _children)
            {
                var found = child.FindViewById(id);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        public static View Inflate(Context context, int resource, ViewGroup root) => LayoutInflater.From(context).Inflate(resource, root);

        public void Invalidate()
        {
        }

        public void RequestLayout()
        {
        }

        public void BringToFront()
        {
        }

        public bool Post(Action action) => new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(action);

        public bool PostDelayed(Action action, long delayMillis) => new Android.OS.Handler(Android.OS.Looper.MainLooper).PostDelayed(action, delayMillis);

        protected virtual void OnDraw(Canvas canvas)
        {
        }

        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
        }

        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
        }

        public virtual bool OnTouchEvent(MotionEvent e) => false;

        public virtual bool DispatchTouchEvent(MotionEvent e) => OnTouchEvent(e);

        internal IOnClickListener ClickListener { get; private set; }

        internal IOnLongClickListener LongClickListener { get; private set; }

        internal IOnTouchListener TouchListener { get; private set; }

        public void SetOnClickListener(IOnClickListener listener) => ClickListener = listener;

        public void SetOnLongClickListener(IOnLongClickListener listener) => LongClickListener = listener;

        public void SetOnTouchListener(IOnTouchListener listener) => TouchListener = listener;

        public event EventHandler Click;

        public event EventHandler<LongClickEventArgs> LongClick;

        public event EventHandler<TouchEventArgs> Touch;

        /// <summary>Does what a tap on the view does: its click listener and Click handlers.</summary>
        public bool PerformClick()
        {
            ClickListener?.OnClick(this);
            Click?.Invoke(this, EventArgs.Empty);
            return ClickListener != null || Click != null;
        }

        public bool PerformLongClick()
        {
            LongClick?.Invoke(this, new LongClickEventArgs(true));
            return LongClickListener?.OnLongClick(this) ?? false;
        }

        public void StartAnimation(Android.Views.Animations.Animation animation)
        {
        }

        public void ClearAnimation()
        {
        }

        public interface IOnClickListener : Android.Runtime.IJavaObject
        {
            void OnClick(View v);
        }

        public interface IOnLongClickListener : Android.Runtime.IJavaObject
        {
            bool OnLongClick(View v);
        }

        public interface IOnTouchListener : Android.Runtime.IJavaObject
        {
            bool OnTouch(View v, MotionEvent e);
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }

            public MotionEvent Event { get; }
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled)
            {
                Handled = handled;
            }

            public bool Handled { get; set; }
        }
    }

    public interface IViewParent : Android.Runtime.IJavaObject
    {
    }

    public class ViewGroup : View, IViewParent
    {
        public ViewGroup(Context context) : base(context)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public ViewGroup(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public int ChildCount => Children.Count;

        public View GetChildAt(int index) => index >= 0 && index < Children.Count ? Children[index] : null;

        public virtual void AddView(View child) => AddView(child, -1, child.LayoutParameters);

        public virtual void AddView(View child, LayoutParams @params) => AddView(child, -1, @params);

        public virtual void AddView(View child, int index) => AddView(child, index, child.LayoutParameters);

        public virtual void AddView(View child, int index, LayoutParams @params)
        {
            child.LayoutParameters = @params;
            child.Parent = this;
            Children.Insert(index < 0 || index > Children.Count ? Children.Count : index, child);
        }

        public virtual void RemoveView(View view)
        {
            Children.Remove(view);
            view.Parent = null;
        }

        public virtual void RemoveAllViews() => Children.Clear();

        public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public LayoutParams(LayoutParams source) : this(source.Width, source.Height)
            {
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            public MarginLayoutParams(LayoutParams source) : base(source)
            {
            }

            public int LeftMargin { get; set; }

            public int TopMargin { get; set; }

            public int RightMargin { get; set; }

            public int BottomMargin { get; set; }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }
        }
    }

    public class Window : Java.Lang.Object
    {
        internal Window()
        {
        }

        public View DecorView { get; } = new Android.Widget.FrameLayout(Android.App.Application.Context);

        public void SetSoftInputMode(SoftInput mode)
        {
        }
    }

    /// <summary>Inflates a layout as a shell: an empty FrameLayout with no children.</summary>
    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context _context;

        LayoutInflater(Context context)
        {
            _context = context;
        }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = new Android.Widget.FrameLayout(_context);
            if (attachToRoot)
            {
                root.AddView(view);
                return root;
            }

            return view;
        }
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
        readonly float _x;
        readonly float _y;

        public MotionEvent(MotionEventActions action, float x, float y)
        {
            Action = action;
            _x = x;
            _y = y;
        }

        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState) => new MotionEvent(action, x, y);

        public MotionEventActions Action { get; }

        public MotionEventActions ActionMasked => Action;

        public float GetX() => _x;

        public float GetY() => _y;

        public float RawX => _x;

        public float RawY => _y;
    }
}
