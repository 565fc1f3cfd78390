/*
 * Builds a tabbed top page: a horizontally paged content view with a translucent tab strip drawn
 * over it, both bound to the view model's ListPages and SelectedTabIndex. Navigation requests
 * arrive as MessagingCenter messages and are handled by pushing a screen or a confirm popup whose
 * commands invoke the message's CallBack. Appearing and disappearing are forwarded to the tab
 * pages so only the selected one is told it is visible. The update-app and require-location
 * subscriptions are one-shot, and the location one is re-armed after its popup is confirmed or
 * hidden.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;
using WelmeBex.ViewModels;
using WelmeBex.ViewModels.Base;
using WelmeBex.Views.Base;

namespace WelmeBex.Views
{
  public class TopScreen : BaseContentPage
  {
    /// <summary>
    /// Assigned by RenderTabsButton whenever PageContent is read; HanldeTabViewScrolled
    /// dereferences it, so the page content must have been built before any scroll callback
    /// arrives.
    /// </summary>
    private Customs.ExtendedScrollView tabButtons;
    /// <summary>
    /// The single view model behind both tab views, whose bindings read ListPages, SelectedTabIndex
    /// and TabClicked; it is also returned as ContentViewModel.
    /// </summary>
    TopViewModel _topViewModel = new TopViewModel();

    /// <summary>
    /// Holds the last location popup shown so HideRequireLocation can remove it; it stays set after
    /// removal.
    /// </summary>
    private ConfirmPopupPage _requestLocationPopup;

    /// <summary>
    /// DisplayTypeScreen is set first so that view models created later, such as
    /// EditSerialNumberViewModel, receive it. In update-serial-number mode the view model is
    /// switched into that mode and the app version check is skipped; otherwise only the version
    /// check runs.
    /// </summary>
    public TopScreen(bool updateSerialNoMode = false, DisplayType type = DisplayType.Normal)
    {
      _topViewModel.DisplayTypeScreen = type;

      if (updateSerialNoMode)
      {
        _topViewModel.SetUpdateSerialNoMode(updateSerialNoMode);
      }
      else
      {
        _topViewModel.CheckAppVersion();
      }

      InitUI();
    }

    protected override void OnAppearing()
    {
      base.OnAppearing();

      // Broadcasts that the top screen is visible to any TopScreenAppearing subscriber.
      MessagingCenter.Send<NavigationMessage>(
      new NavigationMessage(), eNavigationMessage.TopScreenAppearing.ToString());

      if (_topViewModel.ListPages != null)
      {
        // Example: with three pages and SelectedTabIndex 1, page 1 gets ViewAppearing while pages
        // 0 and 2 get ViewDidDisappearing, so each hidden tab is told it is not shown.
        for (int i = 0; i < _topViewModel.ListPages.Count; i++)
        {
          if (i == _topViewModel.SelectedTabIndex)
          {
            _topViewModel.ListPages[i].ViewAppearing();
          }
          else
          {
            _topViewModel.ListPages[i].ViewDidDisappearing();
          }
        }
      }
    }

    protected override void OnDisappearing()
    {
      base.OnDisappearing();

      if (_topViewModel.ListPages != null)
      {
        // When the whole screen leaves, every tab page is told it disappeared, including the
        // selected one.
        foreach (var page in _topViewModel.ListPages)
        {
          page.ViewDidDisappearing();
        }
      }
    }

    protected override void SubscribeToMessages()
    {
      base.SubscribeToMessages();

      MessagingCenter.Subscribe<NavigationMessage>(
          this,
          eNavigationMessage.ShowRSIndividualPurposeMenu.ToString(),
          (navigationMessage) =>
          {
            ShowRsDetailScreen();
          });

      MessagingCenter.Subscribe<NavigationMessage>(
      this,
      eNavigationMessage.ShowCreateHeatingCondition.ToString(),
      (navigationMessage) =>
      {
        ShowHeatingConditionScreen();
      });

      MessagingCenter.Subscribe<NavigationMessage>(
          this,
          eNavigationMessage.ShowUpdateFirmware.ToString(),
          (navigationMessage) =>
          {
            // A firmware update needs the tab model, so a message without a TopViewTabModel
            // parameter is ignored.
            if (navigationMessage != null
            && navigationMessage.Parameter != null
            && navigationMessage.Parameter is TopViewTabModel)
            {
              ShowFirmwareUpdateScreen((TopViewTabModel)navigationMessage.Parameter);
            }

          });

      MessagingCenter.Subscribe<NavigationMessage>(
          this,
          eNavigationMessage.ShowRSTutorial.ToString(),
          (navigationMessage) =>
          {
            ShowRsTurtorialScreen();
          });
      MessagingCenter.Subscribe<NavigationMessage>(
      this,
      eNavigationMessage.EditDeviceNickname.ToString(),
      (navigationMessage) =>
      {
        // The parameter must be an InputPopupViewModel; the direct cast throws
        // InvalidCastException for any other type.
        Navigation.PushPopupAsync(new InputPopupPage((InputPopupViewModel)navigationMessage.Parameter, eNavigationMessage.TopScreen, false, false), true);
      });

      MessagingCenter.Subscribe<NavigationMessage>(
          this,
          eNavigationMessage.ShowRSIndividualMenu.ToString(),
          (navigationMessage) =>
          {
            // Dispatch depends on the item type. When Flag is true, the device's menu screen opens
            // directly; when it is false, the user is first asked to confirm connecting.
            if (navigationMessage.Parameter is RsItemModel)
            {
              var item = (RsItemModel)navigationMessage.Parameter;
              if (navigationMessage.Flag)
              {
                ShowRSIndividualMenuScreen(item);
              }
              else
              {
                ShowConfirmConnectDevice(navigationMessage, item);
              }
            }
            else if (navigationMessage.Parameter is FsItemModel)
            {
              var item = (FsItemModel)navigationMessage.Parameter;
              if (navigationMessage.Flag)
              {
                ShowFSIndividualMenuScreen(item);
              }
              else
              {
                ShowConfirmConnectDevice(navigationMessage, item);
              }
            }
            else
            {
              // Any parameter that is neither RsItemModel nor FsItemModel falls through to this
              // cast, which throws for a type other than CtItemModel.
              var item = (CtItemModel)navigationMessage.Parameter;
              if (navigationMessage.Flag)
              {
                ShowCTIndividualMenuScreen(item);
              }
              else
              {
                ShowConfirmConnectDevice(navigationMessage, item);
              }
            }
          });

      MessagingCenter.Subscribe<NavigationMessage>(
          this,
          eNavigationMessage.ShowUpdateSerialNo.ToString(),
          (navigationMessage) =>
          {
            // Only RS and CT items with Flag set open the serial number popup; FS items, and any
            // message with Flag false, do nothing.
            var item = (TopItemsModel)navigationMessage.Parameter;

            if (navigationMessage.Flag)
            {
              if (item is RsItemModel || item is CtItemModel)
              {
                ShowUpdateSerialNoPopup(item);
              }
            }
          });

      MessagingCenter.Subscribe<NavigationMessage>(
          this,
          eNavigationMessage.ConfirmPopup.ToString(),
          (navigationMessage) =>
          {
            ShowConfirmDisconnectDialog(navigationMessage);
          });

      MessagingCenter.Subscribe<NavigationMessage>(
        this,
        eNavigationMessage.UpdateAppVersion.ToString(),
        navigationMessage =>
        {
          // Unsubscribing before showing the popup makes the prompt one-shot: later
          // UpdateAppVersion messages show nothing until this key is subscribed again.
          MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.UpdateAppVersion.ToString());
          ShowConfirmUpdateApp(navigationMessage);
        }
      );

      // Closes the location popup if one was ever shown, and re-arms the RequireLocation
      // subscription.
      MessagingCenter.Subscribe<NavigationMessage>(this,
       eNavigationMessage.UnRequireLocation.ToString(),
       navigationMessage => HideRequireLocation()
      );

      // Arms the one-shot RequireLocation handler; ShowRequireLoaction and HideRequireLocation arm
      // it again.
      SubscribeRequireLoaction();
    }


    /// <summary>
    /// Shows the confirm update app.
    /// </summary>
    /// <param name="obj">Object.</param>
    private void ShowConfirmUpdateApp(NavigationMessage obj)
    {
      // The one command given invokes the sender's CallBack with null, so a message carrying a
      // null CallBack throws when that command runs.
      var confirmPopupPage =
        new ConfirmPopupPage(
        new BaseConfirmViewModel(null,
          Localize.Resource.AppResources.TOP_SCREEN_CONFIRM_UPDATE_APP,
          "",
          Localize.Resource.AppResources.YES,
          Localize.Resource.AppResources.NO,
          new Command(() =>
            {
              obj.CallBack.Invoke(null);
            })));

      Navigation.PushPopupAsync(confirmPopupPage, true);
    }

    private void ShowRequireLoaction(NavigationMessage obj)
    {
      // Only one button label is supplied, with null in the second slot. Confirming invokes the
      // sender's CallBack and then re-arms RequireLocation, which its handler removed before
      // opening this popup.
      var confirmViewModel =
        new BaseConfirmViewModel(null,
          Localize.Resource.AppResources.TOP_SCREEN_REQUIRE_LOCATION_SERVICE,
          "",
          Localize.Resource.AppResources.YES,
          null,
          new Command(() =>
          {
            obj.CallBack.Invoke(null);
            SubscribeRequireLoaction();
          }));

      // TapOutSideToClose and IsBack are turned off on this popup, and it is stored in the field
      // so an UnRequireLocation message can remove it.
      _requestLocationPopup =
        new ConfirmPopupPage(confirmViewModel) { TapOutSideToClose = false, IsBack = false };

      Navigation.PushPopupAsync(_requestLocationPopup, true);

    }

    private void HideRequireLocation()
    {
      if (_requestLocationPopup != null)
      {
        Navigation.RemovePopupPageAsync(_requestLocationPopup);
        SubscribeRequireLoaction();
      }
    }

    private void SubscribeRequireLoaction()
    {
      // The handler unsubscribes itself before showing the popup, so repeated RequireLocation
      // messages cannot stack several popups while one is pending.
      MessagingCenter.Subscribe<NavigationMessage>(this,
       eNavigationMessage.RequireLocation.ToString(),
       (navigationMessage) => {
         MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.RequireLocation.ToString());
         ShowRequireLoaction(navigationMessage);
       }
      );
    }

    /// <summary>
    /// The open serial number popup, or null once CloseUpdateSerialNumberDialog has run.
    /// </summary>
    EditSerialNumberPopupPage updateSerialNumberDialog;

    private void ShowUpdateSerialNoPopup(TopItemsModel item)
    { 
      var viewModel = new EditSerialNumberViewModel(item, _topViewModel.DisplayTypeScreen);
      // A true result means the item list changed. ListPages[0] is refreshed for RS items and
      // ListPages[1] for CT items, so at least two pages must exist. The popup closes whatever the
      // result.
      viewModel.DidFinishInput += (obj) =>
      {
        if (obj)
        {
          if (item is RsItemModel)
          {
            _topViewModel.ListPages[0].DidItemListChange.Invoke();
          }
          else if (item is CtItemModel)
          {
            _topViewModel.ListPages[1].DidItemListChange.Invoke();
          }
        }
        CloseUpdateSerialNumberDialog();
      };

      // The result of the electrical serial update is reported in a separate confirm popup.
      viewModel.DidComfirm += (isSucces, mess) =>
      {
        ShowElectricalConfirm(isSucces, mess); 
      };

      updateSerialNumberDialog = new EditSerialNumberPopupPage(viewModel, eNavigationMessage.AppSetting);

      Navigation.PushPopupAsync(updateSerialNumberDialog, true);
    }

    void CloseUpdateSerialNumberDialog()
    {
      if (updateSerialNumberDialog != null)
      {
        Navigation.RemovePopupPageAsync(updateSerialNumberDialog);
      }
      // The field is cleared even when it is already null, so calling this again does nothing.
      updateSerialNumberDialog = null;
    }

    ConfirmPopupPage electricalConfirmDialog;

    void ShowElectricalConfirm(bool isSucces, string mess)
    {
      // Example: a failure with mess "timeout" shows the failure text, a space, then "timeout"; on
      // success, mess is ignored.
      var confirmPopupMsg = isSucces
        ? Localize.Resource.AppResources.UPDATE_SERIAL_ELECTRICEL_SUCCESS
        : Localize.Resource.AppResources.UPDATE_SERIAL_ELECTRICEL_FAILURE + " " + mess;

      var vm = new BaseConfirmViewModel
      (null,
        confirmPopupMsg,
        "",
        Localize.Resource.AppResources.OK,
        null,
        new Command(() =>
          {
            CloseElectricalConfirmDialog();
          }));
      // The popup is created and pushed through BeginInvokeOnMainThread, so the thread raising
      // DidComfirm does not matter.
      Device.BeginInvokeOnMainThread(() =>
        {
          electricalConfirmDialog = new ConfirmPopupPage(vm) { TapOutSideToClose = false, IsBack = false };
          Navigation.PushPopupAsync(electricalConfirmDialog, true);
        });
    }

    /// <summary>
    /// The OK command of the electrical result popup calls this; clearing the field makes repeat
    /// calls harmless.
    /// </summary>
    void CloseElectricalConfirmDialog()
    {
      if (electricalConfirmDialog != null)
      {
        Navigation.RemovePopupPageAsync(electricalConfirmDialog);
      }
      electricalConfirmDialog = null;
    }

    /// <summary>
    /// The message supplies the question text. The single command invokes the message's CallBack
    /// with null.
    /// </summary>
    private void ShowConfirmDisconnectDialog(NavigationMessage obj)
    {
      var confirmPopupPage = new ConfirmPopupPage(

        new BaseConfirmViewModel(null,
                                 obj.Message,
                                 "",
                                 Localize.Resource.AppResources.YES,
                                 Localize.Resource.AppResources.NO,

                                 new Command(() =>
                                             {
                                               obj.CallBack.Invoke(null);
                                             })));
      Navigation.PushPopupAsync(confirmPopupPage, true);
    }

    /// <summary>
    /// Removes the navigation subscriptions by key, including RequireLocation whether or not it is
    /// currently armed.
    /// </summary>
    protected override void UnsubscribeFromMessages()
    {
      base.UnsubscribeFromMessages();

      MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowRSIndividualPurposeMenu.ToString());
      MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowCreateHeatingCondition.ToString());
      MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowUpdateFirmware.ToString());
      MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowRSTutorial.ToString());
      MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowRSIndividualMenu.ToString());
      MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.EditDeviceNickname.ToString());
      MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ConfirmPopup.ToString());
      MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowUpdateSerialNo.ToString());

      MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.UpdateAppVersion.ToString());
      MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.RequireLocation.ToString());

    }

    #region Private Methods

    private void InitUI()
    {
      Title = string.Empty;
    }
    #endregion
    protected override ScreenViewModel ContentViewModel => _topViewModel;

    #region Override Methods
    /// <summary>
    /// A new layout is built on each read. The tab content is added first and fills the page; the
    /// tab strip is added after it, so it draws on top.
    /// </summary>
    protected override View PageContent
    {
      get
      {
        var content = new AbsoluteLayout() { Style = (Style)Application.Current.Resources["ABSOLUTE_LAYOUT_LAYOUT_STYLE"] };
        content.Children.Add(RenderTabContent());
        content.Children.Add(RenderTabsButton());

        return content;
      }
    }

    private View RenderTabsButton()
    {
      // Reassigned on every build, so HanldeTabViewScrolled always targets the most recently built
      // strip.
      tabButtons =
        new Customs.ExtendedScrollView()
      {
        PagingEnable = false,
        Orientation = ScrollOrientation.Horizontal,
        ItemTemplate = GetTabButtonTemplate()
      };

      tabButtons.SetBinding(Customs.ExtendedScrollView.ItemsSourceProperty, "ListPages");
      tabButtons.SeparatorWidth = 0;
      // Each tab button is half the screen width, so two tabs fill the strip; for example, a
      // 360-wide screen gives 180 per tab.
      tabButtons.TabWidth = ScreenSize[0] / 2;
      tabButtons.SetBinding(Customs.ExtendedScrollView.ItemClickProperty, "TabClicked");
      // Tapping a tab runs TabClicked, and SelectedTabIndex is shared with the content view, so
      // both views track the same selection.
      tabButtons.SetBinding(Customs.ExtendedScrollView.SelectedIndexProperty, "SelectedTabIndex");
      AbsoluteLayout.SetLayoutBounds(tabButtons, new Xamarin.Forms.Rectangle(0, 0, 1, 1));
      AbsoluteLayout.SetLayoutFlags(tabButtons, AbsoluteLayoutFlags.All);

      var tabButtonCont = new AbsoluteLayout() { Style = (Style)Application.Current.Resources["ABSOLUTE_LAYOUT_LAYOUT_STYLE"], BackgroundColor = Color.FromHex("#064380"), Opacity = 0.8 };
      tabButtonCont.Children.Add(tabButtons);
      // The strip sits 95 units from the top, spans the full width and is 48 high; only the width
      // is proportional, so x, y and height are absolute.
      AbsoluteLayout.SetLayoutBounds(tabButtonCont, new Xamarin.Forms.Rectangle(0, 95, 1, 48));
      AbsoluteLayout.SetLayoutFlags(tabButtonCont, AbsoluteLayoutFlags.WidthProportional);

      return tabButtonCont;
    }

    private DataTemplate GetTabButtonTemplate()
    {
      return new DataTemplate(() =>
      {
        var tabLabel = new Label();
        tabLabel.SetBinding(Label.TextProperty, "TabName");
        tabLabel.LineBreakMode = LineBreakMode.TailTruncation;
        tabLabel.Style = (Style)Application.Current.Resources["LEFT_TRANSPARENT_LABEL_STYLE"];
        // Screens narrower than 400 units get 12-point labels: a 360-wide screen gets 12, while
        // 414 gets 14.
        if (ScreenSize[0] < 400.0)
        {
          tabLabel.FontSize = 12.0;
        }
        else
        {
          tabLabel.FontSize = 14.0;
        }
        // The label's opacity comes from each tab model's ViewOffset.
        tabLabel.SetBinding(VisualElement.OpacityProperty, "ViewOffset");
        tabLabel.TextColor = Color.FromHex("#ffffff");
        tabLabel.FontAttributes = FontAttributes.Bold;
        tabLabel.HorizontalTextAlignment = TextAlignment.Center;

        // The label's absolute width, ScreenSize[0] / 2, matches TabWidth; its height is 50.
        AbsoluteLayout.SetLayoutBounds(tabLabel, new Xamarin.Forms.Rectangle(0, 0, ScreenSize[0] / 2, 50.0));
        AbsoluteLayout.SetLayoutFlags(tabLabel, AbsoluteLayoutFlags.None);

        var dot = new BoxView() { BackgroundColor = Color.FromHex("#ffffff") };
        dot.SetBinding(VisualElement.IsVisibleProperty, "IsSelected");
        // The selection bar is a 3-unit strip at y 47 spanning the cell width, and it is visible
        // only while the tab's IsSelected is true.
        AbsoluteLayout.SetLayoutBounds(dot, new Xamarin.Forms.Rectangle(0, 47, 1, 3));
        AbsoluteLayout.SetLayoutFlags(dot, AbsoluteLayoutFlags.WidthProportional);

        // An empty full-size BoxView is added first, so it lies beneath the dot and the label.
        var hoverLayer = new BoxView();

        AbsoluteLayout.SetLayoutBounds(hoverLayer, new Xamarin.Forms.Rectangle(0, 0, 1, 1));
        AbsoluteLayout.SetLayoutFlags(hoverLayer, AbsoluteLayoutFlags.All);

        var layout = new AbsoluteLayout();
        layout.Children.Add(hoverLayer);
        layout.Children.Add(dot);
        layout.Children.Add(tabLabel);

        layout.HeightRequest = 100;

        return new ViewCell { View = layout };
      });
    }

    private View RenderTabContent()
    {
      // DidScrollHandle routes content scrolling into HanldeTabViewScrolled, which keeps the tab
      // strip in step.
      var tabView = new Customs.TopPageView() { Orientation = ScrollOrientation.Horizontal, InputTransparent = false, DidScrollHandle = HanldeTabViewScrolled, BackgroundColor = Color.White };
      tabView.SetBinding(Customs.TopPageView.ItemsSourceProperty, "ListPages");
      tabView.SetBinding(Customs.TopPageView.SelectedIndexProperty, "SelectedTabIndex");

      tabView.VerticalOptions = LayoutOptions.FillAndExpand;
      AbsoluteLayout.SetLayoutBounds(tabView, new Xamarin.Forms.Rectangle(0, 0, 1, 1));
      AbsoluteLayout.SetLayoutFlags(tabView, AbsoluteLayoutFlags.All);

      return tabView;
    }

    /// <summary>
    /// Each scroll step is forwarded to the tab strip. If the strip has no DidReceiveScrollRequest
    /// handler, nothing else happens either, including the TabClicked execution.
    /// </summary>
    void HanldeTabViewScrolled(int currentTabIndex, float scrolledOffset, bool isScrollToLeft)
    {
      if (tabButtons.DidReceiveScrollRequest != null)
      {
        tabButtons.DidReceiveScrollRequest(currentTabIndex, scrolledOffset, isScrollToLeft);

        // An offset of exactly zero counts as resting on a page. For example, settling on index 1
        // executes TabClicked with Index 1, the same path a tap on that tab takes. TabClicked must
        // be a Command, or the cast throws.
        if (_topViewModel.TabClicked != null && scrolledOffset == 0)
        {
          ((Command)_topViewModel.TabClicked).Execute(new Customs.ScrollItemArgs() { Index = currentTabIndex });
        }
      }
    }
    #endregion

    #region methods
    /// <summary>
    /// Each push below awaits navigation inside an async void method, so its caller returns before
    /// the screen is shown.
    /// </summary>
    private async void ShowRsTurtorialScreen()
    {
      await Navigation.PushAsync(new RSTutorialScreen());
    }

    private async void ShowFirmwareUpdateScreen(TopViewTabModel tabModel)
    {
      await Navigation.PushAsync(new UpdateFirmwareScreen(tabModel));
    }

    private async void ShowHeatingConditionScreen()
    {
      // Opens the heating condition selection screen, with false, null and false passed to its
      // constructor.
      await Navigation.PushAsync(new SelectEditHeatConditionScreen(false, null, false));
    }

    private async void ShowRsDetailScreen()
    {
      await Navigation.PushAsync(new RSIndividualPurposeMenuScreen());
    }

    /// <summary>
    /// Two commands are passed. The first invokes the sender's CallBack with null. The second opens
    /// the menu screen matching the item's type; an item of none of the three types does nothing.
    /// </summary>
    private void ShowConfirmConnectDevice(NavigationMessage msg, TopItemsModel item)
    {
      var confirmPopupPage = new ConfirmPopupPage(
        new BaseConfirmViewModel(null,
                          Localize.Resource.AppResources.TOP_SCREEN_CONFIRM_CONNECT_DEVICE,
                          "",
                          Localize.Resource.AppResources.YES,
                          Localize.Resource.AppResources.NO,
                          new Command(() =>
                                      {
                                        msg.CallBack.Invoke(null);
                                      }),
                          new Command(() =>
                                      {
                                        if (item is RsItemModel)
                                        {
                                          ShowRSIndividualMenuScreen((RsItemModel)item);
                                        }
                                        else if (item is FsItemModel)
                                        {
                                          ShowFSIndividualMenuScreen((FsItemModel)item);
                                        }
                                        else if (item is CtItemModel)
                                        {
                                          ShowCTIndividualMenuScreen((CtItemModel)item);
                                        }
                                      })));
      Navigation.PushPopupAsync(confirmPopupPage, true);
    }
    /// <summary>
    /// Pushes the RS menu screen for the item; the FS and CT variants below follow the same
    /// pattern.
    /// </summary>
    private async Task ShowRSIndividualMenuScreen(RsItemModel item)
    {
      var rSIndividualMenuScreen = new RSIndividualMenuScreen(item);
      await Navigation.PushAsync(rSIndividualMenuScreen);
    }

    private async Task ShowFSIndividualMenuScreen(FsItemModel item)
    {
      var fSIndividualMenuScreen = new FSIndividualMenuScreen(item);
      await Navigation.PushAsync(fSIndividualMenuScreen);
    }

    private async Task ShowCTIndividualMenuScreen(CtItemModel item)
    {
      var cTIndividualMenuScreen = new CTIndividualMenuScreen(item);
      await Navigation.PushAsync(cTIndividualMenuScreen);
    }
    #endregion
  }
}
