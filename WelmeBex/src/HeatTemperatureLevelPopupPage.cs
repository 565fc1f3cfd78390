/*
 * Builds a popup for adjusting a HeatingConditionItem's heat level. It shows a title and a range
 * text, then a minus tap area, a LevelBar and a plus tap area in one row, then Cancel and OK
 * buttons. Every text, level value and action is bound by path into the item, and the item is
 * passed to SetViewContent as the binding context. Sizes come from the screen width, so the row
 * and buttons shrink with narrower screens. Both buttons close the popup through
 * OnBackGroundClickedHandle without any validity check.
 */
using System;

using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using WelmeBex.ViewModels;
using WelmeBex.Views.Customs;
using WelmeBex.Utils;
using WelmeBex.Views.Base;
using WelmeBex.ViewModels.Base;

namespace WelmeBex
{	

	public class HeatTemperatureLevelPopupPage : BaseStackPopupPage
	{
		public HeatTemperatureLevelPopupPage (HeatingConditionItem vm) 
		{
			// The same item feeds the builder and becomes the binding source, so every path below
			// resolves against it.
			this.SetViewContent(CreateHeatLevelView(vm), vm, eNavigationMessage.CloseShutdownTimePopup, false);
		}			

		private View CreateHeatLevelView(HeatingConditionItem vm) {
			int[] screenSize = DependencyService.Get<INativeApp>(DependencyFetchTarget.GlobalInstance).GetScreenSize();

			int padding = 20;
			// Fixed height for the whole popup. The content must fit in 217 units whatever the
			// width.
			int heightView = 217;

			// Width of the popup, for example 375 - 26 = 349.
			int widthView = screenSize [0] - 26;

			Label titleLabel = new Label { Style = 	(Style)Xamarin.Forms.Application.Current.Resources ["LABEL_ROBOTO_MEDIUM_16_44"],
				Margin = new Thickness(padding, 10, padding, 0)
			};	
			// Nested path: the text comes from the item's LanguageVM property, so it follows that
			// object's value.
			titleLabel.SetBinding(Label.TextProperty, "LanguageVM.HeatTempuratureLevel");

			Label contentLabel = new Label { Style = 	(Style)Xamarin.Forms.Application.Current.Resources ["LABEL_ROBOTO_MEDIUM_16_88"],
				Margin = new Thickness(padding, 10, padding, 0)
			};	
			contentLabel.SetBinding(Label.TextProperty, "LanguageVM.RangeHeatTempuratureLevel");

			Image subImage = new Image {	
				WidthRequest = 30, 
				HeightRequest = 30,
				Source = "down_btn.png",
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};

			SelectedStackView subArea = new SelectedStackView () {
				WidthRequest = 40, 
				HeightRequest = 30,
				VerticalOptions = LayoutOptions.Center,
				Children = { subImage }
			};
			// Tapping the minus area invokes whatever MinusHeatLevelTapped holds. The level itself
			// only changes through the item.
			subArea.SetBinding(SelectedStackView.OnClickedProperty, "MinusHeatLevelTapped");

			const int subButtonWidth = 40;
			const int addButtonWidth = 40;
			// The space left for the bar after the two 40-unit tap areas, less 60. The 60 matches
			// the bar's 15+15 margin plus the row's 15+15 margin. For a 349 width, 349 - 80 - 60 =
			// 209.
			int levelBarWidth = widthView - (subButtonWidth + addButtonWidth) - 60;

			LevelBar levelBarStackView = new LevelBar(4, Color.FromHex ("#F5A623"),
				levelBarWidth,
				LevelBarOrder.LeftToRight,
				15,
				null) {
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness (15, 0, 15, 0)
			};				
			// The bar's level is two-way only as far as LevelBar's bindable property allows.
			// HeatLevel drives what it shows.
			levelBarStackView.SetBinding (LevelBar.LevelValueProperty, "HeatLevel");
			// Taps on individual bar items are routed to the item's HeatBarItemClick.
			levelBarStackView.SetBinding (LevelBar.ItemClickProperty, "HeatBarItemClick");

			Image addImage = new Image {	
				WidthRequest = 30, 
				HeightRequest = 30,
				Source = "up_btn.png",
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};

			SelectedStackView addArea = new SelectedStackView () {
				WidthRequest = 40, 
				HeightRequest = 30,
				VerticalOptions = LayoutOptions.Center,
				Children = { addImage }
			};
			addArea.SetBinding(SelectedStackView.OnClickedProperty, "PlusHeatLevelTapped");

			var contentAreaStackLayout = new StackLayout 
			{	
				HeightRequest = 30, 
				Orientation=StackOrientation.Horizontal,
				Margin = new Thickness(padding -5, 25, padding -5  , 30),
				Spacing = 0,
				Children = { subArea, levelBarStackView, addArea }										  
			};

			// Splits the remaining width between two buttons after 20 units of padding on each
			// side and their 7+7 inner margins. For 349, (349 - 40 - 14) / 2 = 147 with integer
			// division.
			int okCancelButtonWidth = (widthView - padding * 2 - 14) / 2;

			Button cancelButton = new Button () 
			{
				Style = (Style)Xamarin.Forms.Application.Current.Resources ["BUTTON_ROBOTO_REGULAR_16_88"],
				Margin = new Thickness (0, 0,7 , 0),
				WidthRequest = okCancelButtonWidth,
				HorizontalOptions = LayoutOptions.Start,
			};
			cancelButton.SetBinding (Button.TextProperty, "LanguageVM.Cancel");
			cancelButton.SetBinding (Button.CommandProperty, "CancelTapped");
			// Closes the popup after any Cancel tap, with nothing checked first.
			cancelButton.Clicked += Finish_Clicked;

			Button okButton = new Button () 
			{
				Style = (Style)Xamarin.Forms.Application.Current.Resources ["BUTTON_ROBOTO_REGULAR_16_FF"],
				Margin = new Thickness (7, 0, 0, 0),
				WidthRequest = okCancelButtonWidth,
				HorizontalOptions = LayoutOptions.End,
			};
			okButton.SetBinding (Button.TextProperty, "LanguageVM.Ok");
			okButton.SetBinding (Button.CommandProperty, "OkTapped");
			// OK also closes unconditionally. The bound OkTapped command is the only place that
			// acts on the choice.
			okButton.Clicked += Finish_Clicked;

			var cancelAndOkButtonStackLayout = new StackLayout () 
			{
				HorizontalOptions = LayoutOptions.Fill,
				Orientation = StackOrientation.Horizontal,
				Children = { cancelButton, okButton },
				Margin = new Thickness(padding, 0, padding, padding)
			};

			var stackLayout = new StackLayout {
				WidthRequest = widthView,
				HeightRequest = heightView,
				BackgroundColor = Color.White,
				Spacing = 0,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Children = { titleLabel, contentLabel, contentAreaStackLayout, cancelAndOkButtonStackLayout }
			};	

			return stackLayout;
		}

		private void Finish_Clicked(object sender, EventArgs e)
		{
			// Every close goes through the base class's background-tap handler.
			OnBackGroundClickedHandle();
		}
	}

}
