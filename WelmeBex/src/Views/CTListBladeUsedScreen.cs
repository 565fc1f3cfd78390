/*
 * Builds a screen that shows a 4 by 4 grid of numbered cells, each holding High, Middle and Low
 * values bound from `CTListBladeUsedViewModel`, beside a column of row titles, under a header row
 * with a title and a reset button, plus a refresh button in the page header. The constructor
 * creates the view model lazily through the `ViewModel` getter and seeds it with the item and
 * height position. The layout itself is built on the first read of `ContentView`. A loading view
 * and the content swap visibility through the `IsShowLoadingView` and `IsShowContentView`
 * bindings, and on iOS also through a `DidLoadContent` callback set in `OnAppearing` and cleared
 * in `OnDisappearing`. The screen opens a confirm popup when the `ShowCTListPopupConfirm` message
 * arrives and announces its own appearing and disappearing with messages.
 */
using WelmeBex.Converter;
using WelmeBex.Localize.Resource;
using WelmeBex.Utils;
using WelmeBex.ViewModels;
using WelmeBex.ViewModels.Base;
using Rg.Plugins.Popup.Extensions;
using System;

using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Internals;
using static WelmeBex.Utils.Constants;
using AbsoluteLayout = Xamarin.Forms.AbsoluteLayout;
using Image = Xamarin.Forms.Image;
using ImageButton = WelmeBex.Views.Customs.ImageButton;

namespace WelmeBex.Views
{
  public class CTListBladeUsedScreen : ScreenTemplate
  {
    #region Properties
    Xamarin.Forms.View _content = null;
    CTListBladeUsedViewModel _viewModel = null;

    bool _isBigSize => ScreenSize[1] >= 640;
    /// <summary>
    /// Used doubled, as 26, for the width of the row-title labels in `RenderColumTitle`.
    /// </summary>
    int _heightCell => 13;
    float _widthCell => ScreenSize[0] / 5.1f;
    StackLayout loadingView;
    StackLayout content;

    /// <summary>
    /// Builds the header refresh button. The image source and enabled state both follow
    /// `IsBleConnected`, and both the image and its wrapping layout bind their click to
    /// `RefreshCommandClick`.
    /// </summary>
    protected override View ViewRenderRightHeaderItem()
    {
      ImageButton imageRefresh = new ImageButton
      {
        Source = ImageSource.FromFile("ic_refresh_off.png"),
        Aspect = Aspect.AspectFit,
        WidthRequest = 25,
        Margin = 0,

      };
      // The converter keyed `EnableRefreshRS` turns the `IsBleConnected` value into the image to
      // show, so the icon reflects connection state.
      imageRefresh.SetBinding(Image.SourceProperty, nameof(ViewModel.IsBleConnected), BindingMode.Default, new ImageDisplayConverter("EnableRefreshRS"));
      imageRefresh.SetBinding(VisualElement.IsEnabledProperty, nameof(ViewModel.IsBleConnected), BindingMode.Default, null);
      imageRefresh.SetBinding(ImageButton.OnClickedProperty, nameof(CTListBladeUsedViewModel.RefreshCommandClick), BindingMode.Default);

      imageRefresh.VerticalOptions = LayoutOptions.CenterAndExpand;
      imageRefresh.HorizontalOptions = LayoutOptions.Center;

      var layout = new Customs.SelectedStackView
      {
        Style = (Style)Xamarin.Forms.Application.Current.Resources["STACK_LAYOUT_STYLE"],
        Orientation = StackOrientation.Vertical,
        VerticalOptions = LayoutOptions.FillAndExpand,
        Margin = new Thickness(13),
        BackgroundColor = Color.Transparent
      };


      // On iOS the tap area gets a fixed width of 30; other platforms size it from the 25-wide
      // image plus the 13 margin.
      if (Utils.Utils.IsIOS)
      {
        layout.WidthRequest = 30;
      }
      layout.SetBinding(Customs.SelectedStackView.OnClickedProperty, nameof(CTListBladeUsedViewModel.RefreshCommandClick), BindingMode.Default);
      layout.Children.Add(imageRefresh);

      return layout;

    }
    #endregion

