/*
 * A Xamarin.Forms page that lists heating conditions and routes edits, creation, deletion and
 * device selection through popups and screens. The layout binds by string path to a lazily created
 * SelectHeatConditionViewModel, and user actions reach that view model through bound commands. The
 * page then reacts to NavigationMessage broadcasts by opening the matching popup or screen.
 * Subscriptions are added in SubscribeToMessages and removed one for one in
 * UnsubscribeFromMessages. The page also broadcasts an appearing or disappearing message after
 * each of those steps, so other listeners know whether it is active.
 */
using Rg.Plugins.Popup.Extensions;
using System;
using Xamarin.Forms;
using WelmeBex.Views.Customs;
using WelmeBex.ViewModels;
using WelmeBex.ViewModels.Base;
using WelmeBex.Converter;
using WelmeBex.Views;
using WelmeBex.Localize.Resource;
using WelmeBex.Utils;
using ImageButton = WelmeBex.Views.Customs.ImageButton;

namespace WelmeBex.Views
{
    /// <summary>
    /// Page built on ScreenTemplate: it overrides ViewModel and ContentView to supply its data and
    /// layout, and hooks the base subscribe and unsubscribe steps to add its own message handlers.
    /// </summary>
    public class SelectEditHeatConditionScreen : ScreenTemplate
    {
        /// <summary>
        /// Fixed height of every list row; with a fixed height and RecycleElement caching, the list
        /// does not measure each cell.
        /// </summary>
        private const int MENU_ROW_HEIGHT = 110;

        /// <summary>
        /// Each holds the latest popup of its kind; the matching Open method replaces it with a new
        /// popup built for the chosen item.
        /// </summary>
        private RegularCompleteTimePopupPage _shutdownTimePopupPage;
        private HeatTemperatureLevelPopupPage _heatLevelPopupPage;
        private NickNamePopupPage _nickNamePopupPage;
        private TemplateViewModel _viewModel;

        /// <summary>
        /// When a device item is passed, it is handed to the view model up front; otherwise two
        /// header sections stay hidden until a DeviceSelected message arrives. Add New is hidden
        /// when the page is opened from the individual flow, and isShowAddNew is stored so the view
        /// model can decide whether to open the creation dialog.
        /// </summary>
        public SelectEditHeatConditionScreen(bool callFromIndividual = false, TopItemsModel selected = null, bool isShowAddNew = false)
        {
            // Only an RsItemModel is accepted here; any other TopItemsModel, like null, takes the
            // else branch and hides the header sections.
            if(selected != null && selected is RsItemModel)
            {
                (ViewModel as SelectHeatConditionViewModel).SetRsItemModel(selected, true);
            }
            else
            {
                // These sections come from the base template; DeviceSelected is the only handler
                // here that shows them again.
                headerTextSection2.IsVisible = false;
                headerTextSection3.IsVisible = false;
            }

            (ViewModel as SelectHeatConditionViewModel).IsAddNewVisible = !callFromIndividual;
			(ViewModel as SelectHeatConditionViewModel).IsShowNewDialog = isShowAddNew;
        }

        /// <summary>
        /// Every cast to SelectHeatConditionViewModel in this page relies on this getter, which
        /// creates that type once and returns the same instance afterwards.
        /// </summary>
        public override TemplateViewModel ViewModel
        {
            get { return _viewModel ?? (_viewModel = new SelectHeatConditionViewModel()); }
        }

        /// <summary>
        /// The base runs first, then the view model is told the page is showing so it can refresh
        /// its state.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            (ViewModel as SelectHeatConditionViewModel).ViewDidAppeare();
        }

