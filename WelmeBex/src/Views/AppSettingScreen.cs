/*
 * Builds a settings page as a single column of rows separated by LineHorizontal lines, binding
 * each row's text to paths such as LanguageVM.Setting and each tappable row's OnClicked to a name
 * such as LanguageClicked. A tap goes to the bound handler, and navigation requests come back as
 * NavigationMessage broadcasts through MessagingCenter. The handlers registered in
 * SubscribeToMessages push full pages or popups, or show alerts. The MailPopupPage and
 * inputPasswordDialog fields keep the popup instances that were opened, so the close handlers can
 * remove the same pages later.
 */
namespace WelmeBex.Views
{
    using System;


    using Xamarin.Forms;


    using Rg.Plugins.Popup.Extensions;

    using WelmeBex.ViewModels;
    using WelmeBex.ViewModels.Base;

    using WelmeBex.Views.Base;
    using WelmeBex.Views.Popup;
    using WelmeBex.Views.Customs;


    /// <summary>
    /// Settings page whose rows bind their texts and tap commands to AppSettingViewModel;
    /// navigation requests arrive through MessagingCenter.
    /// </summary>
    public class AppSettingScreen : BaseContentPage
    {
        /// <summary>
        /// One view-model instance per page, created with the page and returned unchanged by
        /// ContentViewModel.
        /// </summary>
        AppSettingViewModel _model = new AppSettingViewModel();

        /// <summary>
        /// Height of tappable rows; the section header rows (settings, history, information) use 44
        /// instead.
        /// </summary>
        const int MENU_ROW_HEIGHT = 60;

        /// <summary>
        /// Set by OpenMailSettingPopup and read by CloseMailPopup to remove that exact popup
        /// instance.
        /// </summary>
        MailSettingPopupPage MailPopupPage = null;
        /// <summary>
        /// Set by OpenPasswordPopup and cleared by ClosePasswordPopup, so null means no password
        /// popup is tracked.
        /// </summary>
        InputPopupPage inputPasswordDialog = null;

        View _view = null;
        protected override View PageContent {
            get {
                // The view tree is built once on first access and cached, so later reads return
                // the same layout instance.
                if(_view == null) {
                    _view = InitializeComponent();
                }

                return  _view;  
            }
        }    

        protected override ScreenViewModel ContentViewModel {
            get { 
                return _model;
            }
        }

