/*
 * Shows details of the latest firmware as version, date and size rows with an update button,
 * beside a loading panel and a no-data panel whose visibility is bound to view-model flags. The
 * constructor gives the tab model to a lazily created UpdateFirmwareViewModel and starts
 * LoadFirmwareInformation. Incoming navigation messages push the device-selection or update-list
 * screens, show retry dialogs when a download fails or data is invalid, and open a password popup.
 * The inputPasswordDialog field links opening and closing that popup, so the popup opened for one
 * message can be removed when the update-list message arrives.
 */
using System;
using WelmeBex.Localize.Resource;
using WelmeBex.Models;
using WelmeBex.ViewModels;
using WelmeBex.Views.Customs;
using Plugin.Geolocator;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;

namespace WelmeBex.Views
{
    public class UpdateFirmwareScreen : ScreenTemplate
    {
        const int ROW_SPACING = 2;
        const int MENU_ROW_HEIGHT = 41;
        /// <summary>
        /// A fixed caption width keeps the three value labels in one column: a 20 margin plus 111
        /// width puts every value 131 units from its row's left edge, since the rows use zero
        /// spacing.
        /// </summary>
        const int LABEL_WIDTH = 111;
        const int LABEL_MARGIN = 20;
        /// <summary>
        /// Backing field for ViewModel, created on first access. The dialog commands use _model
        /// directly, which works because the constructor has already read ViewModel.
        /// </summary>
        UpdateFirmwareViewModel _model;

        public override TemplateViewModel ViewModel
        {
            get
            {
                if (_model == null)
                {
                    _model = new UpdateFirmwareViewModel();
                }
                return _model;
            }
        }

