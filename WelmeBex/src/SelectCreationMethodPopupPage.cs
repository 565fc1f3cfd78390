/*
 * Builds a two-choice popup: a bound title and two equally styled, full-width buttons 60 units
 * high, bound to a BaseConfirmViewModel's OkClick and CancelClick commands. The second button's
 * visibility is bound to IsShowCancelButton. Either button runs its command and also closes the
 * popup through OnBackGroundClickedHandle, with no IsEventValid check.
 */
using System;

using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using WelmeBex.Views.Customs;
using WelmeBex.Utils;
using WelmeBex.Views.Base;
using WelmeBex.ViewModels.Base;

namespace WelmeBex
{
	public class SelectCreationMethodPopupPage : BaseStackPopupPage
	{
		private BaseConfirmViewModel _bindingContext;

		public SelectCreationMethodPopupPage(BaseConfirmViewModel vm) {
			this._bindingContext = vm;
			this.SetViewContent(CreateView(), vm, eNavigationMessage.CloseShutdownTimePopup, false);
		}

		private View CreateView()
		{
			// The same screen-width-less-26 sizing as the other popups, for example 375 gives 349.
			int screenWidth = DependencyService.Get<INativeApp>(DependencyFetchTarget.GlobalInstance).GetScreenSize()[0] - 26;
			Label titleLabel = new Label ()
			{
				Style = (Style)Xamarin.Forms.Application.Current.Resources ["LABEL_ROBOTO_MEDIUM_16_44"],
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Margin = new Thickness (0, 50, 0, 50)
			};
			// Always visible. The 50-unit top and bottom margins space the title away from the
			// buttons.
			titleLabel.SetBinding (Label.TextProperty, "Title");
			Button okButton = new Button () 
			{
				Style = (Style)Xamarin.Forms.Application.Current.Resources ["BUTTON_ROBOTO_REGULAR_16_FF"],
				Margin = new Thickness (20, 0, 20, 20),
				HeightRequest = 60,
				HorizontalOptions = LayoutOptions.FillAndExpand,
			};
			okButton.SetBinding (Button.TextProperty, "Ok");
			okButton.SetBinding (Button.CommandProperty, "OkClick");
			okButton.Clicked += Finish_Clicked;

			Button cancelButton = new Button () 
			{
				Style = (Style)Xamarin.Forms.Application.Current.Resources ["BUTTON_ROBOTO_REGULAR_16_FF"],
				Margin = new Thickness (20, 0, 20, 20),
				HeightRequest = 60,
				HorizontalOptions = LayoutOptions.FillAndExpand,
			};
			cancelButton.SetBinding (Button.TextProperty, "Cancel");
			cancelButton.SetBinding (Button.CommandProperty, "CancelClick");
			cancelButton.Clicked += Finish_Clicked;
			// With IsShowCancelButton false, only the title and the first button remain.
			cancelButton.SetBinding (Button.IsVisibleProperty, "IsShowCancelButton");

			var stackLayout = new StackLayout {
				WidthRequest = screenWidth,
				BackgroundColor = Color.White,
				Spacing = 0,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Children = { titleLabel, okButton, cancelButton }
			};

			return stackLayout;
		}

		private void Finish_Clicked(object sender, EventArgs e)
		{
			// Closes after either choice, whatever the model's state.
			OnBackGroundClickedHandle();
		}
	}

}
