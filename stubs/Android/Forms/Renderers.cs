// Stand-in for the renderer bases of Xamarin.Forms.Platform.Android 5.0 (VisualElementRenderer<T>,
// ViewRenderer<TView,TNativeView> and the built-in renderers that the app derives), with the real
// shapes, and for its Platform: when a page shows, each element of it whose type has a renderer
// exported with ExportRenderer gets one, as Platform.CreateRendererWithContext makes it; elements
// added later get theirs, and a removed element's renderer is disposed. A list's rows are made, as
// its renderer makes them, and their views get renderers too. The built-in renderers
// make their native controls; a button's click and a tap on an element with a tap gesture reach
// Forms. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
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

        /// <summary>As Forms' gesture handling: the release of a touch taps the element's single-tap recognizers.</summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            var taps = (Element as Xamarin.Forms.View)?.GestureRecognizers.OfType<TapGestureRecognizer>().Where(t => t.NumberOfTapsRequired == 1).ToList();
            if (e.Action == MotionEventActions.Up)
            {
                taps?.ForEach(t => t.SendTapped((Xamarin.Forms.View)(VisualElement)Element));
            }

            return taps?.Count > 0 || base.OnTouchEvent(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Element != null)
            {
                Element.PropertyChanged -= OnElementPropertyChanged;
                if (Platform.GetRenderer(Element) == this)
                {
                    Platform.SetRenderer(Element, null);
                }
            }

            base.Dispose(disposing);
        }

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

        /// <summary>The native control that the element gets when it has none yet; null: none.</summary>
        protected virtual TNativeView CreateNativeControl() => null;

        protected override void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
            // Makes the control for any renderer that overrides CreateNativeControl; Forms'
            // ViewRenderer makes none itself, and each renderer calls SetNativeControl in its own
            // OnElementChanged.
            if (Control == null && e.NewElement != null && CreateNativeControl() is TNativeView control)
            {
                SetNativeControl(control);
            }

            base.OnElementChanged(e);
        }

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

    /// <summary>
    /// Only the control is made: the element's Text and other properties are not copied to it, nor
    /// typing back to the element, unlike Forms' renderers, which keep the two in step.
    /// </summary>
    public class EntryRenderer : ViewRenderer<Entry, FormsEditText>
    {
        public EntryRenderer(Context context) : base(context)
        {
        }

        [Obsolete("This constructor is obsolete as of version 2.5. Please use EntryRenderer(Context) instead.")]
        public EntryRenderer()
        {
        }

        protected override FormsEditText CreateNativeControl() => new FormsEditText(Context);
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

        /// <summary>
        /// No date dialog opens when the control is clicked, unlike Forms' DatePickerRenderer.
        /// </summary>
        protected override EditText CreateNativeControl() => new EditText(Context);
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

        /// <summary>
        /// No time dialog opens when the control is clicked, unlike Forms' TimePickerRenderer.
        /// </summary>
        protected override EditText CreateNativeControl() => new EditText(Context);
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

        /// <summary>As the platform's list, whose row 0 is its header: a tap on a row taps the Forms list's row above it.</summary>
        protected override global::Android.Widget.ListView CreateNativeControl()
        {
            var list = new global::Android.Widget.ListView(Context);
            list.ItemClick += (sender, e) => Element.NotifyRowTapped(e.Position - 1, null);
            return list;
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

        /// <summary>A click on the native button clicks the Forms button (its command, then its Clicked handlers).</summary>
        protected override global::Android.Widget.Button CreateNativeControl()
        {
            var button = new global::Android.Widget.Button(Context);
            button.SetOnClickListener(new ClickListener(this));
            return button;
        }

        sealed class ClickListener : Java.Lang.Object, AView.IOnClickListener
        {
            readonly ButtonRenderer _renderer;

            public ClickListener(ButtonRenderer renderer)
            {
                _renderer = renderer;
            }

            public void OnClick(AView v) => ((IButtonController)_renderer.Element)?.SendClicked();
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

        protected override TextView CreateNativeControl() => new TextView(Context);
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

        protected override ImageView CreateNativeControl() => new ImageView(Context);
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

        /// <summary>
        /// Only records the element: no ScrollToRequested or property changes are handled, as
        /// Forms' ScrollViewRenderer does, so nothing here scrolls or reports a scroll as finished.
        /// </summary>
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

    /// <summary>The renderer of each element, made as the platform makes it when it shows a page.</summary>
    public class Platform
    {
        public static readonly BindableProperty RendererProperty = BindableProperty.CreateAttached("Renderer", typeof(IVisualElementRenderer), typeof(Platform), default(IVisualElementRenderer));

        static readonly PropertyInfo s_isPlatformEnabled = typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        static readonly List<Page> s_shown = new List<Page>();
        static readonly Dictionary<INotifyCollectionChanged, Xamarin.Forms.ListView> s_lists = new Dictionary<INotifyCollectionChanged, Xamarin.Forms.ListView>();
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Xamarin.Forms.ListView, List<Cell>> s_rows = new System.Runtime.CompilerServices.ConditionalWeakTable<Xamarin.Forms.ListView, List<Cell>>();

        [Obsolete("CreateRenderer(VisualElement) is obsolete as of version 2.5. Please use CreateRendererWithContext(VisualElement, Context) instead.")]
        public static IVisualElementRenderer CreateRenderer(VisualElement element) => CreateRendererWithContext(element, Forms.Context);

        /// <summary>The exported renderer of the element's type (or of its nearest base type) with the element set; null when none is exported.</summary>
        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
        {
            var type = Xamarin.Forms.Internals.Registrar.Registered.GetHandlerTypeForObject(element);
            if (type == null || !typeof(IVisualElementRenderer).IsAssignableFrom(type))
            {
                // Null where no renderer is registered; Forms' Platform falls back to a
                // DefaultRenderer instead.
                return null;
            }

            var renderer = (IVisualElementRenderer)(type.GetConstructor(new[] { typeof(Context) }) != null ? Activator.CreateInstance(type, context) : Activator.CreateInstance(type));
            renderer.SetElement(element);
            return renderer;
        }

        public static IVisualElementRenderer GetRenderer(VisualElement bindable) => (IVisualElementRenderer)bindable.GetValue(RendererProperty);

        public static void SetRenderer(VisualElement bindable, IVisualElementRenderer value) => bindable.SetValue(RendererProperty, value);

        /// <summary>
        /// Shows a page of the application (its main page or a popup): it and the pages under it are
        /// platform-enabled, and each element gets its renderer, now and when it is added later,
        /// until the page leaves the application.
        /// </summary>
        internal static void Show(Page page)
        {
            if (s_shown.Contains(page))
            {
                return;
            }

            s_shown.Add(page);
            page.DescendantAdded += OnDescendantAdded;
            page.DescendantRemoved += OnDescendantRemoved;
            page.PropertyChanged += OnPagePropertyChanged;
            Attach(page);
        }

        /// <summary>Takes every shown page down, as the platform's disposal does.</summary>
        internal static void Clear() => s_shown.ToList().ForEach(Remove);

        static void OnPagePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Element.Parent) && ((Page)sender).Parent == null)
            {
                Remove((Page)sender);
            }
        }

        static void Remove(Page page)
        {
            s_shown.Remove(page);
            page.DescendantAdded -= OnDescendantAdded;
            page.DescendantRemoved -= OnDescendantRemoved;
            page.PropertyChanged -= OnPagePropertyChanged;
            Detach(page);
        }

        static void OnDescendantAdded(object sender, ElementEventArgs e) => Attach(e.Element);

        static void OnDescendantRemoved(object sender, ElementEventArgs e) => Detach(e.Element);

        static void OnRowsChanged(object sender, NotifyCollectionChangedEventArgs e) => Attach(s_lists[(INotifyCollectionChanged)sender]);

        /// <summary>Stand-in: the cells of the list's rows, one for each item, as its renderer makes them and, when the items change, rebinds them.</summary>
        public static IReadOnlyList<Cell> GetRows(Xamarin.Forms.ListView list)
        {
            var templated = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            var cells = s_rows.GetOrCreateValue(list);
            int count = templated.ListProxy?.Count ?? 0;
            for (int i = 0; i < count; i++)
            {
                if (i < cells.Count)
                {
                    cells[i] = templated.UpdateContent(cells[i], i);
                }
                else
                {
                    cells.Add(templated.ActivateContent(i, templated.ListProxy[i]));
                }
            }

            cells.RemoveRange(count, cells.Count - count);
            return cells;
        }

        static INotifyCollectionChanged Rows(Xamarin.Forms.ListView list) => (INotifyCollectionChanged)((ITemplatedItemsView<Cell>)list).TemplatedItems;

        /// <summary>The element and all under it; under a list, the views of its rows' cells.</summary>
        static IEnumerable<Element> AndDescendants(Element element) => new[] { element }.Concat(((IElementController)element).LogicalChildren
            .Concat(element is Xamarin.Forms.ListView list ? GetRows(list).OfType<ViewCell>().Select(c => c.View).Where(v => v != null) : Enumerable.Empty<Element>())
            .SelectMany(AndDescendants));

        static void Attach(Element root)
        {
            foreach (var element in AndDescendants(root).OfType<VisualElement>().Where(v => GetRenderer(v) == null))
            {
                if (element is Page)
                {
                    s_isPlatformEnabled.SetValue(element, true);
                }

                if (element is Xamarin.Forms.ListView list && !s_lists.ContainsKey(Rows(list)))
                {
                    s_lists[Rows(list)] = list;
                    Rows(list).CollectionChanged += OnRowsChanged;
                }

                SetRenderer(element, CreateRendererWithContext(element, Forms.Context));
            }
        }

        static void Detach(Element root)
        {
            foreach (var element in AndDescendants(root).OfType<VisualElement>())
            {
                if (element is Xamarin.Forms.ListView list && s_lists.Remove(Rows(list)))
                {
                    Rows(list).CollectionChanged -= OnRowsChanged;
                }

                s_isPlatformEnabled.SetValue(element, false);
                GetRenderer(element)?.Dispose();
                SetRenderer(element, null);
            }
        }
    }
}
