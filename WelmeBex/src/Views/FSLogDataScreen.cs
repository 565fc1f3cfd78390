/*
 * A Xamarin.Forms screen that lists fusion splicer log entries and shows the popups its view model
 * asks for. ContentView builds the layout once and binds it to the view model's data, visibility
 * flags and commands. The view model talks back through MessagingCenter. SubscribeToMessages maps
 * each eNavigationMessage key to a handler that scrolls the list, closes the screen, opens a
 * confirm, export-name or failure dialog, shows or hides an export progress popup, or pushes a
 * detail page. Dialog results return to the sender through the message's CallBack, and
 * UnsubscribeFromMessages removes the same seven keys.
 */
using System;
using WelmeBex.Views.Customs;
using WelmeBex.ViewModels;
using WelmeBex.Utils;
using WelmeBex.ViewModels.Devices;
using WelmeBex.Models;
using WelmeBex.ViewModels.LanguagesModel;
using WelmeBex.Localize.Resource;
using WelmeBex.ViewModels.Devices.FS;
using WelmeBex.ViewModels.Base;
using Xamarin.Forms;
using Rg.Plugins.Popup.Extensions;
using System.Threading.Tasks;

namespace WelmeBex.Views
{
    public class FSLogDataScreen : ScreenTemplate
    {
        /// <summary>
        /// Height of each log row. Cell padding is 15 on top and 10 at the bottom, so the date and
        /// mode labels share the remaining 45 units.
        /// </summary>
        const int MENU_ROW_HEIGHT = 70;
        /// <summary>
        /// Stays null until the ViewModel getter first runs. ShowFSLogDetailScreen reads this field
        /// directly, so it depends on the getter having been called before.
        /// </summary>
        FSLogDataViewModel _viewModel;
        /// <summary>
        /// Upper bound given to the InputRange of the export file name dialog.
        /// </summary>
        const int FILE_NAME_MAX_LENGTH = 127;
        /// <summary>
        /// Kept as a field so that Scroll can call ScrollTo on the same list instance that
        /// ContentView built.
        /// </summary>
        ExtendedListView _listLogs;
        /// <summary>
        /// Cached layout: ContentView builds it on first access and returns the same view after
        /// that.
        /// </summary>
        View _content;

        /// <summary>
        /// Set by ShowExportProgress. CloseExportProgress pops a popup only when this is non-null.
        /// </summary>
        LoadingPopupPage _exportingDialog;

        /// <summary>
        /// Only an FsItemModel is handed to the view model. Any other item, or null, leaves the
        /// view model uncreated until ViewModel is first read.
        /// </summary>
        public FSLogDataScreen(TopItemsModel item)
        {
            if (item != null && item is FsItemModel)
            {
                ViewModel.SetRsItemModel(item, true);
            }
        }

        /// <summary>
        /// Lazily creates the FSLogDataViewModel and returns that same instance on every later
        /// call.
        /// </summary>
        public override TemplateViewModel ViewModel
        {
            get
            {
                if (_viewModel == null)
                {
                    _viewModel = new FSLogDataViewModel();
                }
                return _viewModel;
            }
        }

