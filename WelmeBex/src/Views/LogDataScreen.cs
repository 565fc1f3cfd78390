/*
 * Shows a list of log records from a LogDataViewModel, with a header, one row per log (date, heat
 * level bar and value, completion time), a "latest" footer and three action buttons whose commands
 * live in the view model. The constructor hands the item, log list and delete-all callback to the
 * view model, which is created lazily by the ViewModel property. The view model then drives the
 * screen back through MessagingCenter NavigationMessages: scrolling, closing, a delete-all
 * confirmation, an export file-name prompt, an export failure alert and an export progress popup.
 * The subscribe and unsubscribe overrides register and remove the same six message keys.
 */
using System;
using System.Threading.Tasks;
using WelmeBex.Models;
using WelmeBex.ViewModels;
using WelmeBex.ViewModels.Base;
using WelmeBex.Views.Customs;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using WelmeBex.ViewModels.LanguagesModel;
using System.Collections.Generic;
using WelmeBex.Converter;
using WelmeBex.Utils;
using WelmeBex.Localize.Resource;

namespace WelmeBex.Views
{
    /// <summary>
    /// Screen built on ScreenTemplate; it owns its view model and builds its view tree once, on
    /// first access to ContentView.
    /// </summary>
    public class LogDataScreen : ScreenTemplate
    {
        /// <summary>
        /// Fixed height in units for every list row; the row template must fit the date label and
        /// the timer row within it.
        /// </summary>
        const int MENU_ROW_HEIGHT = 62;
        LogDataViewModel _viewModel;
        /// <summary>
        /// Upper bound given to the InputRange that validates the export file name in
        /// ShowExportDialog.
        /// </summary>
        private const int FILE_NAME_MAX_LENGTH = 127;
        /// <summary>
        /// Kept as a field so that Scroll can call ScrollTo on the list after ContentView has built
        /// it.
        /// </summary>
        ExtendedListView _listLogs;

        /// <summary>
        /// Reading ViewModel here creates the LogDataViewModel on first access. Only an RsItemModel
        /// is passed to SetRsItemModel; null and any other TopItemsModel type are skipped, while
        /// listData and the callback are always stored.
        /// </summary>
        public LogDataScreen(TopItemsModel item, List<RibbonStripperLogs> listData, Action<object> deleteAllLogCallback)
        {
            if (item != null && item is RsItemModel) {
                ViewModel.SetRsItemModel(item as RsItemModel, true);
            }
            (ViewModel as LogDataViewModel).SetData(listData);
            (ViewModel as LogDataViewModel).DeleteAllLogCallback = deleteAllLogCallback;
        }

		/// <summary>
		/// Creates the view model on first read and returns the same instance afterwards, so the
		/// casts to LogDataViewModel in the constructor and Scroll depend on this getter.
		/// </summary>
		public override TemplateViewModel ViewModel
		{
			get
			{
				if (_viewModel == null)
				{
                    _viewModel = new LogDataViewModel();
				}

				return _viewModel;
			}
		}

        View _content;

