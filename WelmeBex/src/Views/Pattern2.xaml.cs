/*
 * Builds a pattern whose centre is a grid of blue tiles with white bound text, sized from the
 * device screen width, and which has no bottom view. The column and row counts come from the
 * public constructor and must be set before Init runs, because GetCenterView reads them to add the
 * row and column definitions.
 */
using WelmeBex.Utils;
using WelmeBex.ViewModels;
using WelmeBex.Views.Customs;
using System.Linq;
using Xamarin.Forms;


namespace WelmeBex.Views
{
    public class Pattern2: Pattern
    {
        int _ceterViewColumns;
        int _centerViewRows;
        ExtendedGrid _grid;
        public ExtendedGrid Grid
        {
            get
            {
                return _grid;
            }
        }
        private Pattern2(){}

        public Pattern2(int ceterViewColumns, int centerViewRows)
        {
            _ceterViewColumns = ceterViewColumns;
            _centerViewRows = centerViewRows;
            Init();
        }

        protected override View GetCenterView()
        {
            // Used as the outer left and right margin and as the gap between rows and columns.
            float screenPadding = 13.3f;
            _grid = new ExtendedGrid() { Rows = _centerViewRows, Columns = _ceterViewColumns,  ItemTemplate = GridItemTemplate(), Margin = new Thickness(screenPadding, 4, screenPadding, 0) };
            _grid.ColumnSpacing = screenPadding;
            _grid.RowSpacing = screenPadding;
            // For two columns the three paddings cover the left margin, the right margin and the
            // one gap between columns. Example: a width of 360 gives (360 − 39.9) / 2 = 160.05 per
            // column.
            float width = ((DependencyService.Get<INativeApp>().GetScreenSize()[0]) - screenPadding*3) / _ceterViewColumns;
            // Adds one row definition per configured row and one column definition per configured column.
            for (int i = 0; i < _centerViewRows; i++)
            {
                // Rows have a fixed height of 120.7 regardless of screen size.
                _grid.RowDefinitions.Add(new RowDefinition() { Height = 120.7 });
            }
            for (int i = 0; i < _ceterViewColumns; i++)
            {
                _grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = width});
            }
            return _grid;
        }

        private DataTemplate GridItemTemplate()
        {
            return new DataTemplate(() =>
            {
                Label label = new Label() { TextColor = Color.White, BackgroundColor = Color.Transparent, VerticalTextAlignment = TextAlignment.Start, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
                // Each item sets its own horizontal text alignment through ContentAlignment,
                // alongside its Content text.
                label.SetBinding(Label.HorizontalTextAlignmentProperty, "ContentAlignment");
                label.SetBinding(Label.TextProperty, "Content");
                label.Margin = 12;
                StackLayout stackLayoutLabel = new StackLayout() { BackgroundColor  = Color.FromHex("#03AAD6")};
                stackLayoutLabel.Children.Add(label);
                // Proportional bounds of (0, 0, 1, 1) with all flags make the tile fill its whole
                // parent when it is placed in an AbsoluteLayout.
                AbsoluteLayout.SetLayoutBounds(stackLayoutLabel, new Rectangle(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(stackLayoutLabel, AbsoluteLayoutFlags.All);

                return new ViewCell() { View = stackLayoutLabel };
            });
        }
        protected override View GetBottomView()
        {
            // Returns null as the bottom view, where Pattern3 returns an empty layout.
            return null;
        }
        
	}
}
