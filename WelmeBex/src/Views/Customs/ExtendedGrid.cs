/*
 * Lays out items as a grid of Rows by Columns cells, building each cell from ItemTemplate and
 * wrapping it in a clickable container. Setting CustomItemsSource or ItemTemplate fills the grid
 * once both are present; later changes are ignored until ReloadGrid clears the flag and the
 * children. A click maps the container's position in Children back to the item at the same index
 * and passes that item to ItemClick.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace WelmeBex.Views.Customs
{
    public class ExtendedGrid : Grid
    {
        /// <summary>
        /// Registered under the name "CustomItemsSource", which is the name the PropertyChanged
        /// handler checks.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create("CustomItemsSource", typeof(IEnumerable<object>), typeof(ExtendedGrid), null, BindingMode.OneWay, null, null, null, null, null);

        public static readonly BindableProperty ItemTemplateProperty =
             BindableProperty.Create<ExtendedGrid, DataTemplate>(p => p.ItemTemplate, null, BindingMode.OneWay, null, null, null, null, null);

        public static readonly BindableProperty ItemClickProperty =
            BindableProperty.Create<ExtendedGrid, ICommand>(p => p.ItemClick, null, BindingMode.OneWay, null, null, null, null, null);

        /// <summary>
        /// Plain fields, not bindable, so they must be set before the source and template. A fill
        /// with Rows or Columns at 0 still marks the grid as loaded, and a later ReloadGrid is
        /// needed.
        /// </summary>
        public int Rows;
        public int Columns;
        public bool IsLeftToRight;
        bool _isLoaded = false;

        public ExtendedGrid()
        {
            // Removing before adding keeps at most one subscription of this handler.
            this.PropertyChanged -= ExtendedGrid_PropertyChanged;
            this.PropertyChanged += ExtendedGrid_PropertyChanged;
        }
        public IEnumerable<object> CustomItemsSource
        {
            get { return (IEnumerable<object>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }


        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        public ICommand ItemClick
        {
            get { return (ICommand)GetValue(ItemClickProperty); }
            set { SetValue(ItemClickProperty, value); }
        }

        void ExtendedGrid_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CustomItemsSource" || e.PropertyName == "ItemTemplate")
            {
                LoadItems();
            }
        }

        /// <summary>
        /// Resets the loaded flag and removes the cells already in Children so items can be placed
        /// again.
        /// </summary>
        public void ReloadGrid()
        {
            _isLoaded = false;
            Children.Clear();
            LoadItems();
        }

        void LoadItems()
        {
            if (ItemTemplate == null || CustomItemsSource == null || _isLoaded)
            {
                return;
            }

            // Set before any cells are built, so only one fill happens per load.
            _isLoaded = true;

            int i = 0;

            // Every one of the Rows×Columns cells is created, even when there are fewer items.
            // Example: 2×3 with 4 items gives two cells with no item assigned.
            for (int row = 0; row < Rows; row++)
            {
                for (int column = 0; column < Columns; column++)
                {
                    ViewCell viewCell = ItemTemplate.CreateContent() as ViewCell;

                    if (i < CustomItemsSource.ToList().Count)
                    {
                        viewCell.View.BindingContext = CustomItemsSource.ToArray()[i];
                        i++;
                    }

                    SelectedBackgroundView contain = new SelectedBackgroundView();

                    contain.Children.Add(viewCell.View);
                    contain.OnClicked = new Command(()=> {
                        HanddleItemClick(contain);
                    });
                    // When true, cells fill row by row. When false, the loop row becomes the grid
                    // column and the loop column becomes the grid row, so the layout is
                    // transposed.
                    if (IsLeftToRight)
                    {
                        Children.Add(contain, column, row);
                    }
                    else
                    {
                        Children.Add(contain, row, column);
                    }
                }
            }
        }

        void HanddleItemClick(View v)
        {
            if (ItemClick != null && CustomItemsSource != null)
            {
                // The Children index equals the item index only because cells are added in item
                // order to a freshly cleared grid. A click on a spare cell (index 4 or 5 in the
                // 2×3 example) is past the array and runs nothing.
                int index = Children.IndexOf(v);
                object[] items = CustomItemsSource.ToArray();
                if (index >= 0 && index < items.Length)
                {
                    ItemClick.Execute(items[index]);
                }
            }
        }
    }
}