        /// <summary>
        /// Builds a new view tree on each read: a header, a divider, the condition list, a no-data
        /// message and a loading indicator stacked vertically. Every binding path is resolved
        /// against the page's binding context.
        /// </summary>
        public override View ContentView
        {
            get
            {
                var lbHeader = new Label
                {
                    Style = (Style)Application.Current.Resources["LABEL_ROBOTO_MEDIUM_14_88"],
                    Margin = new Thickness(13, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Center
                };

                // The header text comes from the view model's language strings, so it follows the
                // current localisation.
                lbHeader.SetBinding(Label.TextProperty, "LanguageVM.Description");

                var lbHeadertextRight = new Label
                {
                    Style = (Style)Application.Current.Resources["LABEL_COLUMN_TITLE_STYLE"],
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = Color.FromHex("#03AAD6"),
                };

                var imgIconAdd = new Image
                {
                    WidthRequest = 9,
                    HeightRequest = 9,
                    Source = "icon_add.png",
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(5,0,0,0),
                };

                lbHeadertextRight.SetBinding(Label.TextProperty, "LanguageVM.AddNew");

                // The Add New link: text plus a small plus icon, pushed to the right edge of the
                // header.
                var headerRight = new SelectedStackView
                {
                    Spacing = 0,
                    Margin = new Thickness(0, 0, 15, 0),
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Orientation = StackOrientation.Horizontal,
                    Children = {
                       lbHeadertextRight,
                       imgIconAdd
                    },

                };

                // Enabled state, visibility and the tap command are all taken from the view model,
                // so this page holds no logic for when adding is allowed.
                headerRight.SetBinding(SelectedStackView.IsEnabledProperty, "IsAddNewEnable");
                headerRight.SetBinding(SelectedStackView.IsVisibleProperty, "IsAddNewVisible");
                headerRight.SetBinding(SelectedStackView.OnClickedProperty, "AddNewTapped");

                var headerText = new StackLayout
                {
                    Style = (Style)Application.Current.Resources["HEADER_ROW_STYLE_2"],
                    Children = {
                        lbHeader,
                        headerRight
                    },
                };

                // RecycleElement reuses cell views while scrolling, so every value a row shows
                // must come from a binding on the item and never from state set once on a view.
                var listView = new ExtendedListView(ListViewCachingStrategy.RecycleElement)
                {
                    RowHeight = MENU_ROW_HEIGHT,
                    BackgroundColor = Color.White,
                    Margin = new Thickness(13,10,13,0),
                    SeparatorColor = Color.White,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    ItemTemplate = new DataTemplate(() =>
                    {
                        // Tapping the title opens the nickname editor through the same command as
                        // the pencil icon beside it.
                        var lbTitle = new LabelButton
                        {
                            Style = (Style)Xamarin.Forms.Application.Current.Resources["LABEL_ROBOTO_MEDIUM_14_44"],
                            Margin = new Thickness(14, 20, 0, 0),
                            LineBreakMode = LineBreakMode.TailTruncation
                        };
                        // The title passes through StringDisplayConverter, configured with the
                        // same property name.
                        lbTitle.SetBinding(Label.TextProperty, "HeatTitle", converter: new StringDisplayConverter("HeatTitle"));
						lbTitle.SetBinding(LabelButton.OnClickedProperty, "EditNickNameTapped");

                        //──────────Edit name─────────────────────────────────
                        var imgEditName = new ImageButton
                        {
                            WidthRequest = 14,
                            HeightRequest = 14,
                            Source = "edit_icon.png",
                            HorizontalOptions = LayoutOptions.Start,
                            Margin = new Thickness(14, 15, 0, 0)
                        };

                        imgEditName.SetBinding(ImageButton.OnClickedProperty, "EditNickNameTapped");

                        // The left pane of a row: a plain tap selects the item, and a long press
                        // raises ItemLongClicked.
                        var stackName = new BorderStackView{
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.Fill,
                            Spacing = 0,
                            Children = {
                                lbTitle,
                                imgEditName
                            },
                            IsBorder = false,
                        };

                        // Taps on the title or the icon run their own EditNickNameTapped binding;
                        // this binding covers taps on the rest of the pane.
                        stackName.SetBinding(BorderStackView.OnClickedProperty, "ItemSelected");
                        // Long presses on this pane and on both right-hand panes all bind to the
                        // same ItemLongClicked command, so the row reacts the same way wherever it
                        // is held.
                        stackName.SetBinding(BorderStackView.OnLongClickedProperty, "ItemLongClicked");
                        //──────────Edit level─────────────────────────────────

                        var imgTemp = new ImageButton
                        {
                            WidthRequest = 16,
                            HeightRequest = 20,
                            Source = "icon_temp.png",
                            VerticalOptions = LayoutOptions.Center,
                            Margin = new Thickness(13,0,14,0)
                        };


                        // The bar is sized for HEAT_LEVEL_MAX_DISPLAY steps, filled left to right
                        // in orange. Its fill and the number beside it both bind to HeatLevel, so
                        // they always show the same value.
                        var levelBar = new LevelBar(WelmeBex.Bluetooth.WriteSettingCommandID.HEAT_LEVEL_MAX_DISPLAY, Color.FromHex("#F5A623"), 85, LevelBarOrder.LeftToRight)
                        {
                            Margin = new Thickness(0, 0, 9, 0),
                            HeightRequest = 13,
                            VerticalOptions = LayoutOptions.Center
                        };

                        //To fix problem on Android -> Can't disable touch
                        if (Utils.Utils.IsIOS)
                            levelBar.SetBinding(LevelBar.ItemClickProperty, "EditHeatLevelTapped");

                        // The bar is bound on both platforms. On Android only its own tap handler
                        // is skipped, and taps there are handled by the surrounding pane.
                        levelBar.SetBinding(LevelBar.LevelValueProperty, "HeatLevel");


                        var lbLevel = new Label
                        {
                            Style = (Style)Xamarin.Forms.Application.Current.Resources["LABEL_ROBOTO_REGULAR_14_88"],
                            VerticalOptions = LayoutOptions.Center,
                            TextColor = Color.FromHex("#064380")

                        };

                        lbLevel.SetBinding(Label.TextProperty, "HeatLevel");


                        // Top half of the right column: the temperature icon, the level bar and
                        // the level number. Tapping anywhere in it opens the heat level editor.
                        var editHeatCondition = new SelectedStackView
                        {
                            Orientation = StackOrientation.Horizontal,
                            WidthRequest = 160,
                            HeightRequest = 49,
                            Spacing = 0,
                            Children = {
                                imgTemp,
                                levelBar,
                                lbLevel
                            },
                            Selector = false
                        };

                        editHeatCondition.SetBinding(SelectedStackView.OnClickedProperty, "EditHeatLevelTapped");
                        editHeatCondition.SetBinding(SelectedStackView.OnLongClickedProperty, "ItemLongClicked");

                        //────────────Edit Time─────────────────────────────

                        var imgClock = new ImageButton
                        {
                            WidthRequest = 20,
                            HeightRequest = 20,
                            Source = "icon_clock.png",
                            Margin = new Thickness(13,0,10,0)
                        };



                        // Shows the item's completion time as the view model formats it; this page
                        // does no time formatting.
                        var lbTime = new Label
                        {
                            Style = (Style)Application.Current.Resources["LABEL_ROBOTO_REGULAR_16_44"],
                            VerticalOptions = LayoutOptions.Center
                        };

                        lbTime.SetBinding(Label.TextProperty, "RegularTimeComplete");


                        // Bottom half of the right column. Tapping it runs
                        // EditRegularCompleteTimeTapped, which leads to the shutdown-time popup.
                        var editShutdownTme = new SelectedStackView
                        {
                            Orientation = StackOrientation.Horizontal,
                            WidthRequest = 160,
                            HeightRequest = 50,
                            Spacing = 0,
                            Children = {
                                imgClock,
                                lbTime
                            },
                            Selector = false
                        };

                        editShutdownTme.SetBinding(SelectedStackView.OnClickedProperty, "EditRegularCompleteTimeTapped");
                        editShutdownTme.SetBinding(SelectedStackView.OnLongClickedProperty, "ItemLongClicked");

                        //────────────Edit condition─────────────────────────────
                        var stackRight = new StackLayout
                        {
                            VerticalOptions = LayoutOptions.Fill,
                            HorizontalOptions = LayoutOptions.End,
                            WidthRequest = 160,
                            Spacing = 0,
                            Children = {
                                editHeatCondition,
                                new LineHorizontal(),
                                editShutdownTme
                            }
                        };

                        // Grey row body: the name pane fills the remaining width, then a vertical
                        // rule and the right column.
                        var rowStackSender = new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            BackgroundColor = Color.FromHex("#F2F2F2"),
                            Spacing = 0,
                            Children = {
                                stackName,
                                new LineVertical(),
                                stackRight,
                            },
                        };

                        // A white 10-high strip under each row, so the grey rows appear as
                        // separate cards on the white list background.
                        var bottom = new StackLayout
                        {
                            BackgroundColor = Color.White,
                            HorizontalOptions = LayoutOptions.Fill,
                            HeightRequest = 10
                        };

                        var root = new StackLayout
                        {
                            Spacing = 0,
                            Children = {
                                rowStackSender,
                                bottom
                            },
                        };

                        return new ViewCell { View = root };
                        
                    })
                };

                // The list shows the view model's HeatConditions collection and is visible only
                // while ShowData is true.
                listView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "HeatConditions", mode: BindingMode.TwoWay);
                listView.SetBinding(VisualElement.IsVisibleProperty, "ShowData");

                var lbNodata = new Label
                {
                    Style = (Style)Application.Current.Resources["LABEL_ROBOTO_MEDIUM_16_44"],
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };

                lbNodata.SetBinding(Label.TextProperty, "LanguageVM.NoData");
                // The label and its holder share the ShowMessageNoData flag; the holder keeps the
                // label centred in the remaining space.
                lbNodata.SetBinding(VisualElement.IsVisibleProperty, "ShowMessageNoData");

                var lb = new StackLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children = { lbNodata }
                };

