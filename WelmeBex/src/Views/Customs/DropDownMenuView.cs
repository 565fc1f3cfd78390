/*
 * Wraps a Picker as its only content and reports each chosen index through a bindable callback.
 * ItemsSource is passed on to the picker by the bindable property's change callback. A user's pick
 * raises the picker's SelectedIndexChanged, and the handler reports the index. SetItemSelection
 * goes through the same handler unless the index is already selected, because setting an unchanged
 * index raises no change event.
 */
using System;
using System.Collections;
using Xamarin.Forms;

namespace WelmeBex.Views.Customs
{
    /// <summary>
    /// Drop-down list of texts. Choosing an item, by the user or through SetItemSelection, passes
    /// its index to ItemSelecetedEvent.
    /// </summary>
    public class DropDownMenuView : ContentView
    {
        /// <summary>
        /// Runs only when the value changes, on an instance whose constructor has already created
        /// _picker.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create("ItemsSource", typeof(IList), typeof(DropDownMenuView), null,
            propertyChanged: (bindable, oldValue, newValue) => ((DropDownMenuView)bindable)._picker.ItemsSource = (IList)newValue);
        public IList ItemsSource
        {
            get
            {
                return (IList)GetValue(ItemsSourceProperty);
            }
            set
            {
                SetValue(ItemsSourceProperty, value);
            }
        }

        /// <summary>
        /// Null means selections are not reported.
        /// </summary>
        public static readonly BindableProperty ItemSelecetedEventProperty = BindableProperty.Create("ItemSelecetedEvent", typeof(Action<int>), typeof(DropDownMenuView), null);
        public Action<int> ItemSelecetedEvent
        {
            get
            {
                return (Action<int>)GetValue(ItemSelecetedEventProperty);
            }
            set
            {
                SetValue(ItemSelecetedEventProperty, value);
            }
        }

        private readonly Picker _picker;

        public DropDownMenuView()
        {
            _picker = new Picker { HorizontalOptions = LayoutOptions.FillAndExpand };
            _picker.SelectedIndexChanged += (sender, e) =>
            {
                // An index of -1 means nothing is selected and is not reported.
                if (_picker.SelectedIndex >= 0)
                {
                    ItemSelecetedEvent?.Invoke(_picker.SelectedIndex);
                }
            };
            Content = _picker;
        }

        /// <summary>
        /// Selects the item at <paramref name="index"/> and reports it, even when it is already
        /// selected.
        /// </summary>
        public void SetItemSelection(int index)
        {
            if (_picker.SelectedIndex == index)
            {
                ItemSelecetedEvent?.Invoke(index);
            }
            else
            {
                // An index of -1 clears the selection without reporting anything.
                _picker.SelectedIndex = index;
            }
        }
    }
}
