/*
 * Builds a popup in code with a title, a message, a seek bar bound to the view model's
 * SliderValue, and Cancel/Save buttons. The constructor stores the view model and makes it the
 * binding context. It then passes the built view to the base page's SetViewContent together with
 * the screen key. Each button runs its bound view model command. Each also calls
 * OnBackGroundClickedHandle through Finish_Clicked, so both ways out go through the base page's
 * background-click handling.
 */
using System;
using WelmeBex.Utils;
using WelmeBex.ViewModels;
using WelmeBex.Views.Base;
using WelmeBex.Views.Customs;
using Xamarin.Forms;

namespace WelmeBex
{
    public class EditSliderPopupPage : BaseStackPopupPage
    {
        private SliderPopupViewModel _viewModel;
        private ExtendSeekBar slider;

        /// <summary>
        /// The view model must be stored before CreateView runs, because CreateView reads
        /// _viewModel to set its binding context.
        /// </summary>
        public EditSliderPopupPage(SliderPopupViewModel vm, eNavigationMessage screenKey)
        {
            _viewModel = vm;
            BindingContext = vm;
            SetViewContent(CreateView(), vm, screenKey);
        }

        private View CreateView()
        {
            BindingContext = _viewModel;

            var screenSize = DependencyService.Get<INativeApp>().GetScreenSize();

            var spacing = 20;

            // The popup is 26 units narrower than the screen width that the native service
            // reports; for example, a 360-wide screen gives 334.
            var popupWidth = screenSize[0] - 26;


            var title = new Label
            {
                Style = (Style) Application.Current.Resources["LABEL_ROBOTO_MEDIUM_16_44"],
                Margin = new Thickness(spacing, 10, spacing, 0)
            };
            title.SetBinding(Label.TextProperty, "TextViewModel.PopupTitle");

            var message = new Label
            {
                Style = (Style) Application.Current.Resources["LABEL_ROBOTO_MEDIUM_16_88"],
                Margin = new Thickness(spacing, 10, spacing, 0),
            };
            message.SetBinding(Label.TextProperty, "TextViewModel.PopupMessage");

            
            var slider = new ExtendSeekBar(allowSeek: true)
            {
                Margin = spacing,
            };
            Device.OnPlatform(
                iOS: () =>
                {
                    slider.HeightRequest = 30;
                    slider.BackgroundColor = Color.Transparent;
                });
            // Caps the seek bar at 99; the chosen value reaches the view model through the
            // SliderValue binding below.
            slider.MaxValue = 99;
            slider.HorizontalOptions = LayoutOptions.FillAndExpand;
            slider.SetBinding(ExtendSeekBar.ValueProperty, "SliderValue");


            // Two equal buttons share the row. Subtract the row's left and right margins (2 ×
            // spacing) and the 7 + 7 inner margins between the buttons, then halve: with
            // popupWidth 334 this gives (334 - 40 - 14) / 2 = 140.
            var buttonWidth = (popupWidth - spacing*2 - 14)/2;

            var cancelButton = new Button
            {
                Style = (Style) Application.Current.Resources["BUTTON_ROBOTO_REGULAR_16_88"],
                Margin = new Thickness(0, 0, 7, 0),
                WidthRequest = buttonWidth,
                HorizontalOptions = LayoutOptions.Start
            };


            cancelButton.SetBinding(Button.TextProperty, "TextViewModel.CancelButtonName");
            cancelButton.SetBinding(Button.CommandProperty, "CancelTapped");
            cancelButton.Clicked += Finish_Clicked;
            var okButton = new Button
            {
                Style = (Style) Application.Current.Resources["BUTTON_ROBOTO_REGULAR_16_FF"],
                Margin = new Thickness(7, 0, 0, 0),
                WidthRequest = buttonWidth,
                HorizontalOptions = LayoutOptions.End
            };


            okButton.SetBinding(Button.TextProperty, "TextViewModel.SaveButtonName");
            okButton.SetBinding(Button.CommandProperty, "OkTapped");
            okButton.Clicked += Finish_Clicked;


            var buttons = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.Fill,
                Orientation = StackOrientation.Horizontal,
                Children = {cancelButton, okButton},
                Margin = new Thickness(spacing, 20, spacing, 20)
            };


            var layout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.White,
                WidthRequest = popupWidth,
                Spacing = 0,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Children = {title, message, slider, buttons}
            };
            return layout;
        }

        /// <summary>
        /// Both buttons share this handler, so cancelling and saving both end in the base page's
        /// background-click handling.
        /// </summary>
        private void Finish_Clicked(object sender, EventArgs e)
        {
            this.OnBackGroundClickedHandle();
        }
    }
}
