/*
 * Builds a pattern with two icon-and-value pairs side by side in the centre and a list of bordered
 * buttons at the bottom. The pairs are sized from the device screen width; the list is stored in
 * the public ListButton field, which the screen binds to the view model's menu items and click
 * handler after construction.
 */
using WelmeBex.Utils;
using WelmeBex.Views.Customs;
using Xamarin.Forms;

namespace WelmeBex.Views
{
	public class Pattern4: Pattern
	{
        /// <summary>
        /// Assigned in GetBottomView; it stays null until that method has run.
        /// </summary>
        public ExtendedListView ListButton;
       
        public Pattern4()
        {
            Init();
        }
        protected override View GetCenterView()
        {
            int spacing = 20;
            // The first element is used as the screen width; integer division keeps the derived
            // sizes whole numbers.
            int[] screenSize = DependencyService.Get<INativeApp>().GetScreenSize();
            Image imageBattery = new Image();
            imageBattery.Source = ImageSource.FromFile("icon_battery.png");
            // Example: a width of 360 gives each icon a width of 90, and the same rule is used for
            // the eco mode icon below.
            imageBattery.WidthRequest = screenSize[0] / 4;
            imageBattery.HeightRequest = 100;

            Label labelBatteryVal = new Label();
            labelBatteryVal.VerticalOptions = LayoutOptions.CenterAndExpand;
            // Both value labels are local to this method and get fixed text, so nothing outside it
            // can change them.
            labelBatteryVal.Text = "100";

            StackLayout stackImageBattery = new StackLayout() { Orientation = StackOrientation.Horizontal, Children = { imageBattery, labelBatteryVal } };
            // With a width of 360 this stack requests (360 − 60) / 2 = 150 and the eco mode stack
            // below requests 360 − 60 = 300.
            stackImageBattery.WidthRequest = (screenSize[0] - 3 * spacing) / 2;
            stackImageBattery.Margin = spacing;

            Image imageEcoMode = new Image();
            imageEcoMode.Source = ImageSource.FromFile("eco_mode_on.png");
            imageEcoMode.WidthRequest = screenSize[0] / 4;
            imageEcoMode.HeightRequest = 100;

            Label labelEcoModeVal = new Label();
            labelEcoModeVal.Text = "100";
            labelEcoModeVal.VerticalOptions = LayoutOptions.CenterAndExpand;
            StackLayout stackEcoMode = new StackLayout() { Orientation = StackOrientation.Horizontal, Children = { imageEcoMode, labelEcoModeVal } };
            stackEcoMode.WidthRequest = (screenSize[0] - 3 * spacing);
            stackEcoMode.Margin = spacing;

            StackLayout stackLayout = new StackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
            stackLayout.Children.Add(stackImageBattery);
            stackLayout.Children.Add(stackEcoMode);
            stackLayout.Spacing = spacing;

            return stackLayout;
        }
        protected override View GetBottomView()
        {
            // Row height and border width come from the base pattern's MENU_ROW_HEIGHT and
            // BORDER_WIDTH.
            ListButton = new ExtendedListView(ListViewCachingStrategy.RecycleElement) { RowHeight = MENU_ROW_HEIGHT, BackgroundColor = Color.White };
            ListButton.ItemTemplate = new DataTemplate(() =>
            {
                Label label = new Label() { TextColor = Color.Black, BackgroundColor = Color.White, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
                label.SetBinding(Label.TextProperty, "Content");
                // The black padding around the white label draws the border of each button row, as
                // in Pattern1's menu list.
                StackLayout stackLayoutLabel = new StackLayout() { BackgroundColor = Color.Black, Spacing = 0, Padding = BORDER_WIDTH, Margin = new Thickness(5, 5, 5, 5) };
                stackLayoutLabel.Children.Add(label);

                return new ViewCell() { View = stackLayoutLabel };
            });
            return ListButton;
        }
	}
}