    #region Constructors
    /// <summary>
    /// `ViewModel` always returns a `CTListBladeUsedViewModel`, so the cast holds, and this first
    /// read also creates `_viewModel`.
    /// </summary>
    public CTListBladeUsedScreen(CtItemModel item, HeightPositionState heightPosition)
    {
      ViewModel.SetRsItemModel(item, false);
      ((CTListBladeUsedViewModel)ViewModel).HeightPosition = heightPosition;
      AddLoadingIcon();
    }
    #endregion

    #region Methods
    public override Xamarin.Forms.View ContentView
    {
      get
      {
        if (_content == null)
        {
          // `InitContent` contains no await, so its task is already complete and `Result` returns
          // at once; the layout is built only once and then reused.
          _content = InitContent().Result;
        }

        return _content;
      }
    }


    /// <summary>
    /// Creates the view model on first access and returns that same instance afterwards; the
    /// constructor's first read guarantees `_viewModel` is set before any other member uses the
    /// field.
    /// </summary>
    public override TemplateViewModel ViewModel
    {
      get
      {
        if (_viewModel == null)
        {
          _viewModel = new CTListBladeUsedViewModel();

        }
        return _viewModel;
      }
    }
    #region Pushed, Removed methods
    /// <summary>
    /// Safe to dereference `_viewModel` directly here because the constructor has already created
    /// it through the `ViewModel` getter.
    /// </summary>
    public override void PageRemoved()
    {
      base.PageRemoved();
      _viewModel.UnSubscribe();

    }
    #endregion
    #region Render layout

    /// <summary>
    /// Stacks the loading view above the content; their bound visibility decides which one shows.
    /// This method also assigns the `loadingView` and `content` fields that `OnAppearing` checks
    /// for null.
    /// </summary>
    async Task<View> InitContent()
    {
      Customs.LoadingView loadingIcon = new Customs.LoadingView { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center };
      if (Utils.Utils.IsIOS)
      {
        // Only on iOS does the spinner's rotation follow `IsShowLoadingView`.
        loadingIcon.SetBinding(Customs.LoadingView.ExecuteRotationProperty, nameof(CTListBladeUsedViewModel.IsShowLoadingView), BindingMode.Default);
      }

      loadingView = new StackLayout
      {
        Children =
        {
          loadingIcon
        },
        VerticalOptions = LayoutOptions.CenterAndExpand,
        HorizontalOptions = LayoutOptions.CenterAndExpand

      };

      loadingView.SetBinding(VisualElement.IsVisibleProperty, nameof(CTListBladeUsedViewModel.IsShowLoadingView), BindingMode.Default);
      // On iOS the loading view starts shown, whatever `IsShowLoadingView` holds; the
      // `DidLoadContent` callback from `OnAppearing` later sets visibility directly.
      if (Device.RuntimePlatform.Equals("iOS"))
      {
        loadingView.IsVisible = true;
      }
      // The content starts hidden until `IsShowContentView` or the iOS callback shows it.
      content = new StackLayout
      {
        Orientation = StackOrientation.Vertical,
        Spacing = 0,
        IsVisible = false
      };
      content.SetBinding(VisualElement.IsVisibleProperty, nameof(CTListBladeUsedViewModel.IsShowContentView), BindingMode.Default);
      #region Render content



      RenderContent(content);

      #endregion

      var layout = new StackLayout
      {
        Orientation = StackOrientation.Vertical,
        Spacing = 0,
        Children =
        {
          loadingView,
          content
        },
        VerticalOptions = LayoutOptions.FillAndExpand,
        HorizontalOptions = LayoutOptions.FillAndExpand
      };

      return layout;
    }

