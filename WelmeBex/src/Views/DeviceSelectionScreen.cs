/*
 * Builds a screen that lists devices with a checkbox, model name, nickname, serial number and
 * version per row, and an update button underneath. The constructor hands the last update record
 * and a tab model to a lazily created DeviceSelectionViewModel. ContentView assembles the layout
 * and binds it by property path. The screen reports its appearing and disappearing through
 * MessagingCenter. It listens for three messages that show a confirm dialog, open a firmware
 * update progress popup and close that popup. The same three keys are unsubscribed in
 * UnsubscribeFromMessages.
 */
using WelmeBex.Converter;
using WelmeBex.Models;
using WelmeBex.Utils;
using WelmeBex.ViewModels;
using WelmeBex.ViewModels.Base;
using WelmeBex.Views.Customs;
using Rg.Plugins.Popup.Extensions;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
namespace WelmeBex.Views
{
    public class DeviceSelectionScreen : ScreenTemplate
    {
        /// <summary>
        /// Update record passed in at construction, kept here and forwarded to the view model.
        /// </summary>
        Update _lastUpdateInfo;
        /// <summary>
        /// Backing field for ViewModel, which creates it on first read; stays null until then.
        /// </summary>
        DeviceSelectionViewModel _model;
        /// <summary>
        /// Most recently opened firmware update progress popup. Each ShowFirmwareUpdatePopup
        /// message replaces it, so the close message only removes the latest one.
        /// </summary>
        FirmwareUpdateProcessPopupPage processPopup;
        public DeviceSelectionScreen(Update lastUpdate, TopViewTabModel tabModel)
        {

            // Reading ViewModel on the next lines creates _model, so the view model exists once
            // the constructor finishes.
            this._lastUpdateInfo = lastUpdate;

            (ViewModel as DeviceSelectionViewModel).SetLastUpdateInfo(_lastUpdateInfo);
            (ViewModel as DeviceSelectionViewModel).TabModel = tabModel;

        }

        public override TemplateViewModel ViewModel
        {
            get
            {
                // Lazy creation makes every read of ViewModel return the same instance, so the
                // constructor and the popup share one view model.
                if (_model == null)
                {
                    _model = new DeviceSelectionViewModel();
                }

                return _model;
            }
        }

