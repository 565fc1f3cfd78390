/*
 * Builds a firmware-update screen whose content is three stacked sections: the firmware list with
 * an update button, a no-data message, and a loading indicator. Each section's visibility is bound
 * to its own flag on the view model, so the model decides which one shows. The screen listens for
 * navigation messages from the model to open device selection or to show a retry dialog after a
 * failed download or invalid data. The dialogs' Yes and No commands call back into the same model
 * instance, which is created on the first ViewModel access.
 */
using System;
using Xamarin.Forms;

using WelmeBex.Converter;
using WelmeBex.Views.Customs;
using WelmeBex.ViewModels.Base;
using WelmeBex.ViewModels;
using WelmeBex.Models;
using Rg.Plugins.Popup.Extensions;

namespace WelmeBex.Views
{
	public class ListUpdateFirmwareScreen : ScreenTemplate
	{
		const int ROW_SPACING = 2;
		const int MENU_ROW_HEIGHT = 41;
		const int LABEL_WIDTH = 111;
		const int LABEL_MARGIN = 20;

		ListUpdateFirmwareViewModel _model;

		/// <summary>
		/// Lazily creates the view model on first access. The constructor goes through this getter,
		/// so _model is non-null before any message handler or dialog command uses it.
		/// </summary>
		public override TemplateViewModel ViewModel {
			get {
				if (_model == null) {
					_model = new ListUpdateFirmwareViewModel ();
				}
				return _model;
			}
		}

		/// <summary>
		/// Builds a fresh view tree on each call and hides the second and third header sections as
		/// a side effect.
		/// </summary>
		public override View ContentView {
			get {
				headerTextSection2.IsVisible = false;
				headerTextSection3.IsVisible = false;

				var lable = new RobotoRegularLabel() {
					FontSize = 12,
				};
				lable.SetBinding (Label.TextProperty, "LanguageVM.Lastest");


				// RecycleElement reuses cells as rows scroll, so each cell gets its text and
				// colour only from bindings and keeps no per-item state of its own.
				ExtendedListView listFirmware = new ExtendedListView (ListViewCachingStrategy.RecycleElement) {
					RowHeight = 50,
					BackgroundColor = Color.White,
					Margin = new Thickness(0, 10, 0, 10),
					SeparatorVisibility = SeparatorVisibility.None,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand,
					ItemTemplate =  new DataTemplate (() => {
						Label titleLabel = new Label {
							BackgroundColor = Color.White,
							Style = (Style)Application.Current.Resources ["LABEL_ROBOTO_REGULAR_16_44"],
							VerticalTextAlignment = TextAlignment.Center,
							HorizontalOptions = LayoutOptions.FillAndExpand,
							VerticalOptions = LayoutOptions.FillAndExpand,
							Margin = new Thickness(9, 0, 0, 0),
						};

						titleLabel.SetBinding(Label.TextProperty, "Name");
						// The label and its container both bind their background to Selected
						// through the same converter, so the whole row's fill changes together
						// when an item's Selected value changes.
						titleLabel.SetBinding (VisualElement.BackgroundColorProperty, "Selected", BindingMode.Default, new ColorDisplayConverter ("FirmwareSelected"));

						var firmwareItem = new StackLayout {
							BackgroundColor = Color.White,
							HorizontalOptions = LayoutOptions.FillAndExpand,
							VerticalOptions = LayoutOptions.FillAndExpand,
							Spacing = 0,
							Margin  = new Thickness (1, Device.OnPlatform<int>(2, 1, 1), 1, 1),
							Children = {
								titleLabel,
							}
						};

						firmwareItem.SetBinding (VisualElement.BackgroundColorProperty, "Selected", BindingMode.Default, new ColorDisplayConverter ("FirmwareSelected"));

						// Outer grey layer that only acts as the row outline around the white
						// firmwareItem.
						StackLayout borderLayout = new StackLayout {
							BackgroundColor = Color.FromHex("#D6D6D6"),
							HorizontalOptions = LayoutOptions.FillAndExpand,
							VerticalOptions = LayoutOptions.FillAndExpand,
							Spacing = 0,
							Children = {
								firmwareItem
							}
						};

						return new ViewCell {
							View = borderLayout
						};
					}),

				}; listFirmware.SetBinding(ExtendedListView.ItemsSourceProperty, "SelnodorFiles");
				   // Row taps go to the view model's SelnodorFileSelected rather than the list's
				   // own selection handling.
				   listFirmware.SetBinding(ExtendedListView.ItemClickedProperty, "SelnodorFileSelected");

				var buttonUpdate =  new Button {
					HeightRequest = 50,
					VerticalOptions = LayoutOptions.EndAndExpand,
					BackgroundColor =  Color.FromHex ("#03AAD6"), 
					TextColor = Color.White
				};
				buttonUpdate.SetBinding (Button.TextProperty, "LanguageVM.Update");
				// The update button runs the model's SelectDeviceClick command. Moving to device
				// selection happens only when the model sends the ShowDeviceSelection message
				// handled below.
				buttonUpdate.SetBinding (Button.CommandProperty, "SelectDeviceClick");

				StackLayout bottomPart = new StackLayout {
					BackgroundColor = Color.FromHex("#FFFFFF"),
					VerticalOptions = LayoutOptions.FillAndExpand,
					Spacing = 0,
					Margin = new Thickness(13,15,13,13),
					Children = {
						lable,
						listFirmware,
						buttonUpdate
					}
				};

				// The data, no-data and loading sections are siblings that hide themselves through
				// their own flags. Which one shows is set entirely by the model's IsShowData,
				// IsShowNoData and IsShowLoading values.
				bottomPart.SetBinding(VisualElement.IsVisibleProperty, "IsShowData");

				var loadingView = new LoadingView() {
					VerticalOptions = LayoutOptions.CenterAndExpand,
					HorizontalOptions = LayoutOptions.CenterAndExpand,
				};
				var loadingStack = new StackLayout() {
					VerticalOptions = LayoutOptions.FillAndExpand,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					Children = {
						loadingView
					}
				};
				loadingStack.SetBinding(VisualElement.IsVisibleProperty, "IsShowLoading");

				var noDataLabel = new Label() {
					Style = (Style)Application.Current.Resources ["LABEL_ROBOTO_MEDIUM_16_44"],
					VerticalOptions = LayoutOptions.CenterAndExpand,
					HorizontalOptions = LayoutOptions.CenterAndExpand,
				};
				noDataLabel.SetBinding(Label.TextProperty, "LanguageVM.NoData");
				var noDataStack = new StackLayout(){
					VerticalOptions = LayoutOptions.FillAndExpand,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					Children = {
						noDataLabel
					}
				};
				noDataStack.SetBinding(VisualElement.IsVisibleProperty, "IsShowNoData");

				return new StackLayout {
					Orientation = StackOrientation.Vertical,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand,
					Spacing = 0,
					Children = {
						bottomPart, 
						noDataStack,
						loadingStack
					}
				};
			}
		}

