/*
 * Builds a history list screen in code and binds its controls by property name to a
 * HistoriesDetailViewModel that this page supplies as its content view model. The header, list and
 * delete-all button share the IsEnableDeleteAll flag, while the empty-state label and the loading
 * spinner follow their own flags. Share and delete actions from the base page read
 * SelectedItemCount, then send NavigationMessage notifications keyed by enum names for the view
 * model side to act on. A DeleteAllHistories message shows a confirmation popup and reports true
 * through the message's callback only when the user confirms.
 */
using WelmeBex.Converter;
using WelmeBex.Localize.Resource;
using WelmeBex.Views.Base;
using WelmeBex.ViewModels;
using WelmeBex.Views.Customs;
using Xamarin.Forms;
using WelmeBex.Utils;
using WelmeBex.ViewModels.Base;
using Rg.Plugins.Popup.Extensions;
using ImageButton = WelmeBex.Views.Customs.ImageButton;
namespace WelmeBex.Views
{
	public class HistoriesScreen : BaseContentPage
	{
		/// <summary>
		/// Holds the view tree after its first build, so later reads of PageContent return the same
		/// controls instead of rebuilding them.
		/// </summary>
		View _content;
		protected override View PageContent {
			get {
				if (_content == null) {
					_content = InitializeComponent ();
				}
				return _content;
			}
		}

		/// <summary>
		/// Each read constructs a new HistoriesDetailViewModel rather than returning a stored
		/// instance.
		/// </summary>
		protected override ScreenViewModel ContentViewModel {
			get {
				return new HistoriesDetailViewModel ();
			}
		}

		View InitializeComponent ()
		{
			var title = new Label { 
				Style = (Style)Application.Current.Resources ["LABEL_COLUMN_TITLE_STYLE"],
				Margin = new Thickness (57, 0, 0, 0),
				VerticalOptions = LayoutOptions.Center,
			};
			// The path goes through LanguageVM, so localized text comes from a nested object on
			// the binding context.
			title.SetBinding (Label.TextProperty, "LanguageVM.HistorySummaryInfo");
			var header = new StackLayout { 
				Style = (Style)Application.Current.Resources ["HEADER_ROW_STYLE"],
				Children = { title }
			};

			// The header hides together with the list and the delete button whenever
			// IsEnableDeleteAll is false.
			header.SetBinding (VisualElement.IsVisibleProperty, "IsEnableDeleteAll");

			// With RecycleElement, cells are reused across items, so everything shown in a row is
			// set through bindings on the item rather than assigned once.
			var contentList = new ExtendedListView (ListViewCachingStrategy.RecycleElement) { 
				Style = (Style)Application.Current.Resources ["LIST_VIEW_STYLE"],
				ItemTemplate = new DataTemplate (() => {
					
					var radioOption = new ImageButton () { 
						Style = (Style)Application.Current.Resources ["CHECKBOX_STYLE"],
						VerticalOptions = LayoutOptions.CenterAndExpand,
						HorizontalOptions = LayoutOptions.CenterAndExpand,
					};
					// The checkbox image is derived from the item's IsSelected value by
					// ImageDisplayConverter, with "CheckboxState" passed to its constructor.
					radioOption.SetBinding (Image.SourceProperty, "IsSelected", BindingMode.Default, new ImageDisplayConverter ("CheckboxState"));
					// On iOS the button is disabled and takes no taps itself, so the TickClick
					// binding on the enclosing SelectedStackView handles the row's tick.
					if (Utils.Utils.IsIOS) {
						radioOption.IsEnabled = false;
					}

					var checkboxLayout = new SelectedStackView () { 
						VerticalOptions = LayoutOptions.Fill,
						WidthRequest = 44,
						Spacing = 0,
						Selector = false,
						Children = { radioOption }
					};
					// Bindings inside the template resolve against the row's item, so TickClick
					// and IsShow are per-item properties.
					checkboxLayout.SetBinding (SelectedStackView.OnClickedProperty, "TickClick");
					checkboxLayout.SetBinding (VisualElement.IsVisibleProperty, "IsShow");

					var modelName = new Label { 
						Style = (Style)Application.Current.Resources ["LABEL_ROBOTO_MEDIUM_16_44"]
					};
						
					modelName.SetBinding (Label.TextProperty, "ModelName");

					var timeLabel = new Label { 
						Style = (Style)Application.Current.Resources ["LABEL_ROBOTO_REGULAR_14_88"],
					};
					// The nested History.TimeStamp value is formatted for display by
					// DateDisplayConverter before it reaches the label.
					timeLabel.SetBinding (Label.TextProperty, "History.TimeStamp", BindingMode.Default, converter: new DateDisplayConverter ("TimeStamp"));

					var pathLabel = new Label { 
						Style = (Style)Application.Current.Resources ["LABEL_ROBOTO_REGULAR_14_44"],
						LineBreakMode = LineBreakMode.TailTruncation
					};
					// TailTruncation keeps long log paths on a single line by cutting off their
					// end.
					pathLabel.SetBinding (Label.TextProperty, "LogsPath");

					var columnTextLayout = new StackLayout { 
						HorizontalOptions = LayoutOptions.FillAndExpand,
						VerticalOptions = LayoutOptions.CenterAndExpand,
						Spacing = 0,
						Margin = new Thickness (12, 0, 0, 0),
						Children = { modelName, timeLabel, pathLabel }
					};
					var stackLayout = new StackLayout { 
						Orientation = StackOrientation.Horizontal,
						Spacing = 0,
						Children = { checkboxLayout, columnTextLayout }
					};

					return new ViewCell{ View = stackLayout };
				})
			};
			// These list bindings resolve against the page's view model, not a row item, so the
			// click handlers and Histories live on the screen's view model.
			contentList.SetBinding (ListView.ItemsSourceProperty, "Histories");
			contentList.SetBinding (ExtendedListView.ItemClickedProperty, "ItemClicked");
			contentList.SetBinding (ExtendedListView.ItemLongClickedProperty, "ItemLongClickedHandle");
			contentList.SetBinding (VisualElement.IsVisibleProperty, "IsEnableDeleteAll");

			var noDataLbl = new Label {
				Style = (Style)Application.Current.Resources ["LABEL_ROBOTO_MEDIUM_16_44"],
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Center
			};
			// The no-data label has its own flag and does not depend on IsEnableDeleteAll.
			noDataLbl.SetBinding (VisualElement.IsVisibleProperty, "ShowMessageNoData");
			noDataLbl.SetBinding (Label.TextProperty, "LanguageVM.NoHistories");

			var loadingView = new LoadingView {
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};
			var stackLoadingLayout = new StackLayout {
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children = { loadingView }
			};
			stackLoadingLayout.SetBinding (VisualElement.IsVisibleProperty, "ShowLoading");

			var deleteButton = new Button { 
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = 50,
				TextColor = Color.FromHex ("#FFFFFF"),
				BackgroundColor = Color.FromHex ("#E25740")
			};
			deleteButton.SetBinding (VisualElement.IsVisibleProperty, "IsEnableDeleteAll");
			deleteButton.SetBinding (Button.TextProperty, "LanguageVM.DeleteHistories");

			deleteButton.SetBinding (Button.CommandProperty, "DeleteHistoriesClick");

			// Children stack top to bottom: header, divider, list, no-data label, loading overlay,
			// then the delete-all button.
			var layout = new StackLayout { 
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Children = { header, new LineHorizontal (), contentList, noDataLbl, stackLoadingLayout, deleteButton },
				Spacing = 0
			};

			return layout;
		}