        public override View ContentView
        {
            get
            {
                if (_content == null)
                {
                    // The first element of ScreenSize is used as the width, and its half sizes the
                    // two bottom buttons.
                    var screenWidth = ScreenSize[0];

                    var headerLabel = new Label()
                    {
                        Style = (Style)Application.Current.Resources["LABEL_14_BLACK"],
                        Margin = new Thickness(13, 0, 0, 0),
                        VerticalOptions = LayoutOptions.Center
                    };
                    // The header text comes from the LanguageVM property of the binding context,
                    // not from a fixed string.
                    headerLabel.SetBinding(Label.TextProperty, "LanguageVM.SpliceResultList");

                    var header = new StackLayout
                    {
                        Style = (Style)Application.Current.Resources["HEADER_ROW_STYLE_2"],
                        Children = { headerLabel }
                    };

                    // RecycleElement reuses cells while scrolling. This works because each cell's
                    // text comes only from bindings, with no per-item state stored in the cell.
                    this._listLogs = new ExtendedListView(ListViewCachingStrategy.RecycleElement)
                    {
                        Style = (Style)Application.Current.Resources["LIST_VIEW_STYLE"],
                        RowHeight = MENU_ROW_HEIGHT,
                        ItemTemplate = new DataTemplate(() =>
                        {
                            var dateLabel = new Label()
                            {
                                Style = (Style)Application.Current.Resources["LABEL_ROBOTO_MEDIUM_12_88"],
                                Margin = new Thickness(13, 0, 0, 0),
                                LineBreakMode = LineBreakMode.TailTruncation,
                            };
                            dateLabel.SetBinding(Label.TextProperty, "LogDate");

                            var modeLable = new Label()
                            {
                                VerticalOptions = LayoutOptions.Center,
                                Style = (Style)Application.Current.Resources["LABEL_ROBOTO_MEDIUM_12_88"],
                                Margin = new Thickness(13, 0, 0, 0),
                                TextColor = Color.FromHex("#000000")
                            };
                            modeLable.SetBinding(Label.TextProperty, "ModeTitle");
                            var bodyContent = new StackLayout { Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, Spacing = 0, Children = { modeLable } };

                            var content = new StackLayout { Spacing = 0, Padding = new Thickness(0, 15, 0, 10)  };
                            content.Children.Add(dateLabel);
                            content.Children.Add(bodyContent);

                            return new ViewCell
                            {
                                View = content
                            };
                        })
                    };
                    // OneWay binding: the list follows LogsData but never writes back to it.
                    _listLogs.SetBinding(ExtendedListView.ItemsSourceProperty, "LogsData", BindingMode.OneWay);
                    // Taps on a row go to the ItemSelected binding on the view model rather than
                    // to an event handler here.
                    _listLogs.SetBinding(ExtendedListView.ItemClickedProperty, "ItemSelected");

                    // Integer division. For example, a width of 375 gives 187 per button, and with
                    // the one-unit spacing the bar spans 375.
                    int buttonWidth = screenWidth / 2;

                    var btnExport = new Button()
                    {
                        Style = (Style)Application.Current.Resources["BUTTON_ROBOTO_MEDIUM_14_FF"],
                        WidthRequest = buttonWidth,
                        BorderRadius = 0
                    };
                    btnExport.SetBinding(Button.TextProperty, "LanguageVM.Export");
                    btnExport.SetBinding(Button.CommandProperty, "ExportClick");

                    var btnDelete = new Button()
                    {
                        Style = (Style)Application.Current.Resources["BUTTON_ROBOTO_MEDIUM_14_FF"],
                        BorderRadius = 0,
                        WidthRequest = buttonWidth
                    };
                    btnDelete.SetBinding(Button.TextProperty, "LanguageVM.Delete");
                    btnDelete.SetBinding(Button.CommandProperty, "DeleteClick");

                    // Spacing 1 leaves a one-unit gap between Export and Delete.
                    var bottomBar = new StackLayout { Spacing = 1, Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.End, Children = { btnExport, btnDelete } };

                    StackLayout listContent = new StackLayout
                    {
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Spacing = 0,
                        Children = { header, new LineHorizontal(), _listLogs, bottomBar }
                    };
                    // The header, list and buttons show only while IsExistLogData is true. The
                    // no-data message and the loading panel have their own flags, so the view
                    // model decides which of the three panels are visible.
                    listContent.SetBinding(VisualElement.IsVisibleProperty, "IsExistLogData");

                    Label noDataLabel = new Label() { Style = (Style)Application.Current.Resources["LABEL_ROBOTO_MEDIUM_16_44"] };
                    noDataLabel.SetBinding(Label.TextProperty, "LanguageVM.NoData");
                    Image image = new Image() { Source = "icon_no_data.png" };

                    var messageContent = new StackLayout()
                    {
                        Spacing = 5,
                        Padding = new Thickness(0, 100, 0, 0),
                        VerticalOptions = LayoutOptions.StartAndExpand,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        Orientation = StackOrientation.Vertical,
                        Children = { image, noDataLabel }
                    };

                    messageContent.SetBinding(VisualElement.IsVisibleProperty, "ShowMessageNoData");
                    var loading = new LoadingView()
                    {
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                    };
                    // The spinner rotation is bound only on iOS. On other platforms only the
                    // container's visibility follows ShowLoading.
                    if (Utils.Utils.IsIOS)
                        loading.SetBinding(LoadingView.ExecuteRotationProperty, "ShowLoading");

                    var loadingContent = new StackLayout()
                    {
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Children = { loading }
                    };
                    loadingContent.SetBinding(VisualElement.IsVisibleProperty, "ShowLoading");

                    // The three panels are stacked in a fixed order: list, no-data message,
                    // loading.
                    _content = new StackLayout
                    {
                        BackgroundColor = Color.White,
                        Spacing = 0,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Children = { listContent, messageContent, loadingContent }
                    };
                }
                return _content;
            }
        }

