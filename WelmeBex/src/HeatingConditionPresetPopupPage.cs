/*
 * Builds a confirmation popup for heating-condition presets: a title label above a Yes button and
 * a No button, all inside one white panel whose width comes from the device screen width. The
 * title text, button texts and button commands all come from bindings on the page's binding
 * context. The constructor builds this view and passes it, with the view model, to the base
 * SetViewContent. Each button runs its bound command and is also wired to Finish_Clicked, which
 * calls the base OnBackGroundClickedHandle.
 */
namespace WelmeBex
{
  using WelmeBex.Utils;
  using WelmeBex.Views.Base;
  using WelmeBex.Views.Customs;

  using Xamarin.Forms;
  using WelmeBex.ViewModels;

  public class HeatingConditionPresetPopupPage : BaseStackPopupPage
  {
    private View CreatePopupView(bool isOptimized)
    {
      // The panel width is the first element of the native screen size minus 30, so a reported 390
      // gives a width of 360.
      int screenWidth = DependencyService.Get<INativeApp>().GetScreenSize()[0] - 30;

      // The title height is the only thing isOptimized changes: 60 when true, 100 when false.
      BaseLabel titleLabel = new BaseLabel
      {
        FontSize = 14,
        FontAttributes = FontAttributes.None,
        HorizontalTextAlignment = TextAlignment.Center,
        VerticalTextAlignment = TextAlignment.Center,
        HorizontalOptions = LayoutOptions.FillAndExpand,
        HeightRequest = isOptimized ? 60 : 100,
        Margin = new Thickness(33, 33, 33, 0)
      };

      titleLabel.SetBinding(Label.TextProperty, "PopupTitle");

      Button yesButton = new Button
      {
        FontFamily = "Roboto",
        FontSize = 15,
        BackgroundColor = Color.FromHex("#03AAD6"),
        TextColor = Color.White,
        HorizontalOptions = LayoutOptions.FillAndExpand,
        HeightRequest = 50,
        Margin = new Thickness(20, 33, 20, 0),
      };

      yesButton.SetBinding(Button.TextProperty, "YesButton");
      yesButton.SetBinding(Button.CommandProperty, "YesCommand");
      // This Clicked handler is in addition to the bound YesCommand, so a tap also reaches
      // OnBackGroundClickedHandle.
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

      StackLayout popupContent = new StackLayout
      {
        BackgroundColor = Color.White,
        WidthRequest = screenWidth,
        VerticalOptions = LayoutOptions.CenterAndExpand,
        HorizontalOptions = LayoutOptions.CenterAndExpand,
        Children = { titleLabel, yesButton, noButton }
      };

      return popupContent;
    }

    /// <summary>
    /// Both buttons share this handler, and it ignores sender and arguments, so Yes and No take the
    /// same path into the base handler.
    /// </summary>
    private void Finish_Clicked(object sender, System.EventArgs e)
    {
      this.OnBackGroundClickedHandle();
    }

    public HeatingConditionPresetPopupPage(bool isOptimized, HeatingConditionsOptimizationViewModel vm) {
      // The close message and false go to SetViewContent as given.
      SetViewContent(CreatePopupView(isOptimized), vm, eNavigationMessage.CloseHeatingConditionPresetPopup, false);
    }
  }
}
