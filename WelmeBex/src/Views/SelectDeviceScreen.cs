/*
 * Builds a device-selection page: a header image with a bound description, a column header row,
 * and a list bound to Devices whose rows show model, nickname, serial number, version, a
 * connecting indicator and buzzer, eco and battery icons. The page content and its
 * SelectDeviceViewModel are each created lazily, once. A ShowHeatingConditionsOptimizationScreen
 * message either opens the individual menu for the chosen item or leaves this page and re-sends
 * the choice as DeviceSelected, and a ConfirmPopup message opens a yes/no popup.
 */
using System;
using System.ComponentModel;
using WelmeBex.Converter;
using WelmeBex.Models;
using WelmeBex.Views.Base;
using WelmeBex.Views.Customs;
using Xamarin.Forms;
using WelmeBex.Localize.Resource;
using WelmeBex.Utils;
using WelmeBex.ViewModels;
using WelmeBex.ViewModels.Base;
using Rg.Plugins.Popup.Extensions;

namespace WelmeBex.Views
{
	public class SelectDeviceScreen : BaseContentPage
	{
        HeatConditions _heatCondition;
	    const bool DEBUG = true;

        private View _content;
        private SelectDeviceViewModel _vm;

        public SelectDeviceScreen(HeatConditions heatCondition)
        {
            // Reading ContentViewModel in the constructor creates the view model, so _vm is set
            // from construction onward and PageRemoved can call UnSubscribe on it.
            _heatCondition = heatCondition;

            (ContentViewModel as SelectDeviceViewModel).HeatCondition = _heatCondition;
        }
           
        protected override View PageContent
        {
            get
            {
                if (_content == null)
                {
                    _content = InitializeComponent();
                }

                return _content;
            }
        }

		protected override ViewModels.Base.ScreenViewModel ContentViewModel
        {
            get
            {
                if (_vm == null)
                {
                    _vm = new SelectDeviceViewModel();  
                }

                return _vm;
            }
        }

