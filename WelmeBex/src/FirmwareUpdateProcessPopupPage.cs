/*
 * Shows a firmware update progress popup whose labels display the view model's UpdateMessage,
 * Counting and UpdatePercentDisplay values, plus a cancel button bound to its CancleClick command.
 * Background taps are ignored through an empty override of OnBackGroundClickedHandle. Cancelling
 * therefore goes through CancleClick, either from the button or from the hardware back button.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using WelmeBex.ViewModels;
using WelmeBex.Views.Customs;
using WelmeBex.Utils;
using WelmeBex.Views.Base;

namespace WelmeBex
{
    public class FirmwareUpdateProcessPopupPage : BaseStackPopupPage
    {
        private DeviceSelectionViewModel _viewModel;

        public FirmwareUpdateProcessPopupPage(DeviceSelectionViewModel vm)
        {
            // SetViewContent runs before _viewModel is assigned, so the field is still null during
            // that call; OnBackButtonPressed checks it for null before use.
            SetViewContent(CreateUpdateProcessView(vm), vm, eNavigationMessage.DeviceSelection);
            this._viewModel = vm;
        }

        private View CreateUpdateProcessView(DeviceSelectionViewModel vm)
        {
            // Uses the same width rule as the slider popup: screen width minus 26.
            var popupWidth = DependencyService.Get<INativeApp>().GetScreenSize()[0] - 26;


            var message = new Label()
            {
                FontSize = 20,
                TextColor = Color.Black,
                HeightRequest = 50,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = 5
            };
            message.SetBinding(Label.TextProperty, "UpdateMessage");

            var countingLabel = new Label()
            {
                FontSize = 20,
                TextColor = Color.Black,
                HeightRequest = 40,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = 5
            };
            countingLabel.SetBinding(Label.TextProperty, "Counting");

            var percentlabel = new Label
            {
                Style = (Style)Application.Current.Resources["LABEL_ROBOTO_MEDIUM_16_88"],
                FontSize = 30,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = 5,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                HeightRequest = 100

            };
            percentlabel.SetBinding(Label.TextProperty, "UpdatePercentDisplay");

            var cancelButton = new Button
            {
                FontFamily = "Roboto",
                FontSize = 15,
                TextColor = Color.FromHex("#888888"),
                BackgroundColor = Color.FromHex("#F2F2F2"),
                Margin = 5
            };

            cancelButton.SetBinding(Button.TextProperty, "LanguageVM.Cancel");
            cancelButton.SetBinding(Button.CommandProperty, "CancleClick");


            var layout = new StackLayout
            {
                WidthRequest = popupWidth,
                BackgroundColor = Color.White,
                Spacing = 0,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Children = { message, countingLabel, percentlabel, cancelButton }
            };
            return layout;
        }

        private void Finish_Clicked(object sender, EventArgs e)
        {
            this.OnBackGroundClickedHandle();
        }

        #region Override Method
        /// <summary>
        /// Left empty, so background taps have no effect on this page; neither does Finish_Clicked,
        /// which only forwards here.
        /// </summary>
        public override void OnBackGroundClickedHandle()
        {
        }

        /// <summary>
        /// A back press first runs the view model's CancleClick command with a null parameter, the
        /// same command the cancel button is bound to. It then lets the base class handle the press
        /// and returns the base result.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (_viewModel != null)
            {
                _viewModel.CancleClick.Execute(null);
            }
            return base.OnBackButtonPressed();
        }
        #endregion


    }
}