        /// <summary>
        /// Built once and cached in _content. Every binding below is a path string, so renaming a
        /// view model or language property breaks the screen silently at runtime rather than at
        /// compile time.
        /// </summary>
        public override View ContentView
        {
            get
            {
                if (_content == null)
                {
                    // The first ScreenSize entry is used as the screen width; its only use is
                    // sizing the footer buttons.
                    var screenWidth = ScreenSize[0];
                    //map HEADER
                    //Label Log data
                    var lbLogData = new Label
                    {
                        Style = (Style)Application.Current.Resources["LABEL_COLUMN_TITLE_STYLE"],
                        Margin = new Thickness(13, 0, 0, 0),
                        VerticalOptions = LayoutOptions.Center
                    };
                    // Header text comes from the localized LanguageVM, so it follows language
                    // changes through the binding.
                    lbLogData.SetBinding(Label.TextProperty, "LanguageVM.LogDataList");
                    var stackHeader = new StackLayout
                    {
                        Style = (Style)Application.Current.Resources["HEADER_ROW_STYLE_2"],
                        Children =
                        {
                            lbLogData,
                        }
                    };

                    //list data
                    _listLogs = new ExtendedListView(ListViewCachingStrategy.RecycleElement)
                    {
                        Style = (Style)Application.Current.Resources["LIST_VIEW_STYLE"],
                        RowHeight = MENU_ROW_HEIGHT,
                        ItemTemplate = new DataTemplate(() =>
                        {
                            //Date time
                            var lbDateTime = new Label
                            {
                                Style = (Style)Application.Current.Resources["LABEL_ROBOTO_MEDIUM_12_88"],
                                Margin = new Thickness(13, 10, 0, 0),
                                LineBreakMode = LineBreakMode.TailTruncation,
                            };
                            // LogDate is bound without a converter here, while the footer formats
                            // the same property through DateDisplayConverter.
                            lbDateTime.SetBinding(Label.TextProperty, "LogDate");
                            //elipse
                            var elipseImage = new Image
                            {
                                WidthRequest = 16,
                                HeightRequest = 20,
                                Source = "icon_temp.png",
                                VerticalOptions = LayoutOptions.Center,
                                Margin = new Thickness(13, 0, 14, 0)
                            };
                            //levelbar
                            var levelbar = new LevelBar(WelmeBex.Bluetooth.WriteSettingCommandID.HEAT_LEVEL_MAX_DISPLAY, Color.FromHex("#F5A623"), 52, LevelBarOrder.LeftToRight, 20)
                            {
                                Margin = new Thickness(9, 0, 9, 0),
                                HeightRequest = 13,
                                VerticalOptions = LayoutOptions.Center
                            };
                            // The bar and the label after it both bind to HeatLevelDisplay, so the
                            // bar and the number always show the same level; the bar's maximum is
                            // HEAT_LEVEL_MAX_DISPLAY.
                            levelbar.SetBinding(LevelBar.LevelValueProperty, "HeatLevelDisplay");

                            //level
                            var lbLevel = new Label
                            {
                                Style = (Style)Application.Current.Resources["LABEL_ROBOTO_REGULAR_14_88"],
                                VerticalOptions = LayoutOptions.Center,
                                TextColor = Color.FromHex("#064380"),
                            };
                            lbLevel.SetBinding(Label.TextProperty, "HeatLevelDisplay");
                            //CLock
                            var clockImage = new Image
                            {
                                WidthRequest = 20,
                                HeightRequest = 20,
                                Source = "icon_clock.png",
                                Margin = new Thickness(47, 0, 11, 0)
                            };

                            //TIme
                            var lbTime = new Label
                            {
                                Style = (Style)Application.Current.Resources["LABEL_ROBOTO_REGULAR_16_44"],
                                VerticalOptions = LayoutOptions.Center,
                            };
                            // Completion time text of each log, shown after the clock icon.
                            lbTime.SetBinding(Label.TextProperty, "RegularCompletionTime");
                            // Spacing is zero, so the gaps between icon, bar, level and time come
                            // only from each child's margins.
                            var stackTimer = new StackLayout
                            {
                                Orientation = StackOrientation.Horizontal,
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                Spacing = 0,
                                Children =
                                {
                                    elipseImage,
                                    levelbar,
                                    lbLevel,
                                    clockImage,
                                    lbTime
                                }
                            };

                            // Stacks the date line above the timer row to fill the row height.
                            var stackDetail = new StackLayout
                            {
                                Spacing = 0,
                                Children =
                                {
                                    lbDateTime,
                                    stackTimer
                                }
                            };
                            return new ViewCell { View = stackDetail };
                        })
                    };
                    // OneWay: the list only reads LogsData and never writes it back to the view
                    // model.
                    _listLogs.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "LogsData", BindingMode.OneWay);
                    // A tapped row is reported through the bound ItemSelected member of the view
                    // model rather than through a handler on this page.
                    _listLogs.SetBinding(ExtendedListView.ItemClickedProperty, "ItemSelected");

                    //footer
                    //latest
                    var lbLastestTitle = new Label
                    {
                        Style = (Style)Application.Current.Resources["LABEL_ROBOTO_REGULAR_12_44"],
                        VerticalOptions = LayoutOptions.Center,
                        Margin = new Thickness(13, 0, 2, 0),
                    };
                    lbLastestTitle.SetBinding(Label.TextProperty, "LanguageVM.Lastest");
                    var lbLastestValue = new Label
                    {
                        Style = (Style)Application.Current.Resources["LABEL_ROBOTO_REGULAR_12_44"],
                        VerticalOptions = LayoutOptions.Center,
                        TextColor = Color.FromHex("#03AAD6"),
                    };
                    // Shows the date of the Lastest log through DateDisplayConverter with the
                    // "Date" parameter, unlike the raw LogDate in each row.
                    lbLastestValue.SetBinding(Label.TextProperty, "Lastest.LogDate", BindingMode.Default, new DateDisplayConverter("Date"));

                    var stackLatest = new StackLayout()
                    {
                        Spacing = 0,
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HeightRequest = 30
                    };
                    stackLatest.Children.Add(lbLastestTitle);
                    stackLatest.Children.Add(lbLastestValue);

                    // Each of the three footer buttons gets a third of the width; for example, a
                    // width of 360 gives 120 per button, so the three fill one row.
                    var buttonWidth = screenWidth / 3;
                    var btnHistogram = new Button
                    {
                        Style = (Style)Application.Current.Resources["BUTTON_ROBOTO_MEDIUM_14_FF"],
                        WidthRequest = buttonWidth,
                        BorderRadius = 0
                    };
                    btnHistogram.SetBinding(Button.TextProperty, "LanguageVM.Histogram");
                    // Histogram action is handled by the view model's HistogramClick command.
                    btnHistogram.SetBinding(Button.CommandProperty, "HistogramClick");
                    var btnExport = new Button
                    {
                        Style = (Style)Application.Current.Resources["BUTTON_ROBOTO_MEDIUM_14_FF"],
                        WidthRequest = buttonWidth,
                        BorderRadius = 0
                    };
                    btnExport.SetBinding(Button.TextProperty, "LanguageVM.Export");
                    // ExportClick in the view model starts the export; it can come back through
                    // the ExportLog, ShowLoadingDialog and ShowAlertDialog messages handled below.
                    btnExport.SetBinding(Button.CommandProperty, "ExportClick");
                    var btnDelete = new Button
                    {
                        Style = (Style)Application.Current.Resources["BUTTON_ROBOTO_MEDIUM_14_FF"],
                        BorderRadius = 0,
                        WidthRequest = buttonWidth,
                    };
                    btnDelete.SetBinding(Button.TextProperty, "LanguageVM.Delete");
                    // DeleteClick can lead to the DeleteAllLog message, which opens the
                    // confirmation dialog below.
                    btnDelete.SetBinding(Button.CommandProperty, "DeleteClick");
                    var stackFooter = new StackLayout
                    {
                        Spacing = 0,
                        Orientation = StackOrientation.Horizontal,
                        VerticalOptions = LayoutOptions.End,
                    };
                    stackFooter.Children.Add(btnHistogram);
                    stackFooter.Children.Add(btnExport);
                    stackFooter.Children.Add(btnDelete);

                    //Map all
                    var stackContain = new StackLayout
                    {
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Spacing = 0,
                        Children =
                        {
                            stackHeader,
                            new LineHorizontal(),
                            _listLogs,
                            stackLatest,
                            stackFooter
                        }
                    };
                    // The list area, the no-data label and the loading area are siblings in one
                    // vertical stack, each shown by its own flag, so the view model must keep
                    // IsExistLogData, ShowMessageNoData and ShowLoading consistent.
                    stackContain.SetBinding(IsVisibleProperty, "IsExistLogData");

                    var noDataLabel = new Label
                    {
                        Style = (Style)Application.Current.Resources["LABEL_ROBOTO_MEDIUM_16_44"],
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalTextAlignment = TextAlignment.Center
                    };
                    noDataLabel.SetBinding(IsVisibleProperty, "ShowMessageNoData");
                    noDataLabel.SetBinding(Label.TextProperty, "LanguageVM.NoData");
                    //loadingview
                    var loadingView = new LoadingView
                    {
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        HorizontalOptions = LayoutOptions.CenterAndExpand
                    };
                    // The rotation binding is set only on iOS; on other platforms the loading view
                    // is shown or hidden only through the ShowLoading visibility of stackLoading.
                    if (Utils.Utils.IsIOS)
                    {
                        loadingView.SetBinding(LoadingView.ExecuteRotationProperty, "ShowLoading");
                    }
                    var stackLoading = new StackLayout
                    {
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Children =
                        {
                            loadingView
                        }
                    };
                    stackLoading.SetBinding(IsVisibleProperty, "ShowLoading");
                    // Root layout on a white background; which of its three children shows depends
                    // on the bound visibility flags.
                    _content = new StackLayout
                    {
                        BackgroundColor = Color.White,
                        Spacing = 0,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Children =
                        {
                            stackContain,
                            noDataLabel,
                            stackLoading
                        }
                    };
                }

                return _content;
            }
        }