        /// <summary>
        /// Assembled top to bottom: layoutHead lays the description frame over the image, both
        /// sized to the whole 145-high AbsoluteLayout, followed by separators, the header row and
        /// the device list. In each row the model-name box is enabled and coloured from the item's
        /// Index through the BluetoothConnection converters. On iOS the loading indicator's
        /// visibility goes through LoadingDisplayConverter instead of binding IsConnecting
        /// directly.
        /// </summary>
        View InitializeComponent()
        {
            var imageBackground = new Image
            {
                HeightRequest = 145,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Source = "icon_rs.png"
            };
            AbsoluteLayout.SetLayoutBounds(imageBackground, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(imageBackground, AbsoluteLayoutFlags.SizeProportional);

            var lblDescription = new Label()
            {
                Style = (Style)Application.Current.Resources["LABEL_ROBOTO_MEDIUM_14_88"],
                Margin = new Thickness(1, 1, 1, 1),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            lblDescription.SetBinding(Label.TextProperty, "LanguageVM.Description");

            var viewFrame = new StackLayout()
            {
                BackgroundColor = Color.FromHex("#888888"),
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.Center,
                Children =
                {
                    lblDescription
                },
                Spacing = 0
            };

            var viewFrameContent = new StackLayout()
            {
                Padding = 2,
                Children =
                {
                    viewFrame
                },
                Spacing = 0
            };
            AbsoluteLayout.SetLayoutBounds(viewFrameContent, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(viewFrameContent, AbsoluteLayoutFlags.SizeProportional);

            var layoutHead = new AbsoluteLayout()
            {
                HeightRequest = 145,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    imageBackground,
                    viewFrameContent
                }
            };

            var lblLink = new Label
            {
                Style = (Style)Application.Current.Resources["LABEL_COLUMN_TITLE_STYLE"],
                Margin = new Thickness(13, 0, 0, 0),
                VerticalOptions = LayoutOptions.Center,
            };

            lblLink.SetBinding(Label.TextProperty, "LanguageVM.Link");

            var lblName = new Label()
            {
                Style = (Style)Application.Current.Resources["LABEL_COLUMN_TITLE_STYLE"],
                Margin = new Thickness(61, 0, 39, 0),
                VerticalOptions = LayoutOptions.Center,
            };

            lblName.SetBinding(Label.TextProperty, "LanguageVM.NameAndSerialNo");

            var lblStatus = new Label()
            {
                Style = (Style)Application.Current.Resources["LABEL_COLUMN_TITLE_STYLE"],
                VerticalOptions = LayoutOptions.Center,
            };

            lblStatus.SetBinding(Label.TextProperty, "LanguageVM.Status");

            var headerRow = new StackLayout()
            {
                Style = (Style)Application.Current.Resources["HEADER_ROW_STYLE"],
                Children =
                {
                   lblLink,
                   lblName,
                   lblStatus
                }
            };

            var listView = new ExtendedListView(ListViewCachingStrategy.RecycleElement)
            {
                Style = (Style)Application.Current.Resources["LIST_VIEW_STYLE"],
                ItemTemplate = new DataTemplate(
                    () => {
                        var lblModelName = new Label()
                        {
                            Style = (Style)Application.Current.Resources["LABEL_ROBOTO_MEDIUM_14_FF"],
                            VerticalTextAlignment = TextAlignment.Center,
                            HorizontalTextAlignment = TextAlignment.Center,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand
                        };
                        lblModelName.SetBinding(Label.TextProperty, "ModelName", BindingMode.Default, new StringDisplayConverter("ModelName"));
                        lblModelName.SetBinding(Label.BackgroundColorProperty, "Index", BindingMode.Default, new ColorDisplayConverter("BluetoothConnection"));

                        var viewGrid = new SelectedStackView()
                        {
                            Style = (Style)Application.Current.Resources["DEVICE_TYPE_STYLE"],
                            Margin = new Thickness(13, 18, 33, 18),
                            Children = { lblModelName },
                        };
                        viewGrid.SetBinding(VisualElement.IsEnabledProperty, "Index", BindingMode.Default, new BoolDisplayConverter("BluetoothConnection"));
                        viewGrid.SetBinding(SelectedStackView.OnClickedProperty, "ConnectSelected");

                        var lblNickName = new Label()
                        {
                            Style = (Style)Application.Current.Resources["LABEL_ROBOTO_MEDIUM_16_44"],
                        };

                        lblNickName.SetBinding(Label.TextProperty, "NickName");

                        var lblSerialNo = new Label()
                        {
                            Style = (Style)Application.Current.Resources["LABEL_ROBOTO_REGULAR_14_88"],
                        };

                        lblSerialNo.SetBinding(Label.TextProperty, "SerialNo");

                        var lblVersion = new Label()
                        {
                            Style = (Style)Application.Current.Resources["LABEL_ROBOTO_REGULAR_14_44"],
                        };
                        lblVersion.SetBinding(Label.TextProperty, "Version");
                        lblVersion.SetBinding(Label.TextColorProperty, "IsValidVersion", BindingMode.Default, new ColorDisplayConverter("Version"));
                        lblVersion.SetBinding(Label.IsVisibleProperty, "IsVisibleVersion");

                        var loadingView = new LoadingView() {
                            WidthRequest = 20,
                            HeightRequest = 20,
                            HorizontalOptions = LayoutOptions.Start,
                        };
                        if (Utils.Utils.IsIOS)
                         loadingView.SetBinding(VisualElement.IsVisibleProperty, "IsConnecting", BindingMode.Default, new LoadingDisplayConverter(loadingView));
                        else
                        loadingView.SetBinding(VisualElement.IsVisibleProperty, "IsConnecting");
                        

                        var stackItemInfo = new StackLayout()
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            Spacing = 0,
                            Children =
                            {
                                lblNickName,
                                lblSerialNo,
                                lblVersion,
                                loadingView
                            }
                        };

                        var imgBuzzer = new Image { WidthRequest = 18, HeightRequest = 18, Source = "mute.png", VerticalOptions = LayoutOptions.CenterAndExpand, Margin = new Thickness(0, 0, 30, 0) };
                        imgBuzzer.SetBinding(Image.IsVisibleProperty, "IsBuzzerFlagOff");

                        var imgEco = new Image { WidthRequest = 13, HeightRequest = 18, VerticalOptions = LayoutOptions.CenterAndExpand, Margin = new Thickness(0, 0, 31, 0) };
                        imgEco.SetBinding(Image.SourceProperty, "IsEcoModeOn", BindingMode.Default, new ImageDisplayConverter("EcoMode"));

                        var imgBattery = new Image { WidthRequest = 24, HeightRequest = 13, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.CenterAndExpand, Margin = new Thickness(0, 0, 13, 0) };
                        imgBattery.SetBinding(Image.SourceProperty, "BatteryLevel", BindingMode.Default, new ImageDisplayConverter("Battery"));

                        var content = new StackLayout()
                        {
                            Orientation = StackOrientation.Horizontal,
                            Spacing = 0,
                            Children = { viewGrid, stackItemInfo, imgBuzzer, imgEco, imgBattery }
                        };

                        return new ViewCell{ View = content };
                    })
            };
            listView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "Devices");
            listView.SetBinding(ExtendedListView.ItemClickedProperty, "ItemSelected");

            var layoutContent = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Children =
                {
                    layoutHead,
                    new LineHorizontal(),
                    headerRow,
                    new LineHorizontal(),
                    listView,
                }
            };

