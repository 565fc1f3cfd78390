/*
 * Builds a pattern with two stacked text sections in the centre and a list of bordered text rows
 * at the bottom, each row showing the bound item's Content.
 */
using Xamarin.Forms;
using WelmeBex.Views.Customs;
using WelmeBex.ViewModels;


namespace WelmeBex.Views
{
    public partial class Pattern1: Pattern
    {
		public Pattern1()
		{
            Init();
		}

        protected override View GetCenterView()
		{
            return new StackLayout() { Children = { textSection1, textSection2 } };
		}
        protected override View GetBottomView()
		{
            // RecycleElement reuses cells while scrolling, so a row's text comes only from its
            // binding.
            ListMenuItem = new ExtendedListView(ListViewCachingStrategy.RecycleElement);
            ListMenuItem.BackgroundColor = Color.White;
            ListMenuItem.ItemTemplate = new DataTemplate(() =>
            {
                Label label = new Label() { TextColor = Color.Black, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, BackgroundColor = Color.White, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
                label.SetBinding(Label.TextProperty, "Content");
                // The black layout with 2 units of padding around the white label forms a 2-unit
                // black border around each row.
                StackLayout stackLayoutLabel = new StackLayout() { BackgroundColor = Color.Black, Spacing = 0, Padding =2, Margin = new Thickness(5, 5, 5, 5) };
                stackLayoutLabel.Children.Add(label);

                return new ViewCell() { View = stackLayoutLabel };
            });
            return ListMenuItem;
        }
	}
}