    /// <summary>
    /// Adds two parts to the content. The first is a header row with the localized title and a
    /// reset button bound to `BladeResetClick`. The second is a scrollable block with a column of
    /// four title stacks on the left and the 4x4 value grid on the right.
    /// </summary>
    void RenderContent(StackLayout content)
    {
      Label label = new Label
      {
        Style = (Style)Xamarin.Forms.Application.Current.Resources["LABEL_ROBOTO_MEDIUM_16_44"]
      };
      label.SetBinding(Label.TextProperty, "LanguageVM.Title", BindingMode.Default);

      Image reloadIcon = new Image
      {
        Source = ImageSource.FromFile("icon_reset.png"),
        Aspect = Aspect.AspectFit,
        WidthRequest = 13,
        Margin = 0
      };

      Label buttonLabel = new Label
      {
        Style = (Style)Xamarin.Forms.Application.Current.Resources["LABEL_ROBOTO_MEDIUM_14_44"],
        TextColor = Color.FromHex("#00AAD3"),
        VerticalOptions = LayoutOptions.CenterAndExpand
      };

      buttonLabel.SetBinding(Label.TextProperty, "LanguageVM.Reset", BindingMode.Default);

      Customs.SelectedStackView resetButton = new Customs.SelectedStackView
      {
        Orientation = StackOrientation.Horizontal,
        Spacing = 5,
        HorizontalOptions = LayoutOptions.EndAndExpand,
        Margin = new Thickness(0, 0, 10, 0),
        Children =
           {
             reloadIcon,
             buttonLabel
           }
      };

      resetButton.SetBinding(Customs.SelectedStackView.OnClickedProperty, nameof(CTListBladeUsedViewModel.BladeResetClick), BindingMode.Default);

      StackLayout itemRS = new StackLayout
      {
        Orientation = StackOrientation.Horizontal,
        Margin = new Thickness(10, 10, 10, 10),
        Children =
             {
               label,
               resetButton
             }
      };
      content.Children.Add(itemRS);
      // Four identical title stacks, one per grid row. `Spacing` is 3 here to match the grid's
      // `RowSpacing` of 3, which keeps the titles aligned with the values.
      StackLayout localTopLeft = new StackLayout { Spacing = 3, Orientation = StackOrientation.Vertical };

      localTopLeft.Children.Add(RenderColumTitle());
      localTopLeft.Children.Add(RenderColumTitle());
      localTopLeft.Children.Add(RenderColumTitle());
      localTopLeft.Children.Add(RenderColumTitle());

      // `count` is captured by the template lambda below and incremented after each cell is built,
      // so cells are labelled 1, 2, 3 and so on, in the order the grid asks for them.
      var count = 1;
      // A 4x4 grid, so 16 cells. It is disabled, so it takes no input. A `ColumnSpacing` of -1
      // lets neighbouring columns overlap by one unit.
      Customs.ExtendedGrid localRow = new Customs.ExtendedGrid
      {
        Rows = 4,
        Columns = 4,
        RowSpacing = 3,
        ColumnSpacing = -1,
        IsLeftToRight = true,
        IsEnabled = false,
        VerticalOptions = LayoutOptions.FillAndExpand,
        HorizontalOptions = LayoutOptions.FillAndExpand,
        ItemTemplate = new DataTemplate(() =>
        {
          // True for counts 4, 8, 12 and 16, so every fourth cell gets rounded right corners; for
          // example, with count 8, 8 % 4 is 0.
          var isRightOfColum = count % 4 == 0;
          Label cellCounter = new Label
          {
            Text = count.ToString(),
            FontSize = 12,
            TextColor = Color.FromHex("#000000"),
            HorizontalOptions = LayoutOptions.CenterAndExpand
          };
          Customs.RoundedCornerStackView counterBackGround = new Customs.RoundedCornerStackView
          {
            BackgroundColor = Color.FromHex("#D9E3EC"),//backgroud line
            Padding = new Thickness(0, 5, 0, 5),
            Children =
             {
               cellCounter
             },
            RoundedCornerRadius = 5,
            BottomRight = isRightOfColum,
            TopRight = isRightOfColum,
            TopLeft = false,
            BottomLeft = false
          };

          Label cell = new Label
          {
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            FontSize = 12
          };

          // `High` and `ColorHigh` resolve against the cell's own binding context, which is one
          // entry of `ListCounter`. The `BladePostionLimited` converter maps `ColorHigh` to a text
          // color.
          cell.SetBinding(Label.TextProperty, "High", BindingMode.Default);
          cell.SetBinding(Label.TextColorProperty, "ColorHigh", BindingMode.Default, new ColorDisplayConverter("BladePostionLimited"));

          Customs.RoundedCornerStackView background = new Customs.RoundedCornerStackView
          {
            Padding = new Thickness(0, 5, 0, 5),
            Children =
             {
               cell
             },
            RoundedCornerRadius = 5,
            BottomRight = isRightOfColum,
            TopRight = isRightOfColum,
            TopLeft = false,
            BottomLeft = false
          };

          // `source: this` with the path `BindingContext.HeightPosition` reads the screen's
          // binding context rather than the cell item, so every cell highlights the same row,
          // chosen by `HeightPosition`. The `HeightPositionHight` key selects the high row's
          // color.
          background.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BindingContext.HeightPosition", BindingMode.Default, new Converter.ColorDisplayConverter("HeightPositionHight"), source: this));
          // The font attributes follow the same `HeightPosition` and key, so the highlighted row
          // can also change weight.
          cell.SetBinding(Label.FontAttributesProperty, new Binding("BindingContext.HeightPosition", BindingMode.Default, new FontAttributeDisplayConverter("HeightPositionHight"), source: this));

          Label cell1 = new Label
          {
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            FontSize = 12,
            FontAttributes = FontAttributes.Bold
          };

          // Unlike the other two rows, the Middle value is bold by default, although the binding
          // below may override its font attributes.
          cell1.SetBinding(Label.TextProperty, "Middle", BindingMode.Default);
          cell1.SetBinding(Label.TextColorProperty, "ColorMiddle", BindingMode.Default, new ColorDisplayConverter("BladePostionLimited"));

          Customs.RoundedCornerStackView background1 = new Customs.RoundedCornerStackView
          {
            Padding = new Thickness(0, 5, 0, 5),
            Children =
             {
               cell1
             },
            RoundedCornerRadius = 5,
            BottomRight = isRightOfColum,
            TopRight = isRightOfColum,
            TopLeft = false,
            BottomLeft = false
          };

          // Same screen-level highlight as the high row, but keyed to the middle position.
          background1.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BindingContext.HeightPosition", BindingMode.Default, new Converter.ColorDisplayConverter("HeightPositionMiddle"), source: this));
          cell1.SetBinding(Label.FontAttributesProperty, new Binding("BindingContext.HeightPosition", BindingMode.Default, new FontAttributeDisplayConverter("HeightPositionMiddle"), source: this));

          Label cell2 = new Label
          {
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            FontSize = 12
          };

          cell2.SetBinding(Label.TextProperty, "Low", BindingMode.Default);
          cell2.SetBinding(Label.TextColorProperty, "ColorLow", BindingMode.Default, new ColorDisplayConverter("BladePostionLimited"));

          Customs.RoundedCornerStackView background2 = new Customs.RoundedCornerStackView
          {
            Padding = new Thickness(0, 5, 0, 5),
            Children =
            {
              cell2
            },
            RoundedCornerRadius = 5,
            BottomRight = isRightOfColum,
            TopRight = isRightOfColum,
            TopLeft = false,
            BottomLeft = false
          };

          // Same screen-level highlight again, keyed to the low position.
          background2.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BindingContext.HeightPosition", BindingMode.Default, new Converter.ColorDisplayConverter("HeightPositionLow"), source: this));
          cell2.SetBinding(Label.FontAttributesProperty, new Binding("BindingContext.HeightPosition", BindingMode.Default, new FontAttributeDisplayConverter("HeightPositionLow"), source: this));

          // The order is counter, then High, Middle and Low. This matches the order of the title
          // stacks built by `RenderColumTitle`, so the labels line up with the values.
          StackLayout rows = new StackLayout
          {
            Orientation = StackOrientation.Vertical,
            VerticalOptions = LayoutOptions.FillAndExpand,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            Spacing = 3,
            Children = { counterBackGround, background, background1, background2 }
          };

          // Proportional bounds of 0,0,1,1 with `AbsoluteLayoutFlags.All` make the stack fill its
          // cell area if the grid hosts it in an `AbsoluteLayout`.
          AbsoluteLayout.SetLayoutBounds(rows, new Rectangle(0, 0, 1, 1));
          AbsoluteLayout.SetLayoutFlags(rows, AbsoluteLayoutFlags.All);
          // Incremented only after the cell is built, so this cell keeps the number it was created
          // with.
          count++;
          return new ViewCell
          {
            View = rows
          };
        })
      };

      // `OneWay` binding: the grid reads `ListCounter` and never writes back to it.
      localRow.SetBinding(Customs.ExtendedGrid.ItemsSourceProperty, nameof(CTListBladeUsedViewModel.ListCounter), BindingMode.OneWay);
      localRow.ReloadGrid();

      // The title column sits left of the value grid inside a single `ScrollView`, whose default
      // orientation is vertical, so both scroll together.
      StackLayout localBottomRight = new StackLayout { Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, Spacing = 0, Children = { localTopLeft, localRow } };
      ScrollView scrollView = new ScrollView { Content = localBottomRight };

      StackLayout container = new StackLayout
      {
        Padding = new Thickness(10, 0, 10, 0),
        Children =
         {
           scrollView
         }
      };

      content.Children.Add(container);
    }

