/*
 * Shows the text of one open-source license, chosen by the license value given to the constructor,
 * in a single label bound to the view model's Content.
 */
using Xamarin.Forms;
using WelmeBex.ViewModels;
using WelmeBex.Views.Base;

namespace WelmeBex.Views
{
	public class OpenSourceDetailScreen : BaseContentPage
	{
		View _view;

		OpenSourceDetailViewModel _model = new OpenSourceDetailViewModel ();

		public OpenSourceDetailScreen (Utils.Constants.License licenseNumber)
		{
			_model.LicenseNumber = licenseNumber;
		}

		/// <summary>
		/// Builds the view once and returns the cached view on later calls.
		/// </summary>
		protected override View PageContent {
			get {
				if ( _view == null ) {
					_view = InitializeComponent();
				}
				return _view;
			}
		}

		protected override ViewModels.Base.ScreenViewModel ContentViewModel {
			get {
				return _model;
			}
		}

		public View InitializeComponent()
		{

			var label = new Label {
				Style = (Style)Application.Current.Resources ["LABEL_ROBOTO_REGULAR_16_44"],
				VerticalOptions = LayoutOptions.Center,
				FontSize = 12,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness (13, 13, 13, 0)
			};

			label.SetBinding (Label.TextProperty, "Content");

			return new StackLayout {
				Spacing = 0,
				Orientation = StackOrientation.Vertical,
				BackgroundColor =  Color.White,
				Children = {
					label,
				}
			};
		}
	}
}