        /// <summary>
        /// Each call creates a new, separate tree with its own bindings; PageContent calls it only
        /// once. The version row has no tap binding and the information header is a plain
        /// StackLayout, so neither reacts to taps.
        /// </summary>
        public View InitializeComponent()
        {   
            // 설정문자열
            var SettingLabel = new Label() {
                HeightRequest = 44,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                Style = (Style)ValviRa.Current.Resources ["LABEL_ROBOTO_MEDIUM_12_88"], 
                Margin = new Thickness(13, 0, 0, 0),
            };
            SettingLabel.SetBinding (Label.TextProperty, "LanguageVM.Setting");

            // 언어
            var LanguageLabel = new Label ()    {
                Style = (Style)ValviRa.Current.Resources ["LABEL_ROBOTO_REGULAR_16_44"],
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness (13, 0, 0, 0),                                       
            };
            LanguageLabel.SetBinding (Label.TextProperty, "LanguageVM.LanguageSetting");

            // 언어값
            var LanguageValueLabel = new Label()    {
                Style = (Style)ValviRa.Current.Resources ["LABEL_ROBOTO_REGULAR_16_03"],
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness (0, 0, 13, 0),
            };
            LanguageValueLabel.SetBinding (Label.TextProperty, "Language");

            // 언어세로스택
            var LanguageVerticalView = new SelectedStackView {
                HeightRequest = MENU_ROW_HEIGHT,
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Children = {
                    LanguageLabel, LanguageValueLabel, 
                },
            };

            LanguageVerticalView.SetBinding (SelectedStackView.OnClickedProperty, "LanguageClicked");

            // 메일
            var MailLabel = new Label () {
                Style = (Style)ValviRa.Current.Resources ["LABEL_ROBOTO_REGULAR_16_44"],
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness (13, 0, 10, 0),
                MinimumWidthRequest = 100,
            };
            MailLabel.SetBinding (Label.TextProperty, "LanguageVM.MailSetting");

            var MailValueLabel = new Label () {
                Style = (Style)ValviRa.Current.Resources ["LABEL_ROBOTO_REGULAR_16_03"],
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness (0, 5, 13, 5),
            };
            MailValueLabel.SetBinding (Label.TextProperty, "Email");

            // 메일세로스택
            var MailVerticalView = new SelectedStackView {
                HeightRequest = MENU_ROW_HEIGHT,
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Children = {
                    MailLabel, MailValueLabel, 
                },
            };
            MailVerticalView.SetBinding (SelectedStackView.OnClickedProperty, "EmailClicked");

            // 특약점
            var DistributorView = new Label () {
                Style = (Style)ValviRa.Current.Resources ["LABEL_ROBOTO_REGULAR_16_44"],
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness (13, 0, 0, 0),
            };
            DistributorView.SetBinding (Label.TextProperty, "LanguageVM.Distributor");


            var distributorStack = new SelectedStackView{
                Spacing = 0, HeightRequest = MENU_ROW_HEIGHT,
                Children = {
                    DistributorView, 
                },
            };

            distributorStack.SetBinding (SelectedStackView.OnClickedProperty, "DistributorClicked");


            // 히스토리
            var HistoryLabel = new Label(){
                Style = (Style)ValviRa.Current.Resources ["LABEL_ROBOTO_MEDIUM_12_88"],
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness (13, 0, 0, 0),
            };
            HistoryLabel.SetBinding (Label.TextProperty, "LanguageVM.History");

            var historyStack = new SelectedStackView{Spacing = 0, HeightRequest = 44, Margin = new Thickness(0, 22, 0, 0),
                Children = {
                    HistoryLabel, 
                },
                Selector = false,
            };
            historyStack.SetBinding (SelectedStackView.OnClickedProperty, "HideMenuClicked");

            var historyView = new Label () {
                Style = (Style)ValviRa.Current.Resources ["LABEL_ROBOTO_REGULAR_16_44"],
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness (13, 0, 0, 0),
            };
            historyView.SetBinding (Label.TextProperty, "LanguageVM.HistorySaved");

            var historyVertivalView = new SelectedStackView{Spacing = 0, HeightRequest = MENU_ROW_HEIGHT,
                Children = {
                    historyView, 
                },
            };
            historyVertivalView.SetBinding (SelectedStackView.OnClickedProperty, "HistoryClicked");

            // informaiton
            var InformationLabel = new Label(){
                Style = (Style)ValviRa.Current.Resources ["LABEL_ROBOTO_MEDIUM_12_88"],
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness (13, 0, 0, 0),
            };
            InformationLabel.SetBinding (Label.TextProperty, "LanguageVM.Information");

            var informationStack = new StackLayout{Spacing = 0, HeightRequest = 44, Margin = new Thickness(0, 22, 0, 0),
                Children = {InformationLabel,},
            };

            var goToWebSite = new Label () {
                Style = (Style)ValviRa.Current.Resources ["LABEL_ROBOTO_REGULAR_16_44"],
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness (13, 0, 0, 0),
            };
            goToWebSite.SetBinding (Label.TextProperty, "LanguageVM.GoToWebSite");

            var goToWebSiteView = new SelectedStackView {Spacing = 0 , HeightRequest = MENU_ROW_HEIGHT,
                Children = {goToWebSite,},
            };

            goToWebSiteView.SetBinding (SelectedStackView.OnClickedProperty, "InformationClicked"); 

            // version
            var VersionLabel = new Label () {
                Style = (Style)ValviRa.Current.Resources ["LABEL_ROBOTO_REGULAR_16_44"],
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness (13, 0, 0, 0),
            };
            VersionLabel.SetBinding (Label.TextProperty, "LanguageVM.Version");

            var VersionValueLabel = new Label () {
                Style = (Style)ValviRa.Current.Resources ["LABEL_ROBOTO_REGULAR_16_44"],
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness (5, 0, 0, 0),
            };
            VersionValueLabel.SetBinding (Label.TextProperty, "AppVersion");

            var versionStack = new SelectedStackView {Spacing = 0 , HeightRequest = MENU_ROW_HEIGHT , Orientation = StackOrientation.Horizontal,
                Children = { VersionLabel, VersionValueLabel,}
            };

            // license
            var LicenseLabel = new Label () {
                Style = (Style)ValviRa.Current.Resources ["LABEL_ROBOTO_REGULAR_16_44"],
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness (13, 0, 0, 0),
            };
            LicenseLabel.SetBinding (Label.TextProperty, "LanguageVM.Licenses");

            var licenseStack = new SelectedStackView {Spacing = 0 , HeightRequest = MENU_ROW_HEIGHT,
                Children = { LicenseLabel, },
            };

            licenseStack.SetBinding (SelectedStackView.OnClickedProperty, "LicenseClicked");

            var mainStack = new StackLayout {  Spacing = 0,
                BackgroundColor = Color.White,
                Children = {
                    SettingLabel,
                    new LineHorizontal(),
                    LanguageVerticalView,
                    new LineHorizontal(),
                    MailVerticalView,
                    new LineHorizontal(),
                    distributorStack,new LineHorizontal(),
                    historyStack, new LineHorizontal(),
                    historyVertivalView, new LineHorizontal(),
                    informationStack, new LineHorizontal(),
                    goToWebSiteView, new LineHorizontal(), 
                    versionStack, new LineHorizontal(),
                    licenseStack, new LineHorizontal(),
                },
            };

            return mainStack;
        }

