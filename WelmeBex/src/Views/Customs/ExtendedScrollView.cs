/*
 * Builds a scrolling list from a bound item sequence and a DataTemplate, wrapping each generated
 * view in a SelectedBackgroundView whose click command reports the item and its position to
 * ItemClick as a ScrollItemArgs. Setting ItemsSource or ItemTemplate runs LoadItems, which keeps
 * one StackLayout and only creates or removes the difference in item count. A new SelectedIndex is
 * forwarded to SetSelectedItemDelegate when one is assigned. Orientation and SeparatorWidth are
 * read only during a load, so changing them alone does not relayout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace WelmeBex.Views.Customs
{
    public class ExtendedScrollView : ScrollView
    {
        /// <summary>
        /// Two-way and starts at 0; the callback passes the new index on and does nothing while
        /// SetSelectedItemDelegate is null.
        /// </summary>
        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create<ExtendedScrollView, int>(p => p.SelectedIndex, 0, BindingMode.TwoWay, null,(view,mOld,mNew)=> {
                if((view as ExtendedScrollView).SetSelectedItemDelegate!=null)
                    (view as ExtendedScrollView).SetSelectedItemDelegate((view as ExtendedScrollView).SelectedIndex);

            });
        /// <summary>
        /// Only replacing the sequence rebuilds the views; adding to or removing from the same
        /// collection object raises no property change here.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = 
            BindableProperty.Create<ExtendedScrollView, IEnumerable>(
            p => p.ItemsSource, 
            default(IEnumerable),
            BindingMode.TwoWay,
            propertyChanged:( view , mOld , mNew )=> (view as ExtendedScrollView).LoadItems()
                );

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create<ExtendedScrollView, DataTemplate>(p => p.ItemTemplate, default(DataTemplate),
                BindingMode.OneWay);

        public static readonly BindableProperty SeparatorWidthProperty =
            BindableProperty.Create<ExtendedScrollView, double>(p => p.SeparatorWidth, 0.0, BindingMode.OneWay);

        public static readonly BindableProperty PagingEnableProperty =
            BindableProperty.Create<ExtendedScrollView, bool>(p => p.PagingEnable, false, BindingMode.OneWay);

        public static readonly BindableProperty ItemClickProperty =
            BindableProperty.Create<ExtendedScrollView, ICommand>(p => p.ItemClick, default(ICommand),
                BindingMode.OneWay);

        private StackLayout _stackContainer;

        public float TabWidth { get; set; }

        public Action<int, float, bool> DidReceiveScrollRequest;
        public Action ScrollToBottomDelegate;
        public Action<int> SetSelectedItemDelegate;

        /// <summary>
        /// Item count as of the last LoadItems run; stays 0 until both ItemTemplate and ItemsSource
        /// are set.
        /// </summary>
        public int ItemCount = 0 ;

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }
        /// <summary>
        /// The stored value is cast to IEnumerable&lt;object&gt;, so a sequence of value types such
        /// as List&lt;int&gt; fails this cast even though the property accepts any IEnumerable.
        /// </summary>
        public IEnumerable<object> ItemsSource
        {
            get { return (IEnumerable<object>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }
        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }
        public double SeparatorWidth
        {
            get { return (double)GetValue(SeparatorWidthProperty); }
            set { SetValue(SeparatorWidthProperty, value); }
        }
        public bool PagingEnable
        {
            get { return (bool)GetValue(PagingEnableProperty); }
            set { SetValue(PagingEnableProperty, value); }
        }
        public ICommand ItemClick
        {
            get { return (ICommand)GetValue(ItemClickProperty); }
            set { SetValue(ItemClickProperty, value); }
        }

        public ExtendedScrollView()
        {
            PropertyChanged += ExtendedScrollView_PropertyChanged;

            BindingContextChanged += ExtendedScrollView_BindingContextChanged;
        }

        void ExtendedScrollView_BindingContextChanged(object sender, EventArgs e)
        {
        }

        void ExtendedScrollView_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A new ItemsSource reaches LoadItems both from here and from its property callback;
            // the second run sees equal counts and only rebinds.
            if (e.PropertyName == "ItemsSource" || e.PropertyName == "ItemTemplate")
            {
                LoadItems();
            }
        }

        /// <summary>
        /// Does nothing until both ItemTemplate and ItemsSource are set. After that it only appends
        /// views for indexes past the current child count. Existing views are rebound to the
        /// current items, and surplus views are removed. For example, going from 3 items to 5
        /// builds views 3 and 4 only, and going from 5 to 2 keeps the first 2 views.
        /// </summary>
        void LoadItems()
        {
            if (ItemTemplate == null || ItemsSource == null)
                return;
            _stackContainer = _stackContainer == null ? new StackLayout() : _stackContainer;

            // Vertical scrolling gives a vertical stack; Horizontal and Both give a horizontal
            // one.
            _stackContainer.Orientation = Orientation == ScrollOrientation.Vertical ? StackOrientation.Vertical : StackOrientation.Horizontal;
            _stackContainer.Spacing = SeparatorWidth;

            int olditemscount = _stackContainer.Children.Count();  
            int newitemscount = ItemsSource.ToList().Count;
            ItemCount= newitemscount;
            var currentItems = ItemsSource.ToArray();
            // Removes from the end downward so the indexes still to remove stay valid; with 5 old
            // and 2 new items it removes 4, 3, then 2.
            for (int i = olditemscount - 1; i >= newitemscount; i--)
            {
                _stackContainer.Children.RemoveAt(i);
            }
            // Relies on every child being a SelectedBackgroundView whose first child is the
            // templated view, which the append loop below guarantees.
            for (int i = 0; i < Math.Min(olditemscount, newitemscount); i++)
            {
                (_stackContainer.Children[i] as SelectedBackgroundView).Children.First().BindingContext = currentItems[i];
            }
            if (newitemscount > olditemscount)
            {
                for (int i = olditemscount; i < newitemscount; i++)
                {
                    // The template must produce a ViewCell; only its View is kept.
                    var tempCell = ItemTemplate.CreateContent() as ViewCell;
                    tempCell.View.BindingContext = ItemsSource.ToArray()[i];
                    SelectedBackgroundView contain = new SelectedBackgroundView();
                    contain.Children.Add(tempCell.View);
                    // The closure captures the wrapper rather than i, so the index is looked up at
                    // click time and stays correct after later loads remove or rebind views.
                    contain.OnClicked = new Command(() => {
                        HanddleItemClick(contain);
                    });
                    _stackContainer.Children.Add(contain);

                }
            }

            Content = _stackContainer;



        }


        /// <summary>
        /// Does nothing without an ItemClick command; otherwise the wrapper's current position in
        /// the container picks the item from ItemsSource, and both go into the ScrollItemArgs.
        /// </summary>
        private void HanddleItemClick(View v)
        {
            if (ItemClick != null)
            {

                int index = _stackContainer.Children.IndexOf(v);
                var tapargs = new ScrollItemArgs();
                tapargs.Sender = ItemsSource.ToArray()[index];
                tapargs.Index = index;
                ItemClick.Execute(tapargs);

            }

        }


    }
}
