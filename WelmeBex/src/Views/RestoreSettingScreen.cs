/*
 * Builds a Xamarin.Forms screen that lists devices with a checkbox, a connect button, a nickname,
 * serial, version and status icon per row, plus a restore button, all bound to a lazily created
 * RestoreSettingViewModel. The ContentView getter assembles a header, a recycling list whose cell
 * template binds each row to the properties of its device item, and the bound button. Appearing
 * and disappearing are broadcast through MessagingCenter. Message handlers open a yes/no
 * confirmation popup or open and close a firmware update progress popup. The processPopup field
 * links the show and close handlers, so a close message only acts after a show message has created
 * a popup.
 */
using System;
using WelmeBex.Models;
using WelmeBex.Utils;
using WelmeBex.Views.Customs;
using WelmeBex.ViewModels;
using WelmeBex.Converter;
using Xamarin.Forms;
using Rg.Plugins.Popup.Extensions;
namespace WelmeBex.Views
{
    public class RestoreSettingScreen : ScreenTemplate
    {
        private Update _lastUpdateInfo;
        private RestoreSettingViewModel _model;

        /// <summary>
        /// Holds the most recently pushed progress popup so the close handler can remove that same
        /// instance; null until the first show message, replaced on every later one.
        /// </summary>
        private FirmwareUpdateProcessPopupPage processPopup;

        public RestoreSettingScreen()
        {

        }