        public override void PageRemoved()
        {
            // _model was created by the constructor's ViewModel reads, so UnSubscribe runs on the
            // same instance that was configured there.
            base.PageRemoved();
            (_model).UnSubscribe();
        }
        public override View ContentView
        {
            get
            {
                // Every read of this property builds a new view tree and hides the second and
                // third header text sections that the base template provides.
                headerTextSection2.IsVisible = false;
                headerTextSection3.IsVisible = false;
                var lbl_link_title = new Label
                {
                    Style = (Style)Application.Current.Resources["LABEL_COLUMN_TITLE_STYLE"],
                    Margin = new Thickness(56, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Center,
                };
                // Header texts come from LanguageVM paths on the binding context, so they follow
                // whatever language object it exposes.
                lbl_link_title.SetBinding(Label.TextProperty, "LanguageVM.Link");
                var lbl_name_serial_title = new Label
                {
                    Style = (Style)Application.Current.Resources["LABEL_COLUMN_TITLE_STYLE"],
                    Margin = new Thickness(61, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Center,
                };
                lbl_name_serial_title.SetBinding(Label.TextProperty, "LanguageVM.NameAndSerialNo");


                var pnl_headerRow = new StackLayout()
                {
                    Style = (Style)Application.Current.Resources["HEADER_ROW_STYLE"],
                    Children =
                    {
                        lbl_link_title,
                        lbl_name_serial_title
                    }
                };

                // RecycleElement reuses cells as rows scroll, so each row's look must come only
                // from its bindings, never from state set once on a view.
                var lst_devices = new ExtendedListView(ListViewCachingStrategy.RecycleElement)
                {
                    Style = (Style)Application.Current.Resources["LIST_VIEW_STYLE"],
                    ItemTemplate = new DataTemplate(() =>
                    {
                        var pickView = new Image()
                        {
                            Style = (Style)Application.Current.Resources["CHECKBOX_STYLE"],
                            Margin = new Thickness(13, 34, 0, 34)
                        };
                        // The checkbox image is picked from the row's Selected value by a
                        // converter keyed "CheckboxState".
                        pickView.SetBinding(Image.SourceProperty, "Selected", converter: new ImageDisplayConverter("CheckboxState"));

                        var lbl_model_name = new Label
                        {
                            Style = (Style)Application.Current.Resources["LABEL_ROBOTO_MEDIUM_14_FF"],
                            VerticalTextAlignment = TextAlignment.Center,
                            HorizontalTextAlignment = TextAlignment.Center,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            HorizontalOptions = LayoutOptions.FillAndExpand,


                        };
                        lbl_model_name.SetBinding(Label.TextProperty, "ModelName", converter: new StringDisplayConverter("ModelName"));
                        // Index drives both the model-name background colour and, below,
                        // whether the panel is enabled, through converters keyed
                        // "BluetoothConnection". Keep the two in step when changing either one.
                        lbl_model_name.SetBinding(Label.BackgroundColorProperty, "Index", converter: new ColorDisplayConverter("BluetoothConnection"));
                        var pnl_device_type = new SelectedStackView
                        {
                            Style = (Style)Application.Current.Resources["DEVICE_TYPE_STYLE"],
                            Margin = new Thickness(25, 18, 33, 18),
                            Children = { lbl_model_name }
                        };
                        // The panel's click handler is bound to the row's ConnectSelected
                        // property, so tapping the model name runs per-row logic rather than the
                        // list's ItemClicked.
                        pnl_device_type.SetBinding(IsEnabledProperty, "Index", converter: new BoolDisplayConverter("BluetoothConnection"));
                        pnl_device_type.SetBinding(SelectedStackView.OnClickedProperty, "ConnectSelected");
                        var lbl_device_name = new Label() { Style = (Style)Application.Current.Resources["LABEL_ROBOTO_MEDIUM_16_44"] };
                        lbl_device_name.SetBinding(Label.TextProperty, "NickName");
                        var lbl_device_info = new Label() { Style = (Style)Application.Current.Resources["LABEL_ROBOTO_REGULAR_14_88"] };
                        lbl_device_info.SetBinding(Label.TextProperty, "SerialNo");
                        var lbl_device_version = new Label() { Style = (Style)Application.Current.Resources["LABEL_ROBOTO_REGULAR_14_44"] };
                        lbl_device_version.SetBinding(Label.TextProperty, "Version");
                        // Version text colour comes from IsValidVersion, and the label's
                        // visibility from IsConnecting through the "Connecting" converter.
                        lbl_device_version.SetBinding(Label.TextColorProperty, "IsValidVersion", converter: new ColorDisplayConverter("Version"));
                        lbl_device_version.SetBinding(IsVisibleProperty, "IsConnecting", converter: new BoolDisplayConverter("Connecting"));
                        var img_connecting = new LoadingView
                        {
                            WidthRequest = 20,
                            HeightRequest = 20,
                            HorizontalOptions = LayoutOptions.Start,
                        };
                        // On iOS the loading view's visibility goes through a converter that is
                        // given the loading view itself. On other platforms IsConnecting is bound
                        // to IsVisible directly.
                        if (Utils.Utils.IsIOS)
                        {
                            img_connecting.SetBinding(IsVisibleProperty, "IsConnecting", converter: new LoadingDisplayConverter(img_connecting));
                        }
                        else
                        {
                            img_connecting.SetBinding(IsVisibleProperty, "IsConnecting");
                        }
                        var connecting_Layout = new RelativeLayout
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,

                        };

                        // The version label and the loading view are both placed at the layout
                        // origin, so they overlap. Their IsConnecting-based visibility bindings
                        // decide which one is seen.
                        connecting_Layout.Children.Add(lbl_device_version, Constraint.Constant(0), Constraint.Constant(0));
                        connecting_Layout.Children.Add(img_connecting, Constraint.Constant(0), Constraint.Constant(0));

                        var device_Layout = new StackLayout
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            Spacing = 0,
                            Children =
                            {
                                lbl_device_name,
                                lbl_device_info,
                                connecting_Layout
                            }
                        };


                        var img_connectFail = new Image
                        {
                            WidthRequest =17,
                            HeightRequest = 17,
                            HorizontalOptions = LayoutOptions.End,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            Margin= new Thickness(0, 0, 23, 0),
                        };
                        // The status icon is chosen from OperationSuccess. It shows only while
                        // ShowOperationStatus is true.
                        img_connectFail.SetBinding(Image.SourceProperty, "OperationSuccess", converter: new ImageDisplayConverter("OperationSuccess"));
                        img_connectFail.SetBinding(IsVisibleProperty, "ShowOperationStatus");

                        var wrapperStackLayout = new StackLayout()
                        {
                            Orientation = StackOrientation.Horizontal,
                            Spacing = 0,
                            Children = { pickView, pnl_device_type, device_Layout,img_connectFail }

                        };

                        return new ViewCell() { View = wrapperStackLayout };
                    })
                };
                // Rows come from the Devices path on the binding context, and a whole-row tap goes
                // to ItemSelected.
                lst_devices.SetBinding(ExtendedListView.ItemsSourceProperty, "Devices");
                lst_devices.SetBinding(ExtendedListView.ItemClickedProperty, "ItemSelected");

                var btn_update = new Button { HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 50, TextColor = Color.FromHex("#FFFFFF"), BorderRadius = 0, BackgroundColor = Color.FromHex("#03AAD6") };
                btn_update.SetBinding(Button.TextProperty, "LanguageVM.Update");
                // The button runs whatever command the binding context exposes as UpdateClick.
                btn_update.SetBinding(Button.CommandProperty, "UpdateClick");
                var layout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Spacing = 0,
                    Children = {
                        pnl_headerRow,
                        new LineHorizontal(),
                        lst_devices,
                        btn_update
                    }
                };
                return layout;
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Broadcasts that this screen became visible, under the DeviceSelectionAppearing key.
            // The message carries no data of its own.
            MessagingCenter.Send<NavigationMessage>(new NavigationMessage(), eNavigationMessage.DeviceSelectionAppearing.ToString());
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Counterpart to the appearing message, sent under DeviceSelectionDisappearing after
            // the base handling.
            MessagingCenter.Send<NavigationMessage>(new NavigationMessage(), eNavigationMessage.DeviceSelectionDisappearing.ToString());

        }
        /// <summary>
        /// Each subscription uses this page as subscriber and a key made from an eNavigationMessage
        /// name. UnsubscribeFromMessages must remove the same three keys, or the handlers keep
        /// firing for this page.
        /// </summary>
        protected override void SubscribeToMessages()
        {
            base.SubscribeToMessages();
            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ConfirmPopup.ToString(), (navigationMessage) =>
            {
                ShowConfirmDisconnectDialog(navigationMessage);
            });
            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowFirmwareUpdatePopup.ToString(), (navigationMessage) =>
            {
                ShowUpdateProcessPopup();
            });
            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.CloseFirmwareUpdatePopup.ToString(), (navigationMessage) =>
            {
                // If no progress popup has been shown yet, the close message does nothing. The
                // removal is started without being awaited.
                if (processPopup != null)
                    Navigation.RemovePopupPageAsync(processPopup, true);
            });

        }

        /// <summary>
        /// Builds a yes/no confirm popup showing the message text. Its command calls the sender's
        /// CallBack with null, so the sender must supply a callback that accepts null.
        /// </summary>
        private void ShowConfirmDisconnectDialog(NavigationMessage obj)
        {
            ConfirmPopupPage page = new ConfirmPopupPage(
                       new BaseConfirmViewModel(null, obj.Message, "",
                                               Localize.Resource.AppResources.YES,
                                               Localize.Resource.AppResources.NO,
                                               new Command(() =>
                                               {
                                                   obj.CallBack(null);
                                               })));
            // The popup is pushed without awaiting, so this method returns before the popup is
            // shown.
            Navigation.PushPopupAsync(page, true);
        }

        private void ShowUpdateProcessPopup()
        {
            // The popup gets the same view model instance as this screen, so it can show that view
            // model's state.
            processPopup = new FirmwareUpdateProcessPopupPage(ViewModel as DeviceSelectionViewModel);
            Navigation.PushPopupAsync(processPopup, true);
        }
        protected override void UnsubscribeFromMessages()
        {
            base.UnsubscribeFromMessages();
            // Keys match the three subscriptions in SubscribeToMessages; adding a subscription
            // there needs a matching line here.
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ConfirmPopup.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowFirmwareUpdatePopup.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.CloseFirmwareUpdatePopup.ToString());
        }
    }
}
