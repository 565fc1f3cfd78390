/*
 * Fills the pattern's center slot with a list whose cells show a bound image next to bound text on
 * a blue strip. No bottom view is used. The constructor runs Init, which calls GetCenterView and
 * stores the list in listMenuItem, so callers can set its items afterwards.
 */
using WelmeBex.Views.Customs;
using Xamarin.Forms;

namespace WelmeBex.Views
{
    public class Pattern1 : Pattern
    {
        public ExtendedListView listMenuItem;

        public Pattern1()
        {
            // Init builds the view tree through the base class. That calls GetCenterView, so
            // listMenuItem is set once this constructor returns.
            Init();
        }

        protected override View GetCenterView()
        {
            // With RecycleElement, cells are reused as rows scroll, so each cell's look must come
            // only from its bindings, as it does here.
            var view = new ExtendedListView(ListViewCachingStrategy.RecycleElement)
            {
                SeparatorVisibility = SeparatorVisibility.None,
                ItemTemplate = new DataTemplate(() =>
                {
                    Label innerLabel = new Label
                    {
                        TextColor = Color.White,
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Margin = new Thickness(13, 0, 0, 0),
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        FontSize = 15,
                        FontFamily = "Roboto",
                    };
                    innerLabel.SetBinding(Label.TextProperty, "Content");
                    innerLabel.SetBinding(Label.HorizontalTextAlignmentProperty, "ContentAlignment");
                    innerLabel.SetBinding(Label.TextProperty, "Content");

                    Image innerImage = new Xamarin.Forms.Image();
                    innerImage.VerticalOptions = LayoutOptions.Center;
                    // The image's size and margin come from each item, so every row can size its
                    // icon separately.
                    innerImage.SetBinding(VisualElement.HeightRequestProperty, "ImageHeight");
                    innerImage.SetBinding(VisualElement.WidthRequestProperty, "ImageWidth");
                    innerImage.SetBinding(View.MarginProperty, "ImageMargin");

                    innerImage.SetBinding(Image.SourceProperty, "Image");

                    StackLayout wrapper = new StackLayout
                    {
                        Margin = new Thickness(13, 0, 13, 10),
                        BackgroundColor = Color.FromHex("#03AAD6"),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Orientation = StackOrientation.Horizontal,
                        Spacing = 0,
                        Children = { innerImage, innerLabel }
                    };

                    ViewCell vc = null;
                    // The first action runs on iOS and wraps the strip in an extra StackLayout.
                    // The second runs on Android and uses the strip itself as the cell view.
                    Device.OnPlatform(
                        () =>
                        {
                            vc = new ViewCell
                            {
                                View = new StackLayout { Children = { wrapper } }
                            };
                        },
                        () =>
                        {
                            vc = new ViewCell
                            {
                                View = wrapper
                            };
                        });
                    return vc;
                }),
            };

            // The list is kept in this public field so code outside the class can reach it after
            // construction.
            listMenuItem = view;
            return listMenuItem;
        }

        protected override View GetBottomView()
        {
            // Null tells the base layout to add no bottom view.
            return null;
        }
    }
}
