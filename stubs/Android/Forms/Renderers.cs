// Stand-in for the renderer bases of Xamarin.Forms.Platform.Android 5.0 (VisualElementRenderer<T>,
// ViewRenderer<TView,TNativeView> and the built-in renderers that the app derives): shells with
// the real shapes. Nothing here creates renderers, so they draw nothing.
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Android.Content;
using Android.Views;
using Android.Widget;
using AView = Android.Views.View;

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement NewElement { get; }

        public TElement OldElement { get; }
    }

    public class VisualElementChangedEventArgs : ElementChangedEventArgs<VisualElement>
    {
        public VisualElementChangedEventArgs(VisualElement oldElement, VisualElement newElement) : base(oldElement, newElement)
        {
        }
    }

    public interface IVisualElementRenderer : IRegisterable, IDisposable
    {
        VisualElement Element { get; }

        AView View { get; }

        event EventHandler<VisualElementChangedEventArgs> ElementChanged;

        void SetElement(VisualElement element);
    }

    /// <summary>FormsViewGroup.dll's base of the renderers.</summary>
    public class FormsViewGroup : ViewGroup
    {
        public FormsViewGroup(Context context) : base(context)
        {
        }
    }

    public class FormsEditText : EditText
    {
        public FormsEditText(Context context) : base(context)
        {
        }
    }

    public abstract class VisualElementRenderer<TElement> : FormsViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context)
        {
        }

        [Obsolete("This constructor is obsolete as of version 2.5. Please use VisualElementRenderer(Context) instead.")]
        protected VisualElementRenderer() : base(Forms.Context)
        {
        }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        public AView View => this;

        public event EventHandler<VisualElementChangedEventArgs> ElementChanged;

        public void SetElement(TElement element)
        {
            var old = Element;
            if (old != null)
            {
                old.PropertyChanged -= OnElementPropertyChanged;
            }

            Element = element;
            if (element != null)
            {
                element.PropertyChanged += OnElementPropertyChanged;
            }

            OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
        }

        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
            ElementChanged?.Invoke(this, new VisualElementChangedEventArgs(e.OldElement, e.NewElement));
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        public override bool OnInterceptTouchEvent(MotionEvent ev) => base.OnInterceptTouchEvent(ev);
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : Xamarin.Forms.View where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        [Obsolete("This constructor is obsolete as of version 2.5. Please use ViewRenderer(Context) instead.")]
        protected ViewRenderer()
        {
        }

        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null)
            {
                RemoveView(Control);
            }

            Control = control;
            AddView(control);
        }
    }

    public abstract class ViewRenderer : ViewRenderer<Xamarin.Forms.View, AView>
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        [Obsolete("This constructor is obsolete as of version 2.5. Please use ViewRenderer(Context) instead.")]
        protected ViewRenderer()
        {
        }
    }

    public class EntryRenderer : ViewRenderer<Entry, FormsEditText>
    {
        public EntryRenderer(Context context) : base(context)
        {
        }

        [Obsolete("This constructor is obsolete as of version 2.5. Please use EntryRenderer(Context) instead.")]
        public EntryRenderer()
        {
        }
    }

    public class DatePickerRenderer : ViewRenderer<DatePicker, EditText>
    {
        public DatePickerRenderer(Context context) : base(context)
        {
        }

        [Obsolete("This constructor is obsolete as of version 2.5. Please use DatePickerRenderer(Context) instead.")]
        public DatePickerRenderer()
        {
        }
    }

    public class TimePickerRenderer : ViewRenderer<TimePicker, EditText>
    {
        public TimePickerRenderer(Context context) : base(context)
        {
        }

        [Obsolete("This constructor is obsolete as of version 2.5. Please use TimePickerRenderer(Context) instead.")]
        public TimePickerRenderer()
        {
        }
    }

    public class ListViewRenderer : ViewRenderer<Xamarin.Forms.ListView, global::Android.Widget.ListView>
    {
        public ListViewRenderer(Context context) : base(context)
        {
        }

        [Obsolete("This constructor is obsolete as of version 2.5. Please use ListViewRenderer(Context) instead.")]
        public ListViewRenderer()
        {
        }
    }

    public class ButtonRenderer : ViewRenderer<Xamarin.Forms.Button, global::Android.Widget.Button>
    {
        public ButtonRenderer(Context context) : base(context)
        {
        }

        [Obsolete("This constructor is obsolete as of version 2.5. Please use ButtonRenderer(Context) instead.")]
        public ButtonRenderer()
        {
        }
    }

    public class LabelRenderer : ViewRenderer<Label, TextView>
    {
        public LabelRenderer(Context context) : base(context)
        {
        }

        [Obsolete("This constructor is obsolete as of version 2.5. Please use LabelRenderer(Context) instead.")]
        public LabelRenderer()
        {
        }
    }

    public class ImageRenderer : ViewRenderer<Image, ImageView>
    {
        public ImageRenderer(Context context) : base(context)
        {
        }

        [Obsolete("This constructor is obsolete as of version 2.5. Please use ImageRenderer(Context) instead.")]
        public ImageRenderer()
        {
        }
    }

    /// <summary>Forms 5's ScrollView renderer; the horizontal scroller sits in the private field _hScrollView.</summary>
    public class ScrollViewRenderer : global::Android.Support.V4.Widget.NestedScrollView, IVisualElementRenderer
    {
        HorizontalScrollView _hScrollView;

        public ScrollViewRenderer(Context context) : base(context)
        {
        }

        [Obsolete("This constructor is obsolete as of version 2.5. Please use ScrollViewRenderer(Context) instead.")]
        public ScrollViewRenderer() : base(Forms.Context)
        {
        }

        public VisualElement Element { get; private set; }

        public AView View => this;

        public event EventHandler<VisualElementChangedEventArgs> ElementChanged;

        public void SetElement(VisualElement element)
        {
            var old = Element;
            Element = element;
            _hScrollView = _hScrollView ?? new HorizontalScrollView(Context);
            OnElementChanged(new VisualElementChangedEventArgs(old, element));
        }

        protected virtual void OnElementChanged(VisualElementChangedEventArgs e) => ElementChanged?.Invoke(this, e);
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self) => self.IsDefault
            ? global::Android.Graphics.Color.Transparent
            : global::Android.Graphics.Color.Argb((int)(self.A * 255), (int)(self.R * 255), (int)(self.G * 255), (int)(self.B * 255));
    }

    /// <summary>The renderer of each element; nothing creates renderers here.</summary>
    public class Platform
    {
        static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> s_renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();

        [Obsolete("CreateRenderer(VisualElement) is obsolete as of version 2.5. Please use CreateRendererWithContext(VisualElement, Context) instead.")]
        public static IVisualElementRenderer CreateRenderer(VisualElement element) => null;

        public static IVisualElementRenderer GetRenderer(VisualElement bindable) => s_renderers.TryGetValue(bindable, out var renderer) ? renderer : null;

        public static void SetRenderer(VisualElement bindable, IVisualElementRenderer value)
        {
            s_renderers.Remove(bindable);
            if (value != null)
            {
                s_renderers.Add(bindable, value);
            }
        }
    }
}