        public override View ContentView
        {
            get
            {
                // Header text sections 2 and 3 are hidden every time this content is built.
                headerTextSection2.IsVisible = false;
                headerTextSection3.IsVisible = false;

                var lbTitle = new RobotoRegularLabel()
                {
                    FontSize = 12,
                };
                // Captions bind through LanguageVM paths, while the value labels bind to the plain
                // Version, Date and Size properties.
                lbTitle.SetBinding(Label.TextProperty, new Binding("LanguageVM.Lastest"));


                var lbVersion = new LabelButton()
                {
                    FontSize = 12,
                    WidthRequest = LABEL_WIDTH,
                    Margin = new Thickness(LABEL_MARGIN, 0, 0, 0),
                    FontFamily = "Roboto",
                    BackgroundColor = Color.Transparent,
                    TextColor = Color.FromHex("#444444"),
                    FontAttributes = FontAttributes.None,
                    VerticalTextAlignment = TextAlignment.Center
                };
                lbVersion.SetBinding(Label.TextProperty, new Binding("LanguageVM.Version"));

                // Only on Android is the Version caption tied to VersionClick; on other platforms
                // no click binding is set here.
                if (Device.RuntimePlatform.Equals(Device.Android))
                {
                    lbVersion.SetBinding(LabelButton.OnClickedProperty, "VersionClick");
                }

                var lbVersionValue = new BaseLabel()
                {
                    FontSize = 13,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                lbVersionValue.SetBinding(Label.TextProperty, new Binding("Version"));

                // This first row alone has a top margin of 15, which separates it from the title
                // above.
                var rowVersion = new StackLayout
                {
                    Spacing = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    Children = { lbVersion, lbVersionValue },
                    BackgroundColor = Color.FromHex("#F2F2F2"),
                    HeightRequest = MENU_ROW_HEIGHT,
                    Margin = new Thickness(0, 15, 0, 0)
                };

                var lbDate = new BaseLabel()
                {
                    FontSize = 12,
                    WidthRequest = LABEL_WIDTH,
                    Margin = new Thickness(LABEL_MARGIN, 0, 0, 0)
                };
                lbDate.SetBinding(Label.TextProperty, new Binding("LanguageVM.Date"));

                var lbDateValue = new BaseLabel()
                {
                    FontSize = 13,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                lbDateValue.SetBinding(Label.TextProperty, new Binding("Date"));

                var rowDate = new StackLayout
                {
                    Spacing = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    Children = { lbDate, lbDateValue },
                    BackgroundColor = Color.FromHex("#F2F2F2"),
                    HeightRequest = MENU_ROW_HEIGHT
                };


                var lbSize = new BaseLabel()
                {
                    FontSize = 12,
                    WidthRequest = LABEL_WIDTH,
                    Margin = new Thickness(LABEL_MARGIN, 0, 0, 0)
                };
                lbSize.SetBinding(Label.TextProperty, new Binding("LanguageVM.Size"));

                var lbSizeValue = new BaseLabel()
                {
                    FontSize = 13,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                lbSizeValue.SetBinding(Label.TextProperty, new Binding("Size"));

                var rowSize = new StackLayout
                {
                    Spacing = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    Children = { lbSize, lbSizeValue },
                    BackgroundColor = Color.FromHex("#F2F2F2"),
                    HeightRequest = MENU_ROW_HEIGHT
                };

                var line2 = new LineHorizontal();
                var line3 = new LineHorizontal();

                // EndAndExpand pushes the button to the bottom of rowContent, which itself fills
                // the available height.
                var btnUpdate = new Button()
                {
                    HeightRequest = 50,
                    BackgroundColor = Color.FromHex("#03AAD6"),
                    TextColor = Color.White,
                    VerticalOptions = LayoutOptions.EndAndExpand
                };
                btnUpdate.SetBinding(Button.TextProperty, "LanguageVM.Update");
                btnUpdate.SetBinding(Button.CommandProperty, "SelectDeviceClick");

                var rowContent = new StackLayout()
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.FromHex("#FFFFFF"),
                    Spacing = 0,
                    Margin = new Thickness(13, 15, 13, 13),
                    Children = { lbTitle,rowVersion,line2, rowDate, line3, rowSize, btnUpdate },
                };
                // The data, no-data and loading panels are each bound to their own flag. Nothing
                // in this layout makes them exclusive, so the view model decides which one shows.
                rowContent.SetBinding(StackLayout.IsVisibleProperty, "IsShowData");

                var loadingView = new LoadingView()
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };

                var loadingRowContent = new StackLayout()
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children = { loadingView }
                };

                loadingRowContent.SetBinding(StackLayout.IsVisibleProperty, "IsShowLoading");

                var lbNoData = new Label();
                // The style is looked up by key in the application resources, so a missing key
                // makes this lookup throw.
                lbNoData.Style = ((Style)Application.Current.Resources["LABEL_ROBOTO_MEDIUM_16_44"]);
                lbNoData.VerticalOptions = LayoutOptions.CenterAndExpand;
                lbNoData.HorizontalOptions = LayoutOptions.CenterAndExpand;
                lbNoData.SetBinding(Label.TextProperty, new Binding("LanguageVM.NoData"));

                var noDataRowContent = new StackLayout()
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children = { lbNoData }
                };

                noDataRowContent.SetBinding(StackLayout.IsVisibleProperty, "IsShowNoData");

                // All three panels stay in the tree, and their IsVisible bindings decide which
                // take space.
                var content = new StackLayout()
                {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Spacing = 0,
                    Children = { rowContent, noDataRowContent, loadingRowContent }
                };
                return content;
            }
        }
        /// <summary>
        /// TabModel is set before LoadFirmwareInformation runs, and GoToDeviceSelectionScreen later
        /// passes the same TabModel on.
        /// </summary>
        public UpdateFirmwareScreen(TopViewTabModel tabModel)
        {
            ((UpdateFirmwareViewModel)ViewModel).TabModel = tabModel;
            ((UpdateFirmwareViewModel)ViewModel).LoadFirmwareInformation();
        }