        /// <summary>
        /// Each handler below receives the NavigationMessage sent by the view model; the keys here
        /// must match the ones removed in UnsubscribeFromMessages.
        /// </summary>
        protected override void SubscribeToMessages()
        {
            base.SubscribeToMessages();

            // obj.Parameter carries the item to scroll to.
            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ScrollTo.ToString(), (obj) =>
            {
                Scroll(obj);
            });

            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.CloseLogData.ToString(), (obj) =>
            {
                CloseThis();
            });

            // DeleteAllLog opens a confirmation dialog; the deletion itself runs only through the
            // message's callback.
            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.DeleteAllLog.ToString(), (obj) =>
            {
                ShowConfirmDialog(obj);
            });
            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ExportLog.ToString(), (obj) =>
            {
                ShowExportDialog(obj);
            });
            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowAlertDialog.ToString(), (obj) =>
            {
                ShowExportFailDialog();
            });
            // DestroyFlag chooses the action: true closes the export progress popup, false opens
            // it.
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
        }

        /// <summary>
        /// Waits 500 ms, then scrolls only when LogsData has at least one item, putting
        /// obj.Parameter at the end position without animation.
        /// </summary>
        async void Scroll(NavigationMessage obj)
        {
            await Task.Delay(500);
            if ((ViewModel as LogDataViewModel).LogsData != null && (ViewModel as LogDataViewModel).LogsData.Count > 0)
            {
                _listLogs.ScrollTo(obj.Parameter, ScrollToPosition.End, false);
            }
        }

        /// <summary>
        /// Pops this page off the navigation stack in response to the CloseLogData message.
        /// </summary>
        async void CloseThis()
        {
            await Navigation.PopAsync();
        }
        /// <summary>
        /// Set by ShowExportProgress and checked by CloseExportProgress, which pops the topmost
        /// popup; the field is not cleared afterwards.
        /// </summary>
        LoadingPopupPage _exportingDialog;
        async void CloseExportProgress()
        {
            if (_exportingDialog != null)
            {
                // On iOS the pop is dispatched to the main thread; on other platforms it is
                // awaited directly.
                if (Utils.Utils.IsIOS)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.PopPopupAsync();
                    });
					}
                else
                {
                    await Navigation.PopPopupAsync();
                }
            }
        }

        async void ShowExportProgress()
        {
            // No icon, a localized title and message, and empty button texts for the exporting
            // popup.
            var confirmViewModel = new BaseConfirmViewModel(string.Empty, AppResources.LOG_DATA_EXPORTING,
                                        AppResources.LOG_DATA_EXPORTING_MESSAGE, string.Empty, string.Empty);
            _exportingDialog = new LoadingPopupPage(confirmViewModel);
            await Navigation.PushPopupAsync(_exportingDialog, true);
        }

        /// <summary>
        /// obj.Parameter supplies the file extension and obj.Parameter2 the initial file name; the
        /// entered name reaches obj.CallBack only when the user confirms.
        /// </summary>
        async void ShowExportDialog(NavigationMessage obj)
        {
            var inputPopupTextVM = new InputPopupTextViewModel(AppResources.LOG_DATA_EXPORT_SAVE_FILE, null, AppResources.CANCEL, AppResources.SAVE,"");

            // Accepts 0 to FILE_NAME_MAX_LENGTH with BYTES and REGEX checks; the pattern allows
            // only ASCII letters, digits, underscore, dot and hyphen, and because of the star an
            // empty name also matches it.
            var regexCheck = new InputRange(0, FILE_NAME_MAX_LENGTH, new[] { InputCheckType.BYTES, InputCheckType.REGEX },
                @"^[a-zA-Z0-9_.-]*$", Keyboard.Default);
            var viewModel = new InputPopupViewModel(inputPopupTextVM, eNavigationMessage.LogData, regexCheck)
            {
                Extension = (string)obj.Parameter,
                InputText = (string)obj.Parameter2,
                DidFinishInput = (isOk, value) =>
                {
                    if (isOk)
                    {
                        obj.CallBack(value);
                    }
                }
            };
            await Navigation.PushPopupAsync(new InputPopupPage(viewModel, eNavigationMessage.LogData), true);
        }

        /// <summary>
        /// Only the Yes command calls the message callback, with true; cancel has no command, so
        /// cancelling just closes the dialog and deletes nothing.
        /// </summary>
        void ShowConfirmDialog(NavigationMessage navigationMessage)
        {
            ShowDialog(AppResources.LOG_DATA_DELETE_ALL_CONFIRM, AppResources.LOG_DATA_DELETE_ALL_WARNING, AppResources.YES, AppResources.CANCEL,
                new Command(command => { navigationMessage.CallBack?.Invoke(true); }), null);
        }
        /// <summary>
        /// Alert with a single YES button and no commands, shown when the ShowAlertDialog message
        /// arrives.
        /// </summary>
        void ShowExportFailDialog()
        {
            ShowDialog(AppResources.LOG_DATA_EXPORT_FAILED, AppResources.LOG_DATA_EXPORT_FAILED_MESSAGE,
                        AppResources.YES, null,
                        null, null);
        }

        /// <summary>
        /// Shared helper that opens a ConfirmPopupPage with the error icon; a null cancel text or
        /// command is passed through as given.
        /// </summary>
        async void ShowDialog(string title, string message, string ok, string cancel, Command cmOk, Command cmCancel)
        {
            var confirmViewModel = new BaseConfirmViewModel("icon_error.png", title,
            message, ok,
            cancel, cmOk, cmCancel);
            await Navigation.PushPopupAsync(new ConfirmPopupPage(confirmViewModel));
        }

        /// <summary>
        /// Removes all six keys registered in SubscribeToMessages, so this page stops reacting to
        /// messages once its base template calls this.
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
        }
    }
}