        /// <summary>
        /// The base registrations run first, then the handlers for this page are added.
        /// </summary>
        protected override void SubscribeToMessages()
        {
            base.SubscribeToMessages();

            // Every subscription keyed by a message name here has a matching unsubscribe in
            // UnsubscribeFromMessages.
            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowLanguageScreen.ToString(),
                (navigationMessage) => {
                    OpenLanguageScreen();                       
                } );


            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowMailPopup.ToString(),
                (navigationMessage) => {
                    OpenMailSettingPopup();
                } );

            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowDistributorPopup.ToString(),
                (navigationMessage) => {
                    OpenDistributorScreen();
                });

            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowAlertDialog.ToString(), 
                (navigationMessage) => {
                    ShowAlert(navigationMessage.Title, navigationMessage.Message);

                });

            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowHistoriesScreen.ToString(),
                (navigationMessage) => {
                    GoToHistory();
                } );

            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.CloseMailPopup.ToString(),
                (navigationMessage) => {
                    CloseMailPopup();
                } );

            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowPasswordDialog.ToString(),
                (navigationMessage) => {
                    // The sender must put an InputPopupViewModel in Parameter; any other non-null
                    // type throws InvalidCastException in this cast.
                    OpenPasswordPopup((InputPopupViewModel)navigationMessage.Parameter);
                } );

            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.SelectDevice.ToString(),
                (navigationMessage) => {
                    // Closes the password popup before pushing the device screen, so the popup is
                    // not left above the new page.
                    ClosePasswordPopup();
                    // Parameter must hold a DisplayType, or the cast throws before any page is
                    // pushed.
                    OpenSelectDevice((WelmeBex.ViewModels.DisplayType)navigationMessage.Parameter);
                } );

            // Sent after every subscription above is registered, so any reply raised by this
            // message is already handled on this page.
            MessagingCenter.Send<NavigationMessage>(new NavigationMessage(), eNavigationMessage.AppSettingAppearing.ToString());

            // licence
            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowOpenSourceScreen.ToString(), (navigationMessage) =>
                {                   
                    // Registered after AppSettingAppearing is sent, so a ShowOpenSourceScreen
                    // message sent during that send is not received here.
                    this.OpenSourceScreen();
                });



        }

        /// <summary>
        /// async void: exceptions from PushAsync are not observed by the caller.
        /// </summary>
        async void OpenSelectDevice(WelmeBex.ViewModels.DisplayType type){
            // The new TopScreen gets the DisplayType from the SelectDevice message.
            await Navigation.PushAsync(new TopScreen(true, type));
        }

        void ClosePasswordPopup(){
            if (inputPasswordDialog != null) {
                // Removal is started but not awaited, so the reference is cleared while the popup
                // may still be closing.
                Navigation.RemovePopupPageAsync (inputPasswordDialog);
                // Clearing the reference means a second SelectDevice message, or a close with no
                // open popup, does nothing.
                inputPasswordDialog = null;
            }
        }

        void OpenPasswordPopup(InputPopupViewModel vm){
            // The field holds only the most recent popup; opening a second one before closing
            // replaces the reference to the first.
            inputPasswordDialog = new InputPopupPage (vm, eNavigationMessage.AppSetting, true, true);
            // The push is not awaited; the field already points at the popup before it appears.
            Navigation.PushPopupAsync (inputPasswordDialog);
        }

        void CloseMailPopup() {
            // MailPopupPage is never reset to null, so a later CloseMailPopup removes the same
            // page again and re-sends AppSettingAppearing.
            if(MailPopupPage != null) {
                Navigation.RemovePopupPageAsync(MailPopupPage);
                // Sent after the popup's removal is started, so the settings values can be
                // refreshed once the popup is gone.
                MessagingCenter.Send<NavigationMessage>(new NavigationMessage(), eNavigationMessage.AppSettingAppearing.ToString());
            }
        }

        async void GoToHistory() {
            // A new HistoriesScreen is created on each request, so repeated messages stack several
            // history pages.
            await this.Navigation.PushAsync(new HistoriesScreen());
        }

        void OpenMailSettingPopup() {
            // Each request creates a new popup and MailSettingModel and replaces the reference to
            // any earlier popup.
            MailPopupPage = new MailSettingPopupPage(new MailSettingModel());
            Navigation.PushPopupAsync(MailPopupPage);
        }

        void OpenDistributorScreen() {
            DistributorInformationScreen info = new DistributorInformationScreen();
            // The push is not awaited, so this method returns before the navigation finishes.
            Navigation.PushAsync(info);
        }

        async void OpenLanguageScreen() {
            // A new LanguageSettingScreen is pushed on each request.
            await Navigation.PushAsync(new LanguageSettingScreen());
        }

        async void OpenSourceScreen() {
            await Navigation.PushAsync(new OpenSourceScreen());
        }

        /// <summary>
        /// Removes each subscription added in SubscribeToMessages, so a hidden page does not react
        /// to navigation messages.
        /// </summary>
        protected override void UnsubscribeFromMessages()
        {
            // Each Unsubscribe removes one message key on its own, so the order here does not need
            // to match the subscribe order.
            base.UnsubscribeFromMessages();

            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowMailPopup.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.CloseMailPopup.ToString());

            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowDistributorPopup.ToString());

            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowAlertDialog.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowLanguageScreen.ToString());

            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowHistoriesScreen.ToString());

            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowPasswordDialog.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.SelectDevice.ToString());

            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowOpenSourceScreen.ToString());
        }

        /// <summary>
        /// The alert is queued, so this returns before the dialog is shown or dismissed.
        /// </summary>
        void ShowAlert(string title, string msg)
        {
            // Messages may arrive off the UI thread, and DisplayAlert has to run on the main
            // thread.
            Device.BeginInvokeOnMainThread(() =>
                {
                    // The alert has a single button, labelled with the localized CLOSE resource,
                    // and its result is not awaited.
                    DisplayAlert(title, msg, WelmeBex.Localize.Resource.AppResources.CLOSE);
                });
        }
    }
}
