/*
 * Lists the open-source components used by the app, which here is a single tappable row for the
 * geolocator plugin. A tap goes to the view model through the GeoBtnClicked binding. The page
 * opens the license detail screen only when a ShowOpenSourceDetailScreen message arrives.
 */
using System;

using Xamarin.Forms;

using WelmeBex.Localize.Resource;
using WelmeBex.Utils;
using WelmeBex.ViewModels;
using WelmeBex.ViewModels.Base;
using WelmeBex.Views.Customs;
using WelmeBex.Views.Base;

namespace WelmeBex.Views
{
	public class OpenSourceScreen : BaseContentPage
	{
		const int MENU_ROW_HEIGHT = 60;

		View _view;
		OpenSourceViewModel _model = new OpenSourceViewModel ();

		protected override View PageContent {
			get {
				if ( _view == null ) {
					_view = InitializeComponent();
				}
				return _view;
			}
		}
		protected override ScreenViewModel ContentViewModel {
			get {
				return _model;
			}
		}

		public View InitializeComponent()
		{

			var lbGeo = RenderTitle ();
			lbGeo.SetBinding (Label.TextProperty, "LanguageVM.GeolocatorPlugin");

			View stackGeo = new SelectedStackView {
				Children = { lbGeo },
				Orientation = StackOrientation.Horizontal,
				HeightRequest = MENU_ROW_HEIGHT,
			};
			stackGeo.SetBinding (SelectedStackView.OnClickedProperty , "GeoBtnClicked");

			return new StackLayout {
				Spacing = 0,
				Orientation = StackOrientation.Vertical,
				BackgroundColor =  Color.White,
				Children = {
					stackGeo,
					RenderSeparator (2),
				}
			};
		}

		Label RenderTitle()
		{

			Label title = new Label {
				Style = (Style)Application.Current.Resources ["LABEL_ROBOTO_REGULAR_16_44"],
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness (13, 0, 13, 0)
			};

			return title;
		}

		protected override void SubscribeToMessages () {
			base.SubscribeToMessages ();

			// The message parameter is ignored, and every such message opens the geolocator
			// license.
			MessagingCenter.Subscribe <NavigationMessage> ( this, eNavigationMessage.ShowOpenSourceDetailScreen.ToString(),  
				(navigationMessage) => {
					OpenOpenSourceDetailScreen();
				});
		}

		async void OpenOpenSourceDetailScreen()
		{
			await Navigation.PushAsync (new OpenSourceDetailScreen (Constants.License.Geo));
		}

		protected override void UnsubscribeFromMessages() {
			base.UnsubscribeFromMessages ();

			// Uses the same key as the subscription so that the handler is removed.
			MessagingCenter.Unsubscribe <NavigationMessage> ( this, eNavigationMessage.ShowOpenSourceDetailScreen.ToString() );
		}

	}

}
