/*
 * Builds a fixed-height white popup where the user sets a level on a segmented bar, either with
 * the minus and plus buttons or by tapping a segment, and then confirms or cancels. The
 * constructor passes the built view, the view model and a navigation message to SetViewContent
 * from the base popup class. The texts, the level value, segment taps and button actions all come
 * from bindings to the view model, so the page keeps no level state of its own. Both buttons also
 * call the base class's background-click handler.
 */
using System;

using Xamarin.Forms;
using WelmeBex.Utils;
using WelmeBex.Views.Base;
using WelmeBex.ViewModels;
using WelmeBex.Models;
using WelmeBex.Views.Customs;

namespace WelmeBex
{
	public class EditLevelPopupPage : BaseStackPopupPage
    {
       
        /// <summary>
        /// displayValue decides whether the numeric level label over the bar is visible. The final
        /// false is passed through to SetViewContent unchanged.
        /// </summary>
        public EditLevelPopupPage(EditLevelPopupViewModel vm, bool displayValue = false) {
            SetViewContent(this.CreateEditLevelView(vm, displayValue), vm, eNavigationMessage.CloseShutdownTimePopup, false);
        }
       

		/// <summary>
		/// Stacks the title, the message, the level row and the button row top to bottom in a stack
		/// 217 units high, with every width taken from the screen width.
		/// </summary>
		View CreateEditLevelView(EditLevelPopupViewModel vm, bool displayValue)
		{
            var screenSize = DependencyService.Get<INativeApp>().GetScreenSize();
            const int fillMargin = 20;
            int height = 217;
            // Content width is the first element of the native screen size minus 26. For example,
            // 375 gives 349, and every width below is derived from this value.
            int maxContentWIdth = screenSize[0] - 26;

            var lblTitle = new Label
			{
                Style = (Style)Application.Current.Resources["LABEL_ROBOTO_MEDIUM_16_44"],
                Margin = new Thickness(fillMargin, 10, fillMargin, 0)
			};
			lblTitle.SetBinding(Label.TextProperty, "EditLevelTextVM.PopupTitle");
            var lblMessage = new Label
			{
                Style = (Style)Application.Current.Resources["LABEL_ROBOTO_MEDIUM_16_88"],
                Margin = new Thickness(fillMargin, 10, fillMargin, 0)
			};
			lblMessage.SetBinding(Label.TextProperty, "EditLevelTextVM.PopupMessage");

            var minusBtn = new Views.Customs.ImageButton() { WidthRequest = 30, HeightRequest = 30, Source = "down_btn.png", VerticalOptions = LayoutOptions.Center };
            minusBtn.SetBinding(Views.Customs.ImageButton.OnClickedProperty, "MinusHeatLevelTapped");

			// The bar gets what remains after the two 30-unit buttons (60) and another 80 units,
			// so a content width of 349 leaves 209.
			var heatLevelBarWIdth = maxContentWIdth - 60 - 80;
            // There is one segment per LevelLength step, so MaxValue 10 with LevelLength 2 gives 5
            // segments. A LevelLength of zero or less falls back to one segment per unit, which
            // also keeps the division from running on zero.
            var segmentCount = vm.LevelLength > 0 ? (vm.Range.MaxValue / vm.LevelLength) : vm.Range.MaxValue;

            var heatLevelBar = new Views.Customs.LevelBar(segmentCount, Xamarin.Forms.Color.FromHex("#F5A623"), heatLevelBarWIdth, LevelBarOrder.LeftToRight, 15, null)
            {
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(20, 0, 20, 0),
            };

			// LevelDisplay sets which segments are filled, and ItemClick lets a tapped segment set
			// the level through the view model.
			heatLevelBar.SetBinding(Views.Customs.LevelBar.LevelValueProperty, "LevelDisplay");
            heatLevelBar.SetBinding(Views.Customs.LevelBar.ItemClickProperty, "ItemClick");
            var plusBtn = new Views.Customs.ImageButton() { WidthRequest = 30, HeightRequest = 30, Source = "up_btn.png", VerticalOptions = LayoutOptions.Center };
            plusBtn.SetBinding(Views.Customs.ImageButton.OnClickedProperty, "PlusHeatLevelTapped");
            
			var barStack = new StackLayout{
                Orientation = StackOrientation.Horizontal,
                Children ={
                    minusBtn,
                    heatLevelBar,
                    plusBtn
                }
			};

            var lblLevel = new Label
            {
                Style = (Style)Application.Current.Resources["LABEL_ROBOTO_MEDIUM_16_44"],
                HorizontalTextAlignment = TextAlignment.Center,
                IsVisible = displayValue
            };
            lblLevel.SetBinding(Label.TextProperty, "Level");

            // barStack is centred by proportional position, with an absolute size of the content
            // width minus both margins by 30. lblLevel is centred only horizontally, sitting 7
            // units from the top in a 50 by 20 box.
            var stackHeatLevel = new AbsoluteLayout
            {
                HeightRequest = 80,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    {barStack,
                        new Rectangle(0.5, 0.5, maxContentWIdth- fillMargin*2, 30),
                        AbsoluteLayoutFlags.PositionProportional},
                    {lblLevel,
                        new Rectangle(0.5, 7, 50, 20),
                        AbsoluteLayoutFlags.XProportional}
                }
            };

			// The two buttons share the width left after both outer margins and their 7-unit inner
			// margins, e.g. (349 - 40 - 14) / 2 = 147 with integer division.
			var buttonWidth = (maxContentWIdth - fillMargin * 2 - 14) / 2;
			var btnCancel = new Button
			{
                Style = (Style)Application.Current.Resources["BUTTON_ROBOTO_REGULAR_16_88"],
                Margin = new Thickness(0, 0, 7, 0),
                WidthRequest = buttonWidth,
				HorizontalOptions = LayoutOptions.Start,
			};
			btnCancel.SetBinding(Button.TextProperty, "EditLevelTextVM.CancelButtonName");
			btnCancel.SetBinding(Button.CommandProperty, "CancelTapped");
			// Besides its bound command, each button also goes through Finish_Clicked.
			btnCancel.Clicked += Finish_Clicked;

			var btnOk = new Button
			{
                Style = (Style)Application.Current.Resources["BUTTON_ROBOTO_REGULAR_16_FF"],
                Margin = new Thickness(7, 0, 0, 0),
				WidthRequest = buttonWidth,
                HorizontalOptions = LayoutOptions.End
			};
			btnOk.SetBinding(Button.TextProperty, "EditLevelTextVM.SaveButtonName");
			btnOk.SetBinding(Button.CommandProperty, "OkTapped");
			btnOk.Clicked += Finish_Clicked;

            var stackBtns = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                Orientation = StackOrientation.Horizontal,
                Children = { btnCancel, btnOk },
                VerticalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(fillMargin, 0, fillMargin, fillMargin),
            };

			var stackContent = new StackLayout
			{
                WidthRequest = maxContentWIdth,
                HeightRequest = height,
                BackgroundColor = Color.White,
				Spacing = 0,
				VerticalOptions = Xamarin.Forms.LayoutOptions.CenterAndExpand,
				HorizontalOptions = Xamarin.Forms.LayoutOptions.CenterAndExpand,
                Children = { lblTitle, lblMessage, stackHeatLevel, stackBtns }
			};
            return stackContent;
		}

        /// <summary>
        /// Sends both button taps through the base page's background-click handling, so a button
        /// tap is handled the same way as a tap on the background.
        /// </summary>
        void Finish_Clicked(object sender, EventArgs e)
        {
            OnBackGroundClickedHandle();
        }
    }
}
