/*
 * Shows the log entries of a CT device as a list with date, location, blade position and height
 * position, plus export and delete buttons and a line with the latest log date. The view tree is
 * built once and bound to a lazily created CTLogDataViewModel. Messages received through
 * MessagingCenter are turned into list scrolling, a delete confirmation, a file-name input popup,
 * an export-failed alert and an export progress popup. Callbacks carried inside those messages
 * hand the user's answers back to whoever sent them. Subscriptions are added and removed in the
 * base template's subscribe and unsubscribe overrides, which must stay paired.
 */
using WelmeBex.Converter;
using WelmeBex.Localize.Resource;
using WelmeBex.Utils;
using WelmeBex.ViewModels;
using WelmeBex.ViewModels.Base;
using WelmeBex.ViewModels.Devices.CT;
using WelmeBex.ViewModels.LanguagesModel;
using WelmeBex.Views.Customs;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace WelmeBex.Views
{
	public class CTLogDataScreen : ScreenTemplate
	{
		#region Constructors
		/// <summary>
		/// Only a CtItemModel is handed to the view model; a null or other TopItemsModel leaves it
		/// without an item. Reading ViewModel here creates the view model through the lazy getter,
		/// so the constructor and the bindings share one instance.
		/// </summary>
		public CTLogDataScreen(TopItemsModel item)
		{
			if (item != null && item is CtItemModel)
			{
				ViewModel.SetRsItemModel(item, true);
			}
		}
		#endregion

		#region Variables
		/// <summary>
		/// Each row stacks a date line over a line of three data cells, so the fixed height must
		/// fit both.
		/// </summary>
		private const int MENU_ROW_HEIGHT = 70;
		private CTLogDataViewModel _viewModel;
		/// <summary>
		/// Upper bound of the InputRange that checks the export file name typed in the input popup.
		/// </summary>
		private const int FILE_NAME_MAX_LENGTH = 127;
		private ExtendedListView _listLogs;
		private View _content;
		/// <summary>
		/// Set when the export progress popup is pushed; CloseExportProgress pops only when a
		/// progress popup has been shown at least once.
		/// </summary>
		private LoadingPopupPage _exportingDialog;
		/// <summary>
		/// The three column widths make up the full screen width: location takes half and each
		/// position column a quarter. ScreenSize holds ints, so the division is integer: a width of
		/// 401 gives 200, 100 and 100.
		/// </summary>
		private float _widthLocation
		{
			get
			{
				return this.ScreenSize[0] / 2;
			}
		}
		private float _widthRotatePosition
		{
			get
			{
				return this.ScreenSize[0] / 4;
			}
		}
		private float _widthHeightPosition
		{
			get
			{
				return this.ScreenSize[0] / 4;
			}
		}
		#endregion

		#region Properties
		/// <summary>
		/// Created on first access and cached, so every later caller gets the same
		/// CTLogDataViewModel.
		/// </summary>
		public override TemplateViewModel ViewModel
		{
			get
			{
				if (this._viewModel == null)
				{
					this._viewModel = new CTLogDataViewModel();
				}
				return this._viewModel;
			}
		}

		/// <summary>
		/// Built on the first read and then cached in _content, so later reads return the same tree
		/// and its bindings. Binding paths resolve against the page's binding context, except where
		/// a binding sets its own Source.
		/// </summary>
		public override View ContentView
		{
			get
			{
				if (this._content == null)
				{
					int width = ScreenSize[0];

					Label lbLogDataTitle = new Label()
					{
						Style = (Style)Xamarin.Forms.Application.Current.Resources["LABEL_COLUMN_TITLE_STYLE"],
						Margin = new Thickness(13, 0, 0, 0),
						VerticalOptions = LayoutOptions.Center
					};
					lbLogDataTitle.SetBinding(Label.TextProperty, "LanguageVM.LogDataList");

					// The width subtracts the 13-point left margin so this header ends where the
					// location column below ends. On a 400-wide screen the label is 187 wide plus
					// 13 of margin, which matches the 200-wide cell.
					Label lbLocationTitle = new Label()
					{
						Style = (Style)Xamarin.Forms.Application.Current.Resources["LABEL_ROBOTO_REGULAR_14_44"],
						Margin = new Thickness(13, 0, 0, 0),
						WidthRequest = _widthLocation - 13,
						VerticalOptions = LayoutOptions.Center
					};
					lbLocationTitle.SetBinding(Label.TextProperty, "LanguageVM.Location");

					Label lbRotatePositionTitle = new Label()
					{
						Style = (Style)Xamarin.Forms.Application.Current.Resources["LABEL_ROBOTO_REGULAR_14_44"],
						WidthRequest = _widthRotatePosition,
						VerticalOptions = LayoutOptions.Center
					};
					lbRotatePositionTitle.SetBinding(Label.TextProperty, "LanguageVM.BladePosition");

					Label lbHeightPositionTitle = new Label()
					{
						Style = (Style)Xamarin.Forms.Application.Current.Resources["LABEL_ROBOTO_REGULAR_14_44"],
						WidthRequest = _widthHeightPosition,
						VerticalOptions = LayoutOptions.Center
					};
					lbHeightPositionTitle.SetBinding(Label.TextProperty, "LanguageVM.HeightPosition");

					// The header labels get the same widths as the row cells, so the captions line
					// up over their columns.
					StackLayout boxLogDataTitleRow = new StackLayout()
					{
						BackgroundColor = Color.FromHex("#efefef"),
						Orientation = StackOrientation.Horizontal,
						Padding = new Thickness(0, 10, 0, 10),
						Children =
						{ 
							lbLocationTitle,
							lbRotatePositionTitle,
							lbHeightPositionTitle
						}
					};
					StackLayout boxLogDataTitle = new StackLayout()
					{
						Style = (Style)Xamarin.Forms.Application.Current.Resources["HEADER_ROW_STYLE_2"],
						Children = {
							lbLogDataTitle
						}
					};
					// Log data
					_listLogs = new ExtendedListView(ListViewCachingStrategy.RecycleElement)
					{
						Style = (Style)Xamarin.Forms.Application.Current.Resources["LIST_VIEW_STYLE"],
						RowHeight = MENU_ROW_HEIGHT,
						ItemTemplate = new DataTemplate(() =>
						{
							// With RecycleElement caching, cells are reused and each cell's
							// binding context becomes the log item it shows. Plain paths such as
							// LogDate therefore read from the item.
							Label logDate = new Label()
							{
								Style = (Style)Xamarin.Forms.Application.Current.Resources["LABEL_ROBOTO_MEDIUM_12_88"],
								Margin = new Thickness(13, 10, 0, 0),
								LineBreakMode = LineBreakMode.TailTruncation
							};
							logDate.SetBinding(Label.TextProperty, "LogDate");

							// layout location
							Image locationImage = new Image()
							{
								WidthRequest = 20,
								HeightRequest = 20,
								Source = "ic_location.png",
								VerticalOptions = LayoutOptions.Center,
								Margin = new Thickness(13, 0, 8, 0)
							};
							Label latitude = new Label()
							{
								Style = (Style)Xamarin.Forms.Application.Current.Resources["LABEL_ROBOTO_MEDIUM_10_44"]
							};
							// Inside a row the binding context is the log item, so the caption
							// text is reached through the page (Source = this) and its
							// BindingContext.LanguageVM.
							latitude.SetBinding(Label.TextProperty, new Binding { Path = "BindingContext.LanguageVM.Latitude", Source = this });
							Label longitude = new Label()
							{
								Style = (Style)Xamarin.Forms.Application.Current.Resources["LABEL_ROBOTO_MEDIUM_10_44"]
							};
							longitude.SetBinding(Label.TextProperty, new Binding { Path = "BindingContext.LanguageVM.Longitude", Source = this });
							StackLayout boxLocationText = new StackLayout()
							{
								Orientation = StackOrientation.Vertical,
								Children =
								{
									latitude,
									longitude
								}
							};
							Label latitude2 = new Label()
							{
								Style = (Style)Xamarin.Forms.Application.Current.Resources["LABEL_ROBOTO_MEDIUM_10_44"]
							};
							// The item's Latitude value passes through StringDisplayConverter,
							// built with the "NoLocation" argument, before it is displayed;
							// longitude2 below works the same way.
							latitude2.SetBinding(Label.TextProperty, "Latitude", BindingMode.Default, new StringDisplayConverter("NoLocation"));
							Label longitude2 = new Label()
							{
								Style = (Style)Xamarin.Forms.Application.Current.Resources["LABEL_ROBOTO_MEDIUM_10_44"]
							};
							longitude2.SetBinding(Label.TextProperty, "Longitude", BindingMode.Default, new StringDisplayConverter("NoLocation"));
							StackLayout boxLocationData = new StackLayout()
							{
								Orientation = StackOrientation.Vertical,
								Children =
								{
									latitude2,
									longitude2
								}
							};

							// Takes _widthLocation so the cell lines up under the location header.
							StackLayout boxLocation = new StackLayout()
							{
								Orientation = StackOrientation.Horizontal,
								VerticalOptions = LayoutOptions.Center,
								WidthRequest = _widthLocation,
								Children =
								{
									locationImage,
									boxLocationText,
									boxLocationData
								}
							};

							Image rotatePositionImage = new Image()
							{
								WidthRequest = 20,
								HeightRequest = 20,
								Source = "ic_rotate_position.png",
								Margin = new Thickness(0, 0, 8, 0)
							};
							Label rotatePositionData = new Label()
							{
								Style = (Style)Xamarin.Forms.Application.Current.Resources["LABEL_ROBOTO_REGULAR_16_44"],
							};
							rotatePositionData.SetBinding(Label.TextProperty, "RotatePosition");
							StackLayout rotateBox = new StackLayout()
							{
								Orientation = StackOrientation.Horizontal,
								VerticalOptions = LayoutOptions.Center,
								WidthRequest = _widthRotatePosition,
								Children = {
									rotatePositionImage,
									rotatePositionData
								}
							};
							Image heightPositionImage = new Image()
							{
								WidthRequest = 20,
								HeightRequest = 20,
								Source = "ic_height_position.png",
								Margin = new Thickness(0, 0, 8, 0)
							};
							Label heightPositionData = new Label()
							{
								Style = (Style)Xamarin.Forms.Application.Current.Resources["LABEL_ROBOTO_REGULAR_16_44"]
							};
							heightPositionData.SetBinding(Label.TextProperty, "HeightPosition");
							StackLayout heightPositionBox = new StackLayout()
							{
								Orientation = StackOrientation.Horizontal,
								VerticalOptions = LayoutOptions.Center,
								WidthRequest = _widthHeightPosition,
								Children = {
									heightPositionImage,
									heightPositionData
								}
							};

							// final
							StackLayout box = new StackLayout()
							{
								Orientation = StackOrientation.Horizontal,
								VerticalOptions = LayoutOptions.FillAndExpand,
								HorizontalOptions = LayoutOptions.FillAndExpand,
								Spacing = 0,
								Children = {
									boxLocation,
									rotateBox,
									heightPositionBox
								}
							};

							// Full
							StackLayout boxFull = new StackLayout()
							{
								Spacing = 0,
								Children = {
									logDate,
									box
								}
							};
							// A date label sits above a horizontal row of location, rotate and
							// height cells with no spacing between them.
							return new ViewCell { View = boxFull };
						})
					};
					// The list rows come from the view model's LogsData collection.
					_listLogs.SetBinding(ListView.ItemsSourceProperty, "LogsData", BindingMode.TwoWay);

					// Latest
					Label lbLastestTitle = new Label()
					{
						Style = (Style)Xamarin.Forms.Application.Current.Resources["LABEL_ROBOTO_REGULAR_12_44"],
						VerticalOptions = LayoutOptions.Center,
						Margin = new Thickness(13, 0, 2, 0)
					};
					lbLastestTitle.SetBinding(Label.TextProperty, "LanguageVM.Lastest");
					Label lbLogDate = new Label()
					{
						Style = (Style)Xamarin.Forms.Application.Current.Resources["LABEL_ROBOTO_REGULAR_12_44"],
						VerticalOptions = LayoutOptions.Center,
						TextColor = Color.FromHex("#03AAD6")
					};
					// Reads LogDate of the view model's Lastest entry and formats it through
					// DateDisplayConverter with the "Date" argument.
					lbLogDate.SetBinding(Label.TextProperty, new Binding { Path = "Lastest.LogDate", Converter = new DateDisplayConverter("Date") });
					StackLayout boxLatest = new StackLayout()
					{
						Spacing = 0,
						Orientation = StackOrientation.Horizontal,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						HeightRequest = 30,
						Children = {
							lbLastestTitle,
							lbLogDate
						}
					};

					// Button
					int widthButton = width / 2;

					// Each footer button asks for half the screen width, so the two buttons share
					// the row.
					Button btExportData = new Button()
					{
						Style = (Style)Xamarin.Forms.Application.Current.Resources["BUTTON_ROBOTO_MEDIUM_14_FF"],
						WidthRequest = widthButton,
						BorderRadius = 0
					};
					btExportData.SetBinding(Button.TextProperty, "LanguageVM.Export");
					// Only runs the view model's ExportClick command; the file-name prompt appears
					// when an ExportLog message arrives.
					btExportData.SetBinding(Button.CommandProperty, "ExportClick");
					Button btDelete = new Button()
					{
						Style = (Style)Xamarin.Forms.Application.Current.Resources["BUTTON_ROBOTO_MEDIUM_14_FF"],
						BorderRadius = 0,
						WidthRequest = widthButton
					};
					btDelete.SetBinding(Button.TextProperty, "LanguageVM.Delete");
					btDelete.SetBinding(Button.CommandProperty, "DeleteClick");

					StackLayout boxFooter = new StackLayout()
					{
						Spacing = 1,
						Orientation = StackOrientation.Horizontal,
						VerticalOptions = LayoutOptions.End,
						Children = {
							btExportData,
							btDelete
						}
					};


					StackLayout boxContent = new StackLayout()
					{
						VerticalOptions = LayoutOptions.FillAndExpand,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						Spacing = 0,
						Children = {
							boxLogDataTitle,
							boxLogDataTitleRow,
							new LineHorizontal(),
							_listLogs,
							boxLatest,
							boxFooter
						}
					};
					// The content, the no-data label and the loading box are siblings in one
					// StackLayout. The bound IsExistLogData, ShowMessageNoData and ShowLoading
					// flags decide which of them are visible.
					boxContent.SetBinding(StackLayout.IsVisibleProperty, "IsExistLogData");

					// no data
					Label lbNoItem = new Label()
					{
						Style = (Style)Xamarin.Forms.Application.Current.Resources["LABEL_ROBOTO_MEDIUM_16_44"],
						VerticalOptions = LayoutOptions.FillAndExpand,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						VerticalTextAlignment = TextAlignment.Center,
						HorizontalTextAlignment = TextAlignment.Center
					};
					lbNoItem.SetBinding(Label.IsVisibleProperty, "ShowMessageNoData");
					lbNoItem.SetBinding(Label.TextProperty, "LanguageVM.NoData");
					LoadingView ld = new LoadingView()
					{
						VerticalOptions = LayoutOptions.CenterAndExpand,
						HorizontalOptions = LayoutOptions.CenterAndExpand
					};
					// The spinner's rotation is bound to ShowLoading only on iOS; on other
					// platforms the LoadingView keeps its default, and the surrounding box's
					// visibility still follows ShowLoading.
					if (Utils.Utils.IsIOS)
					{
						ld.SetBinding(LoadingView.ExecuteRotationProperty, "ShowLoading");
					}
					StackLayout boxLD = new StackLayout()
					{
						VerticalOptions = LayoutOptions.FillAndExpand,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						Children = { ld }
					};
					boxLD.SetBinding(StackLayout.IsVisibleProperty, "ShowLoading");

					this._content = new StackLayout()
					{
						BackgroundColor = Color.White,
						Spacing = 0,
						VerticalOptions = LayoutOptions.FillAndExpand,
						Children = { boxContent, lbNoItem, boxLD }
					};
				}
				return this._content;
			}
		}
		#endregion

		#region Override Methods
		/// <summary>
		/// Each subscription is keyed by the enum member's name as a string, so a sender must
		/// publish a NavigationMessage under exactly that name to reach this page.
		/// </summary>
		protected override void SubscribeToMessages()
		{
			base.SubscribeToMessages();
			MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ScrollTo.ToString(), delegate (NavigationMessage obj)
			{
				Scroll(obj);
			});
			MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.DeleteAllLog.ToString(), delegate (NavigationMessage obj)
			{
				ShowConfirmDialog(obj);
			});
			MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ExportLog.ToString(), delegate (NavigationMessage obj)
			{
				ShowExportDialog(obj);
			});
			MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowAlertDialog.ToString(), delegate (NavigationMessage obj)
			{
				ShowExportFailDialog();
			});
			MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowLoadingDialog.ToString(), delegate (NavigationMessage obj)
			{
				// One message type both opens and closes the progress popup; DestroyFlag chooses
				// which.
				if (obj.DestroyFlag)
				{
					CloseExportProgress();
				}
				else
				{
					ShowExportProgress();
				}
			});
		}

		/// <summary>
		/// Waits 500 ms, then checks LogsData, so the count tested is the one at that moment. The
		/// item in obj.Parameter is scrolled into view at the end position without animation, and
		/// nothing happens when the list is null or empty.
		/// </summary>
		private async void Scroll(NavigationMessage obj)
		{
			await Task.Delay(500);
			if ((ViewModel as CTLogDataViewModel).LogsData != null && (ViewModel as CTLogDataViewModel).LogsData.Count > 0)
			{
				this._listLogs.ScrollTo(obj.Parameter, ScrollToPosition.End, false);
			}
		}

		private async void CloseThis()
		{
			await Navigation.PopAsync();
		}

		/// <summary>
		/// On iOS the pop is dispatched to the main thread; on other platforms it is awaited
		/// directly. PopPopupAsync removes the topmost popup, whichever one that is.
		/// </summary>
		private async void CloseExportProgress()
		{
			if (this._exportingDialog != null)
			{
				if (Utils.Utils.IsIOS)
				{
					Device.BeginInvokeOnMainThread(async () =>
					{
						await Navigation.PopPopupAsync(true);
					});
				}
				else
				{
					await Navigation.PopPopupAsync(true);
				}
			}
		}

		/// <summary>
		/// The icon, button texts and commands are left empty or null, so the popup carries only a
		/// title and a message and is closed through CloseExportProgress.
		/// </summary>
		private async void ShowExportProgress()
		{
			BaseConfirmViewModel confirmViewModel = new BaseConfirmViewModel(string.Empty, AppResources.LOG_DATA_EXPORTING, AppResources.LOG_DATA_EXPORTING_MESSAGE, String.Empty, String.Empty, null, null);

			this._exportingDialog = new LoadingPopupPage(confirmViewModel);
			await Navigation.PushPopupAsync(this._exportingDialog, true);
		}

		/// <summary>
		/// Parameter supplies the file extension and Parameter2 the prefilled name; both are cast
		/// to String. The sender's CallBack receives the entered name only when the user confirms,
		/// and a cancel leaves it uncalled.
		/// </summary>
		private async void ShowExportDialog(NavigationMessage obj)
		{
			InputPopupTextViewModel popup = new InputPopupTextViewModel(AppResources.LOG_DATA_EXPORT_SAVE_FILE, null, AppResources.CANCEL, AppResources.SAVE, "");
			// Accepts up to FILE_NAME_MAX_LENGTH under the BYTES check, and the pattern admits
			// only letters, digits, underscore, dot and hyphen. For example "log_01.csv" passes
			// while "my log" fails on the space. The * quantifier also lets an empty name match
			// the pattern.
			InputRange range = new InputRange(0, FILE_NAME_MAX_LENGTH, new InputCheckType[] { InputCheckType.BYTES, InputCheckType.REGEX }, @"^[a-zA-Z0-9_.-]*$", Keyboard.Default);
			InputPopupViewModel viewModel = new InputPopupViewModel(popup, eNavigationMessage.LogData, range);
			viewModel.Extension = (String)obj.Parameter;
			viewModel.InputText = (String)obj.Parameter2;
			viewModel.DidFinishInput = new Action<Boolean, String>(delegate (Boolean isOk, String value)
			{
				if (isOk)
				{
					obj.CallBack(value);
				}
			});
			await Navigation.PushPopupAsync(new InputPopupPage(viewModel, eNavigationMessage.LogData, false, false), true);
		}

		/// <summary>
		/// Choosing Yes runs the command, which calls CallBack(true) when one was supplied. Cancel
		/// has no command, so the sender hears nothing on a cancel.
		/// </summary>
		private void ShowConfirmDialog(NavigationMessage navigationMessage)
		{
			this.ShowDialog(AppResources.LOG_DATA_DELETE_ALL_CONFIRM, AppResources.LOG_DATA_DELETE_ALL_WARNING, AppResources.YES, AppResources.CANCEL, new Command(delegate (Object obj)
			{
				if (navigationMessage.CallBack != null)
				{
					navigationMessage.CallBack(true);
				}
			}), null);
		}

		/// <summary>
		/// Only an OK button is shown, since cancel text and both commands are null.
		/// </summary>
		private void ShowExportFailDialog()
		{
			this.ShowDialog(AppResources.LOG_DATA_EXPORT_FAILED, AppResources.LOG_DATA_EXPORT_FAILED_MESSAGE, AppResources.YES, null, null, null);
		}

		/// <summary>
		/// Every dialog pushed through here shows icon_error.png, including the delete
		/// confirmation.
		/// </summary>
		private async void ShowDialog(string title, string message, string ok, string cancel, Command cmOk, Command cmCancel)
		{
			BaseConfirmViewModel baseConfirmViewModel = new BaseConfirmViewModel("icon_error.png", title, message, ok, cancel, cmOk, cmCancel);
			await Navigation.PushPopupAsync(new ConfirmPopupPage(baseConfirmViewModel), true);
		}

		/// <summary>
		/// Removes the same five message names subscribed in SubscribeToMessages, so the page stops
		/// reacting once the base template unsubscribes it. A name added there must be added here
		/// too.
		/// </summary>
		protected override void UnsubscribeFromMessages()
		{
			base.UnsubscribeFromMessages();
			MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ScrollTo.ToString());
			MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.DeleteAllLog.ToString());
			MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ExportLog.ToString());
			MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowAlertDialog.ToString());
			MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowLoadingDialog.ToString());
		}

		#endregion
	}
}