		/// <summary>
		/// Passes the tab model to the view model so that GoToDeviceSelectionScreen can forward it
		/// to the next screen.
		/// </summary>
		public ListUpdateFirmwareScreen (TopViewTabModel tabModel)
		{
			(ViewModel as ListUpdateFirmwareViewModel).TabModel = tabModel;
		}

		protected override void SubscribeToMessages () {
			base.SubscribeToMessages ();

			// Subscriptions are keyed by the enum value's string name. UnsubscribeFromMessages
			// must remove these same three keys.
			MessagingCenter.Subscribe <NavigationMessage> ( this, eNavigationMessage.ShowDeviceSelection.ToString(),  
				(navigationMessage) => {
					// The message Parameter must be an Update instance, or this cast throws.
					GoToDeviceSelectionScreen((Update)navigationMessage.Parameter);
				});

			MessagingCenter.Subscribe <NavigationMessage> ( this, eNavigationMessage.CannotDownloadFile.ToString(),  
				(obj) => {
					ShowDownloadFailDialog();
				});

			MessagingCenter.Subscribe <NavigationMessage> ( this, eNavigationMessage.DataInvalid.ToString(),  
				(obj) => {
					ShowDataInvalidDialog();
				});
		}

		/// <summary>
		/// Pushes a confirm popup with an error icon. The two commands run when the user confirms
		/// or cancels.
		/// </summary>
		async void ShowDialog(string title, string message, string ok, string cancel, Command cmOk, Command cmCancel)
		{
			
			var viewModel = new BaseConfirmViewModel("icon_error.png", title, message, ok, cancel, cmOk, cmCancel);

			await Navigation.PushPopupAsync(new ConfirmPopupPage(viewModel));
		}

		async void ShowDownloadFailDialog()
		{
			// The localized message goes in the title slot, and the message slot is null. Yes
			// reloads firmware information only when the model's IsEventValid returns true. No
			// calls SetState(false).
			ShowDialog(Localize.Resource.AppResources.UPDATE_FIRMWARE_DOWNLOAD_FAIL_MESSAGE, null, WelmeBex.Localize.Resource.AppResources.YES, WelmeBex.Localize.Resource.AppResources.NO, new Command((obj) => {
				if (_model.IsEventValid()) {
					_model.LoadFirmwareInformation();
				}

			}), new Command( () => {
				_model.SetState(false);
			}));
		}

		async void ShowDataInvalidDialog()
		{
			// Yes reloads firmware information directly, with no IsEventValid check. No calls
			// SetState(false), the same as the download-fail dialog.
			ShowDialog(Localize.Resource.AppResources.UPDATE_FIRMWARE_DATA_INVALID_MESSAGE, null, WelmeBex.Localize.Resource.AppResources.YES, WelmeBex.Localize.Resource.AppResources.NO, new Command((obj) => {
					this._model.LoadFirmwareInformation();
			}), new Command( () => {
				this._model.SetState(false);
			}));
		}

		protected override void UnsubscribeFromMessages() {
			base.UnsubscribeFromMessages();

			MessagingCenter.Unsubscribe <NavigationMessage> ( this, eNavigationMessage.ShowDeviceSelection.ToString() );
			MessagingCenter.Unsubscribe <NavigationMessage> ( this, eNavigationMessage.CannotDownloadFile.ToString() );
			MessagingCenter.Unsubscribe <NavigationMessage> ( this, eNavigationMessage.DataInvalid.ToString() );
		}

		async void GoToDeviceSelectionScreen(Update lastUpdate)
		{
			// Reuses the TabModel set in the constructor so the device selection screen works
			// under the same tab.
			await Navigation.PushAsync(new DeviceSelectionScreen(lastUpdate, (ViewModel as ListUpdateFirmwareViewModel).TabModel));
		}
	}
}