        /// <summary>
        /// The view model is created on first access and the same instance is returned afterwards,
        /// so the bindings, PageRemoved and the progress popup all share one object.
        /// </summary>
        public override TemplateViewModel ViewModel { get { if (_model == null) { _model = new RestoreSettingViewModel(); } return _model; } }
        public override void PageRemoved()
        {
            base.PageRemoved();
            // Reads _model directly rather than through ViewModel, so it is non-null here only if
            // ViewModel was read at least once before the page was removed.
            _model.UnSubscribe();
        }
        /// <summary>
        /// Each read of this property builds a completely new view tree and hides two of the base
        /// template's header sections.
        /// </summary>
        public override View ContentView
        {
            get
            {
                headerTextSection2.IsVisible = false;
                headerTextSection3.IsVisible = false;


                //header
                var labelMachine = new Label
                {
                    Style = (Style)Application.Current.Resources["LABEL_COLUMN_TITLE_STYLE"],
                    Margin = new Thickness(56, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Center
                };
                // The path reads the Link property of the LanguageVM object on the binding
                // context, so the header text follows whatever string that object currently
                // supplies.
                labelMachine.SetBinding(Label.TextProperty, "LanguageVM.Link");
                var labelNameSerial = new Label
                {
                    Style = (Style)Application.Current.Resources["LABEL_COLUMN_TITLE_STYLE"],
                    Margin = new Thickness(61, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Center
                };
                labelNameSerial.SetBinding(Label.TextProperty, "LanguageVM.NameAndSerialNo");
                var header = new StackLayout
                {
                    Style = (Style)Application.Current.Resources["HEADER_ROW_STYLE"],
                    Children =
                    {
                        labelMachine,
                        labelNameSerial
                    }
                };


                //list view
                var listView = new ExtendedListView(ListViewCachingStrategy.RecycleElement)
                {
                    Style = (Style)Application.Current.Resources["LIST_VIEW_STYLE"],
                    ItemTemplate = new DataTemplate(() =>
                    {
                        var image = new Image { Style = (Style)Application.Current.Resources["CHECKBOX_STYLE"], Margin = new Thickness(13, 34, 0, 34) };
                        // The checkbox picture is chosen from the item's Selected value by a
                        // converter keyed "CheckboxState".
                        image.SetBinding(Image.SourceProperty, "Selected", converter: new ImageDisplayConverter("CheckboxState"));

                        var labelName = new Label { Style = (Style)Application.Current.Resources["LABEL_ROBOTO_MEDIUM_14_FF"], VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
                        labelName.SetBinding(Label.TextProperty, "ModelName", converter: new StringDisplayConverter("ModelName"));
                        // Background colour here and IsEnabled on the connect button both come
                        // from Index through converters keyed "BluetoothConnection", so one value
                        // drives both the look and the clickability of the row's button.
                        labelName.SetBinding(Label.BackgroundColorProperty, "Index", converter: new ColorDisplayConverter("BluetoothConnection"));

                        var button = new SelectedStackView { Style = (Style)Application.Current.Resources["DEVICE_TYPE_STYLE"], Margin = new Thickness(25, 18, 33, 18) };
                        button.Children.Add(labelName);
                        button.SetBinding(SelectedStackView.IsEnabledProperty, "Index", converter: new BoolDisplayConverter("BluetoothConnection"));
                        // The button's click target is the item's own ConnectSelected member, not
                        // a view model command.
                        button.SetBinding(SelectedStackView.OnClickedProperty, "ConnectSelected");

                        var labelNickName = new Label { Style = (Style)Application.Current.Resources["LABEL_ROBOTO_MEDIUM_16_44"] };
                        labelNickName.SetBinding(Label.TextProperty, "NickName");
                        var labelSerial = new Label { Style = (Style)Application.Current.Resources["LABEL_ROBOTO_REGULAR_14_88"] };
                        labelSerial.SetBinding(Label.TextProperty, "SerialNo");
                        var labelVersion = new Label { Style = (Style)Application.Current.Resources["LABEL_ROBOTO_REGULAR_14_44"] };
                        labelVersion.SetBinding(Label.TextProperty, "Version");
                        labelVersion.SetBinding(Label.TextColorProperty, "IsValidVersion", converter: new ColorDisplayConverter("Version"));
                        // Visibility goes through a "Connecting" converter on IsConnecting, while
                        // the spinner below binds to the same IsConnecting value, so the two are
                        // switched from one flag.
                        labelVersion.SetBinding(Label.IsVisibleProperty, "IsConnecting", converter: new BoolDisplayConverter("Connecting"));

                        var loading = new LoadingView()
                        {
                            WidthRequest = 20,
                            HeightRequest = 20,
                            HorizontalOptions = LayoutOptions.Start
                        };

                        // On iOS visibility passes through LoadingDisplayConverter, which is
                        // handed the spinner instance itself; on other platforms IsConnecting is
                        // bound directly.
                        if (Utils.Utils.IsIOS)
                            loading.SetBinding(LoadingView.IsVisibleProperty, "IsConnecting", converter: new LoadingDisplayConverter(loading));
                        else
                            loading.SetBinding(LoadingView.IsVisibleProperty, "IsConnecting");

                        var relativeLayout = new RelativeLayout { HorizontalOptions = LayoutOptions.FillAndExpand };
                        // Version label and spinner are both pinned at the constant origin (0,0),
                        // so they overlap in the same spot.
                        relativeLayout.Children.Add(labelVersion, Constraint.Constant(0), Constraint.Constant(0));
                        relativeLayout.Children.Add(loading, Constraint.Constant(0), Constraint.Constant(0));

                        var layout = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, Spacing = 0 };
                        layout.Children.Add(labelNickName);
                        layout.Children.Add(labelSerial);
                        layout.Children.Add(relativeLayout);

                        var imageSuccess = new Image { WidthRequest = 17, HeightRequest = 17, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.CenterAndExpand, Margin = new Thickness(0, 0, 23, 0) };
                        // The status icon image is picked from OperationSuccess, while whether it
                        // shows at all is controlled separately by ShowOperationStatus.
                        imageSuccess.SetBinding(Image.SourceProperty, "OperationSuccess", converter: new ImageDisplayConverter("OperationSuccess"));
                        imageSuccess.SetBinding(Image.IsVisibleProperty, "ShowOperationStatus");
                        // Horizontal row order is checkbox, connect button, text column, then
                        // status icon at the right.
                        var layout2 = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };
                        layout2.Children.Add(image);
                        layout2.Children.Add(button);
                        layout2.Children.Add(layout);
                        layout2.Children.Add(imageSuccess);


                        // With the RecycleElement strategy a cell built here can be reused and
                        // rebound to a different item as the list scrolls, so all per-row state
                        // must come from bindings.
                        return new ViewCell
                        {
                            View = layout2
                        };
                    })

                };
                // Rows come from the Devices collection; a tapped row is routed to the
                // ItemSelected member.
                listView.SetBinding(ExtendedListView.ItemsSourceProperty, "Devices");
                listView.SetBinding(ExtendedListView.ItemClickedProperty, "ItemSelected");

                // Full-width, fixed 50-unit bar at the bottom of the content; its label and
                // command come from LanguageVM.Restore and RestoreClick.
                var button2 = new Button { HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 50, TextColor = Color.FromHex("#FFFFFF"), BorderRadius = 0, BackgroundColor = Color.FromHex("#03AAD6") };
                button2.SetBinding(Button.TextProperty, "LanguageVM.Restore");
                button2.SetBinding(Button.CommandProperty, "RestoreClick");
                //content view
                var content = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Spacing = 0,
                    Children =
                    {
                        header,
                        new LineHorizontal(),
                        listView,
                        button2
                    }
                };
                return content;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The message key is the enum member's name as a string; subscribers must use the same
            // string to receive it.
            MessagingCenter.Send(new NavigationMessage(), eNavigationMessage.RestoreSettingSceneAppearing.ToString());
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Send(new NavigationMessage(), eNavigationMessage.RestoreSettingSceneDisappearing.ToString());
        }

        protected override void SubscribeToMessages()
        {
            base.SubscribeToMessages();
            // Each subscription key is an enum name string, and UnsubscribeFromMessages must
            // remove exactly these three keys for this page.
            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ConfirmPopup.ToString(), (NavigationMessage navigationMessage) =>
            {
                ShowConfirmDisconnectDialog(navigationMessage);
            });
            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowFirmwareUpdatePopup.ToString(), (NavigationMessage navigationMessage) =>
           {
               ShowUpdateProcessPopup();
           });

            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.CloseFirmwareUpdatePopup.ToString(), (NavigationMessage navigationMessage) =>
            {
                // Guards against a close message that arrives before any show message has created
                // a popup.
                if (processPopup != null)
                {
                    // The removal is not awaited, and the field keeps its reference afterwards, so
                    // a later close message targets the same instance again.
                    Navigation.RemovePopupPageAsync(processPopup);
                }
            });
        }

        private void ShowConfirmDisconnectDialog(NavigationMessage obj)
        {
            // Shows obj.Message with YES and NO buttons; YES runs obj.CallBack with null, while NO
            // is given a null command.
            var confirmPopup = new ConfirmPopupPage(new ViewModels.Base.BaseConfirmViewModel(null, obj.Message, "", Localize.Resource.AppResources.YES, Localize.Resource.AppResources.NO,
                new Command(() =>
                {
                    obj.CallBack(null);
                }), null));
            Navigation.PushPopupAsync(confirmPopup);
        }

        private void ShowUpdateProcessPopup()
        {
            // A new popup is created on every show message, overwriting the field, so an earlier
            // popup still on screen is no longer reachable by the close handler.
            processPopup = new FirmwareUpdateProcessPopupPage((DeviceSelectionViewModel)ViewModel);
            Navigation.PushPopupAsync(processPopup);
        }

        protected override void UnsubscribeFromMessages()
        {
            base.UnsubscribeFromMessages();
            // Keys mirror those registered in SubscribeToMessages; a mismatch would leave the
            // handler registered.
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ConfirmPopup.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowFirmwareUpdatePopup.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.CloseFirmwareUpdatePopup.ToString());
        }
    }
}