            return layoutContent;
        }

        public override void PageRemoved()
        {
            base.PageRemoved();
            _vm.UnSubscribe();
        }

		#region Messaging
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Tells other subscribers that this page has appeared or disappeared; the messages
            // carry no parameter.
            MessagingCenter.Send(new NavigationMessage(), eNavigationMessage.SelectDeviceAppearing.ToString());
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Send(new NavigationMessage(), eNavigationMessage.SelectDeviceDisappearing.ToString());
        }

        protected override void SubscribeToMessages()
        {
            base.SubscribeToMessages();

            MessagingCenter.Subscribe<NavigationMessage>(
                this,
                eNavigationMessage.ShowHeatingConditionsOptimizationScreen.ToString(),
                obj =>
                {
                    // With a heat condition, the chosen RsItemModel opens RSIndividualMenuScreen;
                    // the as cast passes null for any other parameter type.
                    if (_heatCondition != null){
                        GoToRSIndividualMenu(obj.Parameter as RsItemModel);
                    }else{
                        // Without one, the page is popped without awaiting, and a thread-pool task
                        // sends DeviceSelected with the same parameter about one second later.
                        Navigation.PopAsync();
                        System.Threading.Tasks.Task.Run(async () =>
                            {
                                await System.Threading.Tasks.Task.Delay(1000);                                
                                MessagingCenter.Send(new NavigationMessage(){ Parameter = obj.Parameter }, eNavigationMessage.DeviceSelected.ToString());
                            }
                        );  
                    }
                }, null);

            MessagingCenter.Subscribe<NavigationMessage>(
                this,
                eNavigationMessage.ConfirmPopup.ToString(),
                navigationMessage =>
                {
                    ShowConfirmDisconnectDialog(navigationMessage);                   
                }, null);
        }

	    private void ShowConfirmDisconnectDialog(NavigationMessage obj)
	    {
	        // The only command supplied calls the sender's CallBack with null, and the popup is
	        // pushed without awaiting.
	        var popup = new ConfirmPopupPage(new BaseConfirmViewModel(null, obj.Message, string.Empty,
	            AppResources.YES, AppResources.NO, new Command(() =>
	            {
	                obj.CallBack(null);
	            }), null));
            Navigation.PushPopupAsync(popup);
	    }

        async void GoToRSIndividualMenu(RsItemModel selectedItem)
        {
            await Navigation.PushAsync(new RSIndividualMenuScreen(selectedItem));                                  
        }

        protected override void UnsubscribeFromMessages()
        {
            base.UnsubscribeFromMessages();

            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowHeatingConditionsOptimizationScreen.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ConfirmPopup.ToString());
        }
		#endregion
    }
}
