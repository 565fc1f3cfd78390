/*
 * Builds a result popup for heating-condition optimization. It has a title, then a grey heat block
 * and a grey shutdown block, then a Yes button and a No button, all stacked in a white panel sized
 * from the screen width. The heat block holds a subtitle, a temperature icon, a level bar, the
 * level as text and a deviance. The shutdown block holds a title, an icon, a value and a deviance.
 * All texts, the bar level and both commands are bound to the page's binding context. The
 * constructor hands the built view and the view model to the base SetViewContent, and both buttons
 * also call OnBackGroundClickedHandle through Finish_Clicked.
 */
namespace WelmeBex
{
  using WelmeBex.Utils;
  using WelmeBex.Views.Base;
  using WelmeBex.Views.Customs;

  using Xamarin.Forms;
  using WelmeBex.ViewModels;

  public class HeatingConditionResultPopupPage : BaseStackPopupPage
  {
    private View CreatePopupView()
    {
      // The width is the first screen-size element minus 30, so a reported 390 gives 360.
      int screenWidth = DependencyService.Get<INativeApp>().GetScreenSize()[0] - 30;

      // The title has a fixed height of 40 because this popup takes no isOptimized flag.
      BaseLabel titleLabel = new BaseLabel
      {
        FontSize = 14,
        FontAttributes = FontAttributes.None,
        HorizontalTextAlignment = TextAlignment.Center,
        VerticalTextAlignment = TextAlignment.Center,
        HorizontalOptions = LayoutOptions.FillAndExpand,
        HeightRequest = 40,
        Margin = new Thickness(43, 40, 43, 0)
      };

      titleLabel.SetBinding(Label.TextProperty, "ResultPopupTitle");

      // The literal Text is only the initial value, because the HeatTempTitle binding set below
      // takes over this same property.
      BaseLabel subtitleLabel = new BaseLabel
      {
        HorizontalOptions = LayoutOptions.FillAndExpand,
        FontSize = 14,
        FontAttributes = FontAttributes.None,
        Margin = new Thickness(10, 10, 10, 0),
        Text = "Heat Temperature Level",
      };

      subtitleLabel.SetBinding(Label.TextProperty, "HeatTempTitle");

      Image tempImage = new Image
      {
        Source = ImageSource.FromFile("icon_temp.png"),
        Aspect = Aspect.AspectFill,
        WidthRequest = 16,
        VerticalOptions = LayoutOptions.CenterAndExpand
      };

      // LevelValue 2 is a starting value that the TemperatureLevel binding replaces. The
      // constructor arguments go to LevelBar unchanged.
      LevelBar heatBar = new LevelBar(4, Color.FromHex("#F5A623"), 81, LevelBarOrder.LeftToRight, 20)
      {
        HeightRequest = 20,
        LevelValue = 2,
        VerticalOptions = LayoutOptions.Center,
        Margin = new Thickness(15, 0, 0, 0)
      };

      heatBar.SetBinding(LevelBar.LevelValueProperty, "TemperatureLevel");

      BaseLabel heatLabel = new BaseLabel
      {
        FontSize = 14,
        FontAttributes = FontAttributes.None,
        HorizontalTextAlignment = TextAlignment.Center,
        VerticalTextAlignment = TextAlignment.Center,
        VerticalOptions = LayoutOptions.Center,
        Margin = new Thickness(10, 0, 0, 0),
        TextColor = Color.Blue
      };

      // This label is bound to the same TemperatureLevel path as the bar, so the level appears
      // both as a bar and as text.
      heatLabel.SetBinding(Label.TextProperty, "TemperatureLevel");

      BaseLabel deviatLabel = new BaseLabel
      {
        FontSize = 14,
        FontAttributes = FontAttributes.None,
        HorizontalTextAlignment = TextAlignment.Center,
        VerticalTextAlignment = TextAlignment.Center,
        VerticalOptions = LayoutOptions.Center,
        Margin = new Thickness(20, 0, 0, 0),
        TextColor = Color.Red
      };

      // The deviance is shown in red to the right of the level, in contrast to the blue level
      // text.
      deviatLabel.SetBinding(Label.TextProperty, "TemperatureDeviance");

      // The row reads from left to right as icon, bar, level text, deviance. FillAndExpand lets it
      // take the width of the grey block.
      StackLayout heatLevelContent = new StackLayout
      {
        HorizontalOptions = LayoutOptions.FillAndExpand,
        VerticalOptions = LayoutOptions.FillAndExpand,
        Orientation = StackOrientation.Horizontal,
        Margin = new Thickness(10, 10, 10, 10),
        Children = { tempImage, heatBar, heatLabel, deviatLabel }
      };

      // The grey background and the 40-unit side margins set the heat block apart from the white
      // panel. The shutdown block below repeats this style.
      StackLayout heatContent = new StackLayout
      {
        Orientation = StackOrientation.Vertical,
        Margin = new Thickness(40, 33, 40, 0),
        HorizontalOptions = LayoutOptions.FillAndExpand,
        Children = { subtitleLabel, heatLevelContent },
        BackgroundColor = Color.FromHex("#F2F2F2")
      };

      // This label has no literal text, so anything it shows comes from ShutdownTitle.
      BaseLabel shuTitleLabel = new BaseLabel
      {
        HorizontalOptions = LayoutOptions.FillAndExpand,
        FontSize = 14,
        FontAttributes = FontAttributes.None,
        Margin = new Thickness(10, 10, 10, 0),
      };

      shuTitleLabel.SetBinding(Label.TextProperty, "ShutdownTitle");

      Image shutImage = new Image
      {
        Source = ImageSource.FromFile("icon_shutdown.png"),
        Aspect = Aspect.AspectFill,
        WidthRequest = 16,
        VerticalOptions = LayoutOptions.CenterAndExpand
      };

      BaseLabel shuLabel = new BaseLabel
      {
        FontSize = 14,
        FontAttributes = FontAttributes.None,
        HorizontalTextAlignment = TextAlignment.Center,
        VerticalTextAlignment = TextAlignment.Center,
        VerticalOptions = LayoutOptions.Center,
        Margin = new Thickness(15, 0, 0, 0)
      };

      shuLabel.SetBinding(Label.TextProperty, "ShutdownValue");

      // The 84 left margin puts a wide gap between the shutdown value and its red deviance. This
      // row has no level bar.
      BaseLabel shuDeviatLabel = new BaseLabel
      {
        FontSize = 14,
        FontAttributes = FontAttributes.None,
        HorizontalTextAlignment = TextAlignment.Center,
        VerticalTextAlignment = TextAlignment.Center,
        VerticalOptions = LayoutOptions.Center,
        Margin = new Thickness(84, 0, 0, 0),
        TextColor = Color.Red
      };

      shuDeviatLabel.SetBinding(Label.TextProperty, "ShutdownDeviance");

      // The shutdown row has only three children: icon, value and deviance.
      StackLayout shutdownContent = new StackLayout
      {
        HorizontalOptions = LayoutOptions.FillAndExpand,
        VerticalOptions = LayoutOptions.FillAndExpand,
        Orientation = StackOrientation.Horizontal,
        Margin = new Thickness(10, 10, 10, 10),
        Children = { shutImage, shuLabel, shuDeviatLabel }
      };

      StackLayout shutdownLayout = new StackLayout
      {
        Orientation = StackOrientation.Vertical,
        Margin = new Thickness(40, 15, 40, 0),
        HorizontalOptions = LayoutOptions.FillAndExpand,
        Children = { shuTitleLabel, shutdownContent },
        BackgroundColor = Color.FromHex("#F2F2F2")
      };

      // The Yes button sits 38 below the shutdown block. Its text and command are bound below, and
      // Clicked is wired to Finish_Clicked.
      Button yesButton = new Button
      {
        FontFamily = "Roboto",
        FontSize = 15,
        BackgroundColor = Color.FromHex("#03AAD6"),
        TextColor = Color.White,
        HorizontalOptions = LayoutOptions.FillAndExpand,
        HeightRequest = 50,
        Margin = new Thickness(20, 38, 20, 0),
      };

      yesButton.SetBinding(Button.TextProperty, "YesButton");
      yesButton.SetBinding(Button.CommandProperty, "YesCommand");
      yesButton.Clicked += Finish_Clicked;

      Button noButton = new Button
      {
        FontFamily = "Roboto",
        FontSize = 15,
        TextColor = Color.FromHex("#444444"),
        BackgroundColor = Color.FromHex("#F2F2F2"),
        HorizontalOptions = LayoutOptions.FillAndExpand,
        HeightRequest = 50,
        Margin = new Thickness(20, 20, 20, 40),
      };

      noButton.SetBinding(Button.TextProperty, "NoButton");
      noButton.SetBinding(Button.CommandProperty, "NoCommand");
      noButton.Clicked += Finish_Clicked;

      // The children are stacked from top to bottom as title, heat block, shutdown block, Yes, No.
      StackLayout popupContent = new StackLayout
      {
        BackgroundColor = Color.White,
        WidthRequest = screenWidth,
        VerticalOptions = LayoutOptions.CenterAndExpand,
        HorizontalOptions = LayoutOptions.CenterAndExpand,
        Children = { titleLabel, heatContent, shutdownLayout, yesButton, noButton }
      };

      return popupContent;
    }

    /// <summary>
    /// Both buttons share this handler. It ignores its arguments and calls the base handler.
    /// </summary>
    private void Finish_Clicked(object sender, System.EventArgs e)
    {
      this.OnBackGroundClickedHandle();
    }

    public HeatingConditionResultPopupPage(HeatingConditionsOptimizationViewModel vm) {
      // This constructor passes the same navigation message that the preset popup uses.
      SetViewContent(CreatePopupView(), vm, eNavigationMessage.CloseHeatingConditionPresetPopup, false);
    }
  }
}