		protected override void SubscribeToMessages ()
		{ 
			base.SubscribeToMessages ();
			// The handler is keyed by the enum name string, which UnsubscribeFromMessages must
			// pass back unchanged to remove it.
			MessagingCenter.Subscribe<NavigationMessage> (this, eNavigationMessage.DeleteAllHistories.ToString (), (navigationMessage) => {

				// The popup is pushed on the main thread because the message may arrive from
				// another thread.
				Device.BeginInvokeOnMainThread (async () => {
					// The callback runs with true only from the YES command; cancelling leaves it
					// uncalled.
					var confirm = new BaseConfirmViewModel ("icon_error.png", AppResources.HISTORY_DELETE_ALL_HISTORIES_CONFIRM, string.Empty, AppResources.YES, AppResources.CANCEL, new Command(obj=>{
						if(navigationMessage.CallBack != null)
							navigationMessage.CallBack.Invoke(true);
					}));
					await this.Navigation.PushPopupAsync (new ConfirmPopupPage (confirm), true);
				});

			});
		}

		protected override void HandleShareButtonClick() {			
			ShareItemClick ();
		}

		protected override void HandleDeleteButtonClick() {			
			DeleteItemClick ();
		}

		protected override void UnsubscribeFromMessages()
		{
			base.UnsubscribeFromMessages();
			MessagingCenter.Unsubscribe<NavigationMessage> (this, eNavigationMessage.DeleteAllHistories.ToString());
		}

		async void ShareItemClick()
		{
			// Sharing requires a connection; with one present but zero items selected, nothing is
			// sent and no alert appears.
			var nativeApp = DependencyService.Get<INativeApp>();
			var isConnect = nativeApp.IsCheckInternetConnection ();
			if (isConnect)
			{
				var selectedCount = (BindingContext as HistoriesDetailViewModel).SelectedItemCount;
				if(selectedCount > 0)
				{
					MessagingCenter.Send(new NavigationMessage(), eNavigationMessage.ShareHistoryItems.ToString ());
				}
			}
			else
			{
				// DisplayAlert returns true for the YES button, which then opens the device's
				// internet settings.
				var result = await DisplayAlert (AppResources.TITLE_NO_INTERNET, AppResources.MESSAGE_NO_INTERNET, AppResources.YES, AppResources.CANCEL);
				if(result)
				{
					DependencyService.Get<INativeApp>().OpenInternetSetting();
				}
			}
		}

		async void DeleteItemClick()
		{
			// With zero selected items no popup is shown.
			var countChecked = (BindingContext as HistoriesDetailViewModel).SelectedItemCount;
			
			if (countChecked > 0)
			{
				// The count is prefixed directly to the resource text, so 3 selected items
				// produces "3" followed by the confirm message.
				var confirm = new BaseConfirmViewModel ("icon_error.png", string.Format ("{0}{1}", countChecked, AppResources.HISTORY_DELETE_SELECTED_HISTORIES_CONFIRM), string.Empty,  AppResources.YES, AppResources.CANCEL, new Command (obj=>{
					// Confirming only sends DeleteHistoryItems; the deletion itself is left to
					// whoever subscribes to that message.
					MessagingCenter.Send(new NavigationMessage(), eNavigationMessage.DeleteHistoryItems.ToString ());
					
				}));
				await this.Navigation.PushPopupAsync (new ConfirmPopupPage (confirm), true);
			}
		}

	}
}