        protected override void SubscribeToMessages()
        {
            base.SubscribeToMessages();
            // A ScrollTo message carries the target list item in Parameter.
            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ScrollTo.ToString(), (obj) => Scroll(obj));
            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.CloseLogData.ToString(), (obj) => CloseThis());
            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.DeleteAllLog.ToString(), (obj) => ShowConfirmDialog(obj));
            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ExportLog.ToString(), (obj) => ShowExportDialog(obj));
            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowAlertDialog.ToString(), (obj) => ShowExportFailDialog());
            // One key both opens and closes the progress popup, and DestroyFlag chooses which.
            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowLoadingDialog.ToString(), (obj) => 
            {
                if (obj.DestroyFlag)
                {
                    CloseExportProgress();
                }
                else 
                {
                    ShowExportProgress();
                }
            });

            // Parameter must be a FusionSplicerLog, because ShowFSLogDetailScreen casts it
            // directly and any other type throws InvalidCastException.
            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowFSLogDetailScreen.ToString(), (navigationMessage) => { ShowFSLogDetailScreen(navigationMessage.Parameter);});
        }

        private void ShowFSLogDetailScreen(object fslog)
        {
            // DeviceSelected is cast to FsItemModel, so a selected device of another type throws
            // here.
            this.Navigation.PushAsync( new FSLogDetail((FsItemModel)_viewModel.DeviceSelected, (FusionSplicerLog)fslog) );
        }

        async void Scroll(NavigationMessage obj)
        {
            // Waits 500 ms and then checks LogsData. With null or empty data the scroll is
            // skipped.
            await Task.Delay(500);
            if ((ViewModel as FSLogDataViewModel).LogsData != null && (ViewModel as FSLogDataViewModel).LogsData.Count > 0)
            {
                // Scrolls without animation so the item sits at the bottom of the view.
                // obj.Parameter must be an item in LogsData.
                _listLogs.ScrollTo(obj.Parameter, ScrollToPosition.End, false);
            }
        }

        async void CloseThis()
        {
            await this.Navigation.PopAsync(); 
        }

        /// <summary>
        /// Pops whichever popup is on top rather than _exportingDialog itself. On iOS the pop is
        /// queued to the main thread and this method does not wait for it.
        /// </summary>
        async void CloseExportProgress()
        {
            if (_exportingDialog != null)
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

        async void ShowExportProgress()
        {
            // No icon, no buttons and no commands: the popup only shows the exporting title and
            // message until CloseExportProgress removes it.
            BaseConfirmViewModel confirmViewModel = new BaseConfirmViewModel(
                string.Empty, AppResources.LOG_DATA_EXPORTING, AppResources.LOG_DATA_EXPORTING_MESSAGE, string.Empty, string.Empty, null, null);

            this._exportingDialog = new LoadingPopupPage(confirmViewModel);
            await this.Navigation.PushPopupAsync(_exportingDialog, true);
        }

        async void ShowExportDialog(NavigationMessage obj)
        {
            InputPopupTextViewModel inputPopupTextVM = new InputPopupTextViewModel(
                AppResources.LOG_DATA_EXPORT_SAVE_FILE,
                null,
                AppResources.CANCEL,
                AppResources.SAVE,
                "");

            // Accepts 0 to 127 under the BYTES check, plus a pattern of letters, digits,
            // underscore, dot and hyphen. The * allows an empty name. For example, "log_01.csv"
            // matches, while "log 01" fails on the space.
            InputRange inputRange = new InputRange(0, FILE_NAME_MAX_LENGTH, new InputCheckType[]{InputCheckType.BYTES, InputCheckType.REGEX}, 
                                                   "^[a-zA-Z0-9_.-]*$", Keyboard.Default);

            InputPopupViewModel inputViewModel = new InputPopupViewModel(
                inputPopupTextVM,
                eNavigationMessage.LogData,
                inputRange);
            // Parameter is cast to the file extension and Parameter2 to the initial name. A
            // non-string value throws, while null is passed through.
            inputViewModel.Extension = (string)obj.Parameter;
            inputViewModel.InputText = (string)obj.Parameter2;
            // CallBack runs only when the user confirms. Cancel closes the dialog and nothing is
            // sent back.
            inputViewModel.DidFinishInput = new System.Action<bool, String>((isOk, value) =>
            {
                if (isOk)
                {
                    obj.CallBack(value);
                }
            });
            await this.Navigation.PushPopupAsync(new InputPopupPage(
                inputViewModel,
                eNavigationMessage.LogData, false, false
                ), true);
        }

        /// <summary>
        /// Yes invokes CallBack(true) when a callback is present. Cancel has no command, so
        /// declining sends nothing back.
        /// </summary>
        void ShowConfirmDialog(NavigationMessage navigationMessage)
        {
            ShowDialog(AppResources.LOG_DATA_DELETE_ALL_CONFIRM, AppResources.LOG_DATA_DELETE_ALL_WARNING,
                AppResources.YES, AppResources.CANCEL, new Command(obj =>
                {
                    if (navigationMessage.CallBack != null)
                    {
                        navigationMessage.CallBack(true);
                    }

                }), null);
        }

        /// <summary>
        /// Shows a single YES button with no commands, so dismissing the popup triggers nothing
        /// else.
        /// </summary>
        void ShowExportFailDialog()
        {
            ShowDialog(AppResources.LOG_DATA_EXPORT_FAILED, AppResources.LOG_DATA_EXPORT_FAILED_MESSAGE,
                       AppResources.YES, null, null, null);
        }

        /// <summary>
        /// Shared helper: every confirm popup on this screen uses the error icon and passes the
        /// given texts and commands straight to BaseConfirmViewModel.
        /// </summary>
        async void ShowDialog(string title, string message, string ok, string cancel, Command cmOk, Command cmCancel)
        {
            BaseConfirmViewModel confirmVm = new BaseConfirmViewModel("icon_error.png", 
                                                                              title, 
                                                                              message, 
                                                                              ok, 
                                                                              cancel, 
                                                                              cmOk, 
                                                                              cmCancel);
            await this.Navigation.PushPopupAsync(new ConfirmPopupPage(confirmVm), true);
        }

        /// <summary>
        /// Removes the same seven keys that SubscribeToMessages registered, so that a later
        /// subscribe does not add duplicate handlers.
        /// </summary>
        protected override void UnsubscribeFromMessages()
        {
            base.UnsubscribeFromMessages();
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ScrollTo.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.DeleteAllLog.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ExportLog.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowAlertDialog.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowLoadingDialog.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.CloseLogData.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowFSLogDetailScreen.ToString());

        }

    }
}