    /// <summary>
    /// Builds one title stack: a blank cell matching the grid's counter cell, then localized High,
    /// Middle and Low labels. Their right corners are square where the grid cells' left corners
    /// are, so together they read as one row. The highlight bindings use the same keys as the grid
    /// cells.
    /// </summary>
    StackLayout RenderColumTitle()
    {
      // The single space gives the blank title a line of text, so its height matches the counter
      // cell beside it.
      Label label = new Label { Text = " ", HorizontalOptions = LayoutOptions.StartAndExpand, FontSize = 12, MinimumWidthRequest = _heightCell * 2 };

      Customs.RoundedCornerStackView labelBackGround = new Customs.RoundedCornerStackView
      {
        BackgroundColor = Color.FromHex("#D9E3EC"),//backgroud line
        Padding = new Thickness(10, 5, 0, 5),
        Children =
        {
           label
        },
        RoundedCornerRadius = 5,
        TopRight = false,
        BottomRight = false
      };

      Label label1 = new Label { HorizontalOptions = LayoutOptions.StartAndExpand, FontSize = 12, TextColor = Color.FromHex("#000000"), MinimumWidthRequest = _heightCell * 2 };
      label1.SetBinding(Label.TextProperty, "LanguageVM.High", BindingMode.Default);
      label1.SetBinding(Label.FontAttributesProperty, new Binding("BindingContext.HeightPosition", BindingMode.Default, new FontAttributeDisplayConverter("HeightPositionHight"), source: this));

      Customs.RoundedCornerStackView background = new Customs.RoundedCornerStackView
      {
        Padding = new Thickness(10, 5, 0, 5),
        Children =
         {
           label1
         },
        RoundedCornerRadius = 5,
        TopRight = false,
        BottomRight = false

      };

      background.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BindingContext.HeightPosition", BindingMode.Default, new ColorDisplayConverter("HeightPositionHight"), source: this));

      Label label2 = new Label { HorizontalOptions = LayoutOptions.StartAndExpand, FontSize = 12, TextColor = Color.FromHex("#000000"), MinimumWidthRequest = _heightCell * 2 };
      label2.SetBinding(Label.TextProperty, "LanguageVM.Middle", BindingMode.Default);
      label2.SetBinding(Label.FontAttributesProperty, new Binding("BindingContext.HeightPosition", BindingMode.Default, new FontAttributeDisplayConverter("HeightPositionMiddle"), source: this));

      Customs.RoundedCornerStackView background1 = new Customs.RoundedCornerStackView
      {
        Padding = new Thickness(10, 5, 0, 5),
        Children =
         {
           label2
         },
        RoundedCornerRadius = 5,
        TopRight = false,
        BottomRight = false
      };
      background1.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BindingContext.HeightPosition", BindingMode.Default, new ColorDisplayConverter("HeightPositionMiddle"), source: this));

      // This label gets a fixed width of 26 (`_heightCell * 2`), not a minimum width like the two
      // above.
      Label label3 = new Label { HorizontalOptions = LayoutOptions.StartAndExpand, FontSize = 12, TextColor = Color.FromHex("#000000"), WidthRequest = _heightCell * 2 };
      label3.SetBinding(Label.TextProperty, "LanguageVM.Low", BindingMode.Default);
      label3.SetBinding(Label.FontAttributesProperty, new Binding("BindingContext.HeightPosition", BindingMode.Default, new FontAttributeDisplayConverter("HeightPositionLow"), source: this));

      Customs.RoundedCornerStackView background2 = new Customs.RoundedCornerStackView
      {
        Padding = new Thickness(10, 5, 0, 5),
        Children =
        {
           label3
        },
        RoundedCornerRadius = 5,
        TopRight = false,
        BottomRight = false
      };
      background2.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BindingContext.HeightPosition", BindingMode.Default, new ColorDisplayConverter("HeightPositionLow"), source: this));

      return new StackLayout { Orientation = StackOrientation.Vertical, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, Spacing = 3, Children = { labelBackGround, background, background1, background2 } };
    }