                lb.SetBinding(VisualElement.IsVisibleProperty, "ShowMessageNoData");


                // On Android the spinner's rotation is not bound (see the comment below). The
                // holder is still shown and hidden by ShowLoading on both platforms.
                var loadingView = new LoadingView
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                };

                //To fix problem on Android -> Loading Not called ExecuteRotation when SetBinding twice
                if (Utils.Utils.IsIOS)
                    loadingView.SetBinding(LoadingView.ExecuteRotationProperty, "ShowLoading");

                var loadingHolder = new StackLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children = { loadingView }
                };

                loadingHolder.SetBinding(VisualElement.IsVisibleProperty, "ShowLoading");


                // The order sets the stacking: the header and divider always show, while the list,
                // the no-data message and the loader share the remaining space, depending on which
                // visibility flags are true.
                var rootStack = new StackLayout
                {
                    BackgroundColor = Color.White,
                    Spacing = 0,
                    VerticalOptions = LayoutOptions.FillAndExpand,

                    Children = {

                        headerText,
                        new LineHorizontal(),
                        listView,
                        lb,
                        loadingHolder
                    }
                };

                return rootStack;
            }
        }



        /// <summary>
        /// Adds one handler per NavigationMessage key, nine in all, each removed again in
        /// UnsubscribeFromMessages. Handlers that cast Parameter expect a HeatingConditionItem (or
        /// an RsItemModel for DeviceSelected); the cast throws if the sender puts anything else
        /// there.
        /// </summary>
        protected override void SubscribeToMessages()
        {
            // The base step runs first, and this page's subscriptions are added after it.
            base.SubscribeToMessages();

            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowShutdownTimePopup.ToString(), (obj) =>
            {
                OpenShutdownTimePopup((HeatingConditionItem)obj.Parameter);
            });

            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowCreateHeatingConditionDialog.ToString(), (obj) =>
            {
                ShowCreatHeatingConditionPopup((HeatingConditionItem)obj.Parameter);
            });

            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowCreateHeatingCondition.ToString(), (obj) =>
            {
                // The whole message is passed on, so the chosen option can later open the popup
                // with that message's Parameter.
                ShowSelectCreationMethod(obj);

            });
 
            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowHeatLevelPopup.ToString(), (obj) =>
            {
                OpenHeatLevelPopup((HeatingConditionItem)obj.Parameter);
            }); 


            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowNickNamePopup.ToString(), (obj) =>
            {
                OpenNickNamePopup((HeatingConditionItem)obj.Parameter);
            });

            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.DeleteHeatCondition.ToString(), (obj) =>
            {
                // The message is kept whole because its CallBack is what gets invoked when the
                // user confirms.
                ShowConfirmDialog(obj);
            });


            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowAlertDialog.ToString(), (obj) =>
            {
                // The dialog is pushed on the main thread, so this message may be sent from any
                // thread.
                Device.BeginInvokeOnMainThread(() => ShowAlertDialog(obj.Flag));
            });


            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowSelectDevice.ToString(), (obj) =>
            {
                OpenSelectDevice();

            });

            // A device picked on the select-device screen arrives here. The header sections become
            // visible, the device is given to the view model, and then the view model refreshes
            // for it; keep this order.
            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.DeviceSelected.ToString(), (obj) =>
            {

                headerTextSection2.IsVisible = true;
                headerTextSection3.IsVisible = true;

                (ViewModel as SelectHeatConditionViewModel).SetRsItemModel((RsItemModel)obj.Parameter, true);
                (ViewModel as SelectHeatConditionViewModel).UpdateDevice();

            });

            // Sent only after all handlers are registered, so a listener that replies to this
            // notice can already reach this page.
            MessagingCenter.Send(new NavigationMessage(), eNavigationMessage.CreateHeatingConditionAppearing.ToString());
        }
        /// <summary>
        /// Offers two choices. The first goes to the create screen, and the second opens the
        /// creation popup for the message's item. Each command checks IsEventValid first and does
        /// nothing if it returns false.
        /// </summary>
        private async void ShowSelectCreationMethod(NavigationMessage obj)
        {
            var vm = new BaseConfirmViewModel(null, AppResources.RS_INDIVIDUAL_PURPOSE_MENU_SELECT_CREATION_METHOD, null, AppResources.RS_INDIVIDUAL_PURPOSE_MENU_GO_TO_CREATE_HEAT_CONDITION, AppResources.RS_INDIVIDUAL_PURPOSE_MENU_GO_TO_SELECT_EDIT_HEAT_CONDITION,
               new Command(() => { if (IsEventValid()) GoToCreateHeatingCondition(); }),
               new Command(() => { if(IsEventValid()) ShowCreatHeatingConditionPopup((HeatingConditionItem)obj.Parameter); }));
                                
            await Navigation.PushPopupAsync(new SelectCreationMethodPopupPage(vm), true);
        }
        /// <summary>
        /// A full screen is pushed, not a popup, so this page stays on the navigation stack beneath
        /// it.
        /// </summary>
        private async void GoToCreateHeatingCondition()
        {
            await Navigation.PushAsync(new CreateHeatingConditionScreen());
        }
        /// <summary>
        /// Success shows a done icon with the success text and no title, while failure shows an
        /// error icon with the warning title and text. Either way, the only button (Close) runs an
        /// empty command.
        /// </summary>
        private async void ShowAlertDialog(bool isSuccess)
        {
            var vm = new BaseConfirmViewModel(
                isSuccess ? "icon_done2.png" : "icon_error.png",
                isSuccess ? null : AppResources.SELECT_EDIT_HEAT_CONDITION_WARNING_TITLE,
                isSuccess ? AppResources.SELECT_EDIT_HEAT_CONDITION_SUCCESS_MESSSAGE : AppResources.SELECT_EDIT_HEAT_CONDITION_WARNING_MESSAGE,
                AppResources.CLOSE, null, new Command(() => { return; }), null);

            // Closing this popup calls CloseThis, so after either outcome the page pops itself off
            // the navigation stack.
            await Navigation.PushPopupAsync(new ConfirmPopupPage(vm)
            {
                DidPopupClosed = new ConfirmPopupPage.PopupClosing(CloseThis)
            }, true);
        }

        /// <summary>
        /// async void: an exception from PopAsync cannot reach the caller, and the popup-closed
        /// delegate does not wait for the pop to finish.
        /// </summary>
        private async void CloseThis()
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Asks for confirmation before a delete. Yes invokes the message's CallBack with true, and
        /// Cancel has no command, so the sender hears nothing on cancel.
        /// </summary>
        private async void ShowConfirmDialog(NavigationMessage msg)
        {
            var vm = new BaseConfirmViewModel("icon_error.png",
                AppResources.SELECT_EDIT_HEAT_CONDITION_CONFIRM_MESSAGE,
                string.Empty, AppResources.YES, AppResources.CANCEL, new Command((obj) =>
                {
                    // A message without a CallBack still shows the dialog, but confirming it then
                    // has no effect.
                    if (msg.CallBack != null)
                        msg.CallBack.Invoke(true);
                }), null);

            await Navigation.PushPopupAsync(new ConfirmPopupPage(vm), true);
        }



        /// <summary>
        /// Removes the same nine keys that SubscribeToMessages adds; a key missing here would leave
        /// this page handling messages after it stops being active.
        /// </summary>
        protected override void UnsubscribeFromMessages()
        {
            base.UnsubscribeFromMessages();
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowCreateHeatingConditionDialog.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowShutdownTimePopup.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowHeatLevelPopup.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowNickNamePopup.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.DeleteHeatCondition.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowAlertDialog.ToString());

            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowSelectDevice.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.DeviceSelected.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowCreateHeatingCondition.ToString());
            // Sent after unsubscribing, so a reply to this notice can no longer reach this page's
            // handlers.
            MessagingCenter.Send(new NavigationMessage(), eNavigationMessage.CreateHeatingConditionDisappearing.ToString());
        }

        /// <summary>
        /// Passes null to SelectDeviceScreen. The result comes back later as a DeviceSelected
        /// message handled above.
        /// </summary>
        private async void OpenSelectDevice()
        {
            await Navigation.PushAsync(new SelectDeviceScreen(null));
        }
        private async void ShowCreatHeatingConditionPopup(HeatingConditionItem model)
        {
            await Navigation.PushPopupAsync(new CreatHeatingConditionPopupPage(model), true);
        }

        /// <summary>
        /// The three Open methods build a new popup for the given item each time, keep it in its
        /// field and push it with animation.
        /// </summary>
        private async void OpenNickNamePopup(HeatingConditionItem model)
        {
            _nickNamePopupPage = new NickNamePopupPage(model);
            await Navigation.PushPopupAsync(_nickNamePopupPage, true);
        }

        private async void OpenHeatLevelPopup(HeatingConditionItem model)
        {
            _heatLevelPopupPage = new HeatTemperatureLevelPopupPage(model);
            await Navigation.PushPopupAsync(_heatLevelPopupPage, true);
        }

        private async void OpenShutdownTimePopup(HeatingConditionItem model)
        {
            _shutdownTimePopupPage = new RegularCompleteTimePopupPage(model);
            await Navigation.PushPopupAsync(_shutdownTimePopupPage, true);
        }
    }
}
