// Stand-in for Mono.Android's Android.Views.View, ViewGroup, Window and LayoutInflater: views that
// keep their properties, children and listeners and draw nothing. Clicks, long clicks and touches
// reach the listeners that the code set; LayoutInflater builds the view tree of a layout in the
// app's Resources/layout.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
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

        /// <summary>
        /// Width and Height are always 0, since nothing is measured or laid out here; on Android
        /// they give the laid-out size.
        /// </summary>
        public int Width { get; }

        public int Height { get; }

        public int PaddingTop { get; private set; }

        public int PaddingRight { get; private set; }

        public int PaddingBottom { get; private set; }

        public Drawable Background { get; set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        float _x;

        public float GetX() => _x;

        public void SetX(float x) => _x = x;

        /// <summary>
        /// The left padding is not kept; Android keeps all four sides.
        /// </summary>
        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);

        public void SetBackgroundDrawable(Drawable drawable) => Background = drawable;

        /// <summary>
        /// resId is ignored and a blank Drawable is set; Android loads that drawable resource.
        /// </summary>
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

        public static View Inflate(Context context, int resource, ViewGroup root) => LayoutInflater.From(context).Inflate(resource, root, root != null);

        /// <summary>
        /// Nothing is redrawn here: OnDraw is never called, unlike Android after invalidation.
        /// </summary>
        public void Invalidate()
        {
        }

        public void BringToFront()
        {
        }

        public bool PostDelayed(Action action, long delayMillis) => new Android.OS.Handler(Android.OS.Looper.MainLooper).PostDelayed(action, delayMillis);

        protected virtual void OnDraw(Canvas canvas)
        {
        }

        /// <summary>Nothing is drawn here, so the flag is not kept.</summary>
        public void SetWillNotDraw(bool willNotDraw)
        {
        }

        IOnClickListener _onClick;
        IOnLongClickListener _onLongClick;
        IOnTouchListener _onTouch;

        /// <summary>As Android: a clickable view takes the touch, and its release is a click.</summary>
        public virtual bool OnTouchEvent(MotionEvent e)
        {
            if (Clickable && Enabled && e.Action == MotionEventActions.Up)
            {
                PerformClick();
            }

            return Clickable;
        }

        /// <summary>A touch on this view: its touch listener, then its Touch handlers, then <see cref="OnTouchEvent"/>, until one takes it.</summary>
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            if (Enabled && _onTouch != null && _onTouch.OnTouch(this, e))
            {
                return true;
            }

            var args = new TouchEventArgs(true, e);
            Touch?.Invoke(this, args);
            return Touch != null && args.Handled || OnTouchEvent(e);
        }

        public bool PerformClick()
        {
            _onClick?.OnClick(this);
            return _onClick != null;
        }

        public bool PerformLongClick() => _onLongClick?.OnLongClick(this) ?? false;

        public void SetOnClickListener(IOnClickListener l)
        {
            _onClick = l;
            Clickable = true;
        }

        /// <summary>
        /// No long press comes from touches here, so this listener runs only through
        /// PerformLongClick; Android also makes the view long-clickable.
        /// </summary>
        public void SetOnLongClickListener(IOnLongClickListener l) => _onLongClick = l;

        public void SetOnTouchListener(IOnTouchListener l) => _onTouch = l;

        public event EventHandler<TouchEventArgs> Touch;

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
    }

    public class ViewGroup : View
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

        public virtual void AddView(View child) => AddView(child, -1, child.LayoutParameters);

        public virtual void AddView(View child, LayoutParams @params) => AddView(child, -1, @params);

        /// <summary>As Android, a child added with no layout parameters gets the defaults (wrap content).</summary>
        public virtual void AddView(View child, int index, LayoutParams @params)
        {
            child.LayoutParameters = @params ?? new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
            // An index out of range appends here; Android throws for an index past the end, and
            // for a child that already has a parent.
            Children.Insert(index < 0 || index > Children.Count ? Children.Count : index, child);
        }

        public virtual void RemoveView(View view)
        {
            Children.Remove(view);
        }

        public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;

        public int ChildCount => Children.Count;

        public View GetChildAt(int index) => index >= 0 && index < Children.Count ? Children[index] : null;

        /// <summary>
        /// Nothing is laid out, so every child is under the finger: unless this group intercepts
        /// the touch, the children are offered it from the top one down, then the group itself.
        /// </summary>
        public override bool DispatchTouchEvent(MotionEvent e)
        {
            return !OnInterceptTouchEvent(e) && Children.AsEnumerable().Reverse().ToList().Any(child => child.Visibility == ViewStates.Visible && child.DispatchTouchEvent(e))
                || base.DispatchTouchEvent(e);
        }

        public class LayoutParams : Java.Lang.Object
        {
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

            /// <summary>
            /// The margins are not kept here.
            /// </summary>
            public void SetMargins(int left, int top, int right, int bottom)
            {
            }
        }
    }

    public class Window : Java.Lang.Object
    {
        internal Window()
        {
        }

        public View DecorView { get; } = new Android.Widget.FrameLayout(Android.App.Application.Context);
    }

    /// <summary>
    /// Inflates a layout of the app's Resources/layout: each tag becomes the view of that class
    /// (Android.Widget, Android.Views, or a full class name), with its android:id and children.
    /// </summary>
    public class LayoutInflater : Java.Lang.Object
    {
        static readonly XNamespace s_android = "http://schemas.android.com/apk/res/android";

        readonly Context _context;

        LayoutInflater(Context context)
        {
            _context = context;
        }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var name = Android.Content.Res.Resources.NameOf("Layout", resource);
            var view = Create(XDocument.Load(Android.Content.Res.Resources.Folder(System.IO.Path.Combine("Resources", "layout", name + ".xml"))).Root);
            if (attachToRoot)
            {
                root.AddView(view);
                return root;
            }

            return view;
        }

        View Create(XElement element)
        {
            var tag = element.Name.LocalName;
            var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(tag, false, true) ?? a.GetType("Android.Widget." + tag) ?? a.GetType("Android.Views." + tag))
                .FirstOrDefault(t => t != null) ?? throw new InflateException("Error inflating class " + tag);
            // The attribute set is always null here, so custom views read no XML attributes;
            // Android passes the parsed ones.
            var view = (View)(type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) })?.Invoke(new object[] { _context, null }) ?? Activator.CreateInstance(type, _context));
            var id = ((string)element.Attribute(s_android + "id"))?.Split('/').Last();
            if (id != null)
            {
                view.Id = Android.Content.Res.Resources.IdOf("Id", id);
            }

            // Only gone is read; invisible, which Android also honors, comes out Visible.
            view.Visibility = (string)element.Attribute(s_android + "visibility") == "gone" ? ViewStates.Gone : ViewStates.Visible;
            view.Clickable = (string)element.Attribute(s_android + "clickable") == "true";
            foreach (var child in element.Elements())
            {
                ((ViewGroup)view).AddView(Create(child));
            }

            return view;
        }
    }

    public class InflateException : Java.Lang.RuntimeException
    {
        public InflateException(string message) : base(message)
        {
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

        public MotionEventActions Action { get; }

        public float GetX() => _x;

        public float GetY() => _y;
    }
}
