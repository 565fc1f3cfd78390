/*
 * A ListView that turns row taps into command calls, so a view model can react to a tapped item
 * without handling events. The constructor hooks ItemTapped; each tap runs the bound ItemClicked
 * command with the tapped item, then clears the selection. Two more commands, for long clicks and
 * for loading more rows, are exposed as bindable properties beside it.
 */
using Xamarin.Forms;
using System.Windows.Input;

namespace WelmeBex.Views.Customs
{
    public class ExtendedListView : ListView
    {
        /// <summary>
        /// Defaults to RecycleElement, which reuses row cells as they scroll out of view instead of
        /// building one cell per item.
        /// </summary>
        public ExtendedListView(ListViewCachingStrategy cachingStrategy = ListViewCachingStrategy.RecycleElement)
            : base(cachingStrategy)
        {
            this.ItemTapped += ExtendedListView_ItemTapped;
        }

        /// <summary>
        /// The item is passed straight to Execute without a CanExecute check; when no command is
        /// bound the tap is ignored and the selection stays as it is.
        /// </summary>
        void ExtendedListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (ItemClicked != null)
            {
                ItemClicked.Execute(e.Item);
                // Clearing the selection removes the row highlight, so tapping the same row again
                // fires ItemTapped again.
                this.SelectedItem = null;
            }
        }

        public static readonly BindableProperty ItemClickedProperty = BindableProperty.Create("ItemClicked", typeof(ICommand), typeof(ExtendedListView), defaultValue: null, defaultBindingMode: BindingMode.OneWay);
        public static readonly BindableProperty ItemLongClickedProperty = BindableProperty.Create("ItemLongClicked", typeof(ICommand), typeof(ExtendedListView), defaultValue: null, defaultBindingMode: BindingMode.OneWay);
        /// <summary>
        /// Bound one way from the view model; this class holds the command but does not call it.
        /// </summary>
        public static readonly BindableProperty LoadMoreProperty = BindableProperty.Create("LoadMore", typeof(ICommand), typeof(ExtendedListView), defaultValue: null, defaultBindingMode: BindingMode.OneWay);

        public ICommand ItemClicked
        {
            get
            {
                return (ICommand)GetValue(ItemClickedProperty);
            }
            set
            {
                SetValue(ItemClickedProperty, value);
            }
        }
        public ICommand ItemLongClicked
        {
            get
            {
                return (ICommand)GetValue(ItemLongClickedProperty);
            }
            set
            {
                SetValue(ItemLongClickedProperty, value);
            }
        }
        public ICommand LoadMore
        {
            get
            {
                return (ICommand)GetValue(LoadMoreProperty);
            }
            set
            {
                SetValue(LoadMoreProperty, value);
            }
        }

        /// <summary>
        /// Runs ItemLongClicked with the tapped item when that command is set.
        /// </summary>
        void ExtendedListView_ItemLongClicked(object sender, ItemTappedEventArgs e)
        {
            if (ItemLongClicked != null)
            {
                ItemLongClicked.Execute(e.Item);
            }
        }
    }
}