    #endregion
    #region Messaging
    /// <summary>
    /// Listens for the `ShowCTListPopupConfirm` message, keyed by the enum name as a string;
    /// `UnsubscribeFromMessages` removes it using the same key.
    /// </summary>
    protected override void SubscribeToMessages()
    {
      base.SubscribeToMessages();
      MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowCTListPopupConfirm.ToString(), (NavigationMessage navigationMessage) =>
      {
        ShowCTListPopupConfirm(navigationMessage);
      });

    }

    protected override void UnsubscribeFromMessages()
    {
      base.UnsubscribeFromMessages();

      // The key must match the one used when subscribing, or the handler stays registered.
      MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowCTListPopupConfirm.ToString());

    }
    #endregion
    /// <summary>
    /// Builds a confirm dialog with localized blade-used text and Yes/No labels. Only the Yes
    /// command is given, and it hands null to the sender's `CallBack`.
    /// </summary>
    void ShowCTListPopupConfirm(NavigationMessage navigationMessage)
    {
      BaseConfirmViewModel viewModel = new BaseConfirmViewModel
        (
          null,
          AppResources.INDIVIDUAL_MENU_POPUP_BLADE_USED,
          CONFIRM_ADD_MEMBER,
          AppResources.YES,
          AppResources.NO,
          new Command(() =>
          {
            // The `?.` covers only a null message; a message whose `CallBack` is null would still
            // throw here.
            navigationMessage?.CallBack.Invoke(null);
          }),
          null


        );
      // Pushing on the main thread lets a message sent from any thread open the popup. The push is
      // not awaited.
      Device.BeginInvokeOnMainThread(() =>
      {
        ConfirmPopupPage confirmPopup = new ConfirmPopupPage(viewModel);

        Navigation.PushPopupAsync(confirmPopup);
      });
    }

    /// <summary>
    /// On iOS, sets a callback that waits 600 ms on a background task and then, on the main thread,
    /// shows the content and hides the loading view once loading is done (or the reverse when
    /// `didLoad` is false).
    /// </summary>
    protected override void OnAppearing()
    {
      base.OnAppearing();
      if (Device.RuntimePlatform.Equals("iOS") && _viewModel != null)
      {
        _viewModel.DidLoadContent = (didLoad) =>
        {
          Task.Run(async () =>
            {
              await Task.Delay(600);
              Device.BeginInvokeOnMainThread(() =>
              {
                // `loadingView` and `content` exist only after `ContentView` has been read once,
                // which is why they are checked for null.
                if (loadingView != null)
                  loadingView.IsVisible = !didLoad;
                if (content != null)
                  content.IsVisible = didLoad;
              });
            });
        };
      }

      // Tells other listeners that this screen has appeared; `OnDisappearing` sends the matching
      // disappearing message.
      MessagingCenter.Send<NavigationMessage>(new NavigationMessage(), eNavigationMessage.CTListBladeUsedAppearing.ToString());
    }
    protected override void OnDisappearing()
    {
      base.OnDisappearing();
      if (Device.RuntimePlatform.Equals("iOS") && _viewModel != null)
      {
        // Clearing the callback stops a pending load result from changing this screen's views
        // after it has left.
        _viewModel.DidLoadContent = null;
      }
      MessagingCenter.Send<NavigationMessage>(new NavigationMessage(), eNavigationMessage.CTListBladeUsedDisAppearing.ToString());
    }
    #endregion
  }
}
