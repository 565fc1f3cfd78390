/*
 * A View holding the data and callbacks for a tabbed pager: the list of tab models plus two
 * Action<int> delegates, one to report a selected page and one to request a page change. All three
 * are bindable properties, so a view model can supply the list and the callbacks through bindings.
 * The class holds these values only and draws nothing itself.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using WelmeBex.ViewModels;

namespace WelmeBex.Views.Customs
{
    /// <summary>
    /// Pager view.
    /// </summary>
    public class PagerView : View
    {
        /// <summary>
        ///ItemSource
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create("ItemsSource", typeof(List<PagerTabModel>), typeof(PagerView), defaultValue: null, defaultBindingMode: BindingMode.OneWay);
        /// <summary>
        /// The list raises no change notifications, and the bindable property only notices a new
        /// reference, so adding tabs to the same list instance does not signal a change; assign a
        /// new list instead.
        /// </summary>
        public List<PagerTabModel> ItemsSource
        {
            get
            {
                return (List<PagerTabModel>)GetValue(ItemsSourceProperty);
            }
            set
            {
                SetValue(ItemsSourceProperty, value);
            }
        }

        /// <summary>
        /// Pages Selected Event
        /// </summary>
        public static readonly BindableProperty PageSelecetedEventProperty = BindableProperty.Create("PageSelecetedEvent", typeof(Action<int>), typeof(PagerView), defaultValue: null, defaultBindingMode: BindingMode.OneWay);
        /// <summary>
        /// A callback that is meant to receive the index of a newly selected page; it defaults to
        /// null, so callers must check for null before invoking it.
        /// </summary>
        public Action<int> PageSelecetedEvent
        {
            get
            {
                return (Action<int>)GetValue(PageSelecetedEventProperty);
            }
            set
            {
                SetValue(PageSelecetedEventProperty, value);
            }
        }

        /// <summary>
        /// Set Page Selections
        /// </summary>
        public static readonly BindableProperty SetPageSelectionProperty = BindableProperty.Create("SetPageSelection", typeof(Action<int>), typeof(PagerView), defaultValue: null, defaultBindingMode: BindingMode.OneWay);
        /// <summary>
        /// Stored as a delegate in a bindable property, so whoever sets it supplies the code that
        /// moves the pager to a given index.
        /// </summary>
        public Action<int> SetPageSelection
        {
            get
            {
                return (Action<int>)GetValue(SetPageSelectionProperty);
            }
            set
            {
                SetValue(SetPageSelectionProperty, value);
            }
        }

        public PagerView() : base()
        {

        }


    }
}