        protected override void SubscribeToMessages()
        {
            base.SubscribeToMessages();

            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowDeviceSelection.ToString(), (navigationMessage) =>
          {
              // Parameter is cast directly to Update, so a message with any other payload throws.
              GoToDeviceSelectionScreen((Update)navigationMessage.Parameter);
          });

            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.CannotDownloadFile.ToString(), (obj) =>
            {
                ShowDownloadFailDialog();
            });

            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.DataInvalid.ToString(), (obj) =>
            {
                ShowDataInvalidDialog();
            });

            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowListUpdateFirmware.ToString(), (navigationMessage) =>
            {
                // A null message, a null parameter or a parameter that is not a TopViewTabModel is
                // ignored without error.
                if(navigationMessage!=null)
                {
                    if(navigationMessage.Parameter!=null)
                    {
                        if(navigationMessage.Parameter is TopViewTabModel)
                        {
                            // Any open password popup is removed before the list screen is pushed.
                            ClosePasswordPopup();
                            ShowListUpdateFirmwareScreen((TopViewTabModel)navigationMessage.Parameter);
                        }
                    }
                }
               
            });

            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowPasswordDialog.ToString(), (navigationMessage) =>
            {
                // Parameter is cast to InputPopupViewModel without a check.
                OpenPasswordPopup((InputPopupViewModel)navigationMessage.Parameter);
            });
        }

        /// <summary>
        /// Builds an error-icon confirm popup from the given texts and commands and pushes it with
        /// animation. Callers do not await this async void method, so they return before the popup
        /// finishes appearing.
        /// </summary>
        async void ShowDialog(string title, string message, string ok, string cancel, Command cmOk, Command cmCancel)
        {
            var confirmDialogViewModel = new ViewModels.Base.BaseConfirmViewModel("icon_error.png",
                                                         title,
                                                         message,
                                                         ok,
                                                         cancel,
                                                         cmOk,
                                                         cmCancel);

            await Navigation.PushPopupAsync(new ConfirmPopupPage(confirmDialogViewModel), true);
        }

        async void ShowDownloadFailDialog()
        {
            // The failure text goes in the title slot and the message slot is null, with Yes and
            // No as the two buttons.
            ShowDialog(AppResources.UPDATE_FIRMWARE_DOWNLOAD_FAIL_MESSAGE,
                                                               null,
                                                               AppResources.YES,
                                                               AppResources.NO,
                       new Command((obj) =>
                                   {
                                       // Yes retries the load only when IsEventValid returns true;
                                       // otherwise pressing it does nothing in this handler.
                                       if (_model.IsEventValid())
                                       {
                                           _model.LoadFirmwareInformation();
                                       }

                                   }),
                                   new Command(
                                        () =>
                                        {
                                            // No calls SetState(false) instead of reloading.
                                            _model.SetState(false);
                                        }));
        }

        async void ShowDataInvalidDialog()
        {
            // Same layout as the download-failure dialog, but Yes reloads unconditionally, with no
            // IsEventValid check.
            ShowDialog( AppResources.UPDATE_FIRMWARE_DATA_INVALID_MESSAGE,
                                                   null,
                                                   AppResources.YES,
                                                   AppResources.NO,
                       new Command((obj) => {
                               _model.LoadFirmwareInformation();
                       }),
                       new Command(
                            () => {
                                _model.SetState(false);
                            }));
        }

        async void ShowListUpdateFirmwareScreen(TopViewTabModel tabModel)
        {
            // The list screen gets the tab model carried in the message, not the one held by this
            // screen's view model.
            await Navigation.PushAsync(new ListUpdateFirmwareScreen(tabModel));
        }
        /// <summary>
        /// Holds the password popup opened by OpenPasswordPopup, or null when none is open.
        /// </summary>
        InputPopupPage inputPasswordDialog;
        void OpenPasswordPopup(InputPopupViewModel vm)
        {
            // Opening a second popup overwrites this field, so only the latest one can later be
            // removed by ClosePasswordPopup.
            inputPasswordDialog = new InputPopupPage(vm, eNavigationMessage.AppSetting, true, true);
            // The push is not awaited, so this method returns before the popup is shown.
            Navigation.PushPopupAsync(inputPasswordDialog);
        }
        void ClosePasswordPopup()
        {
            if(inputPasswordDialog!=null)
            {
                // The removal is not awaited, and the field is cleared at once, so a repeated
                // close does nothing.
                Navigation.RemovePopupPageAsync(inputPasswordDialog);
                inputPasswordDialog = null;
            }
        }
        protected override void UnsubscribeFromMessages()
        {
            base.UnsubscribeFromMessages();
            // These are the same five keys registered in SubscribeToMessages, so every handler
            // added there is removed.
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowDeviceSelection.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.CannotDownloadFile.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.DataInvalid.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowListUpdateFirmware.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowPasswordDialog.ToString());
        }

        async void GoToDeviceSelectionScreen(Update lastUpdate)
        {
            // The pushed screen receives the Update from the message along with this screen's
            // current TabModel.
            await Navigation.PushAsync(new DeviceSelectionScreen(lastUpdate,((UpdateFirmwareViewModel)ViewModel).TabModel));
        }

    }
}
