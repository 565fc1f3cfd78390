/*
 * Shows a loading popup: a LoadingView above a title and message bound to a BaseConfirmViewModel.
 * Outside taps are turned off before the content is set. The page has no buttons or close handler
 * of its own, so whatever closes it lies beyond this class.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using WelmeBex.Views.Customs;
using WelmeBex.Utils;
using WelmeBex.Views.Base;
using WelmeBex.ViewModels.Base;

namespace WelmeBex
{
	public class LoadingPopupPage : BaseStackPopupPage
	{
        private BaseConfirmViewModel _bindingContext;
        public LoadingPopupPage(BaseConfirmViewModel vm)
        {
			this._bindingContext = vm;
			// Set before SetViewContent, so the setting is already in place when the base builds
			// the popup.
			this.TapOutSideToClose = false;
			this.SetViewContent(CreateLoadingView(), vm, eNavigationMessage.CloseShutdownTimePopup, false);
		}

		private View CreateLoadingView()
		{
			// The popup spans the screen width less 26, for example 375 gives 349.
			int screenWidth = DependencyService.Get<INativeApp>(DependencyFetchTarget.GlobalInstance).GetScreenSize()[0] - 26;
			LoadingView loadingView = new LoadingView () { 
				Margin = new Thickness(0, 56, 0, 0),
				WidthRequest = 50,
				HeightRequest = 50,
				HorizontalOptions = LayoutOptions.Center
			};

            // Unlike the confirm popup, this label is always visible, even with an empty Title.
            Label titleLabel = new Label()
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["LABEL_ROBOTO_MEDIUM_16_44"],
                HorizontalOptions = LayoutOptions.CenterAndExpand,
				Margin = new Thickness (0, 30, 0, 0)
            };
            titleLabel.SetBinding(Label.TextProperty, "Title");

			Label messageLabel = new Label()
			{
				Style = (Style)Xamarin.Forms.Application.Current.Resources["LABEL_ROBOTO_MEDIUM_16_88"],
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Margin = new Thickness (0, 10, 0, 56)
			};
			messageLabel.SetBinding(Label.TextProperty, "Message");

			var stackLayout = new StackLayout
			{
                WidthRequest = screenWidth,
				BackgroundColor = Color.White,
				Spacing = 0,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Children = { loadingView, titleLabel, messageLabel }
			};

			return stackLayout;
		}
	}
}
