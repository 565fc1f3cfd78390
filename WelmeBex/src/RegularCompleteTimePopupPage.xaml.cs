/*
 * Builds a popup for entering a regular completion time as a whole number from 1 to 60. It has two
 * bound labels, a numeric entry bound to RegularTimeComplete, and Cancel/OK buttons bound to
 * CancelTapped and OkTapped. The constructor builds the view and passes it, with the view model,
 * to SetViewContent. Input_TextChanged enforces the rule by putting back the previous text
 * whenever an edit breaks it. Both buttons close through OnBackGroundClickedHandle, whose override
 * detaches the validator before calling the base.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using WelmeBex.ViewModels;
using WelmeBex.Converter;
using WelmeBex.Views.Base;
using WelmeBex.Utils;

namespace WelmeBex
{
    /// <summary>
    /// 완료시간 입력팝업  
    /// </summary>
    public class RegularCompleteTimePopupPage : BaseStackPopupPage
    {
        /// <summary>
        /// Kept as a field so both the validator and the close override can reach the entry.
        /// </summary>
        Entry input;

        public RegularCompleteTimePopupPage(HeatingConditionItem vm)
        {
            SetViewContent(CreateCompleteTimeView(), vm, eNavigationMessage.CloseShutdownTimePopup, false);
        }

        View CreateCompleteTimeView()
        {
            int[] size = DependencyService.Get<INativeApp>().GetScreenSize();
            int margin = 20;
            // The popup height is fixed at 217, while the width follows the screen.
            int popupHeight_lp = 217;
            // Screen width minus 26; a width of 360 gives a 334-wide popup.
            int popupWidth_pd = size[0] - (margin + 6);

            Label lblRegularCompleteTime = new Label() { Style = (Xamarin.Forms.Style)Xamarin.Forms.Application.Current.Resources["LABEL_ROBOTO_MEDIUM_16_44"], Margin = new Thickness(margin, 10, margin, 0) };
            lblRegularCompleteTime.SetBinding(Label.TextProperty, "LanguageVM.RegularCompleteTime");

            Label lblRangeCompleteTime = new Label() { Style = (Xamarin.Forms.Style)Xamarin.Forms.Application.Current.Resources["LABEL_ROBOTO_MEDIUM_16_88"], Margin = new Thickness(margin, 10, margin, 0) };
            lblRangeCompleteTime.SetBinding(Label.TextProperty, "LanguageVM.RangeCompleteTime");

            // The numeric keyboard only limits which keys are offered. The handler below is what
            // rejects decimals and values outside 1 to 60.
            input = new Entry
            {
                Keyboard = Keyboard.Numeric,
                TextColor = Color.FromHex("#888888"),
                FontSize = 20,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(margin, 20, margin, 0)
            };

            // Removing the handler before adding it keeps exactly one subscription.
            input.TextChanged -= Input_TextChanged;
            input.TextChanged += Input_TextChanged;

            // The binding is two-way by default, so each value that survives validation is written
            // to RegularTimeComplete.
            input.SetBinding(Entry.TextProperty, "RegularTimeComplete");
            if (Utils.Utils.IsIOS)
            {
                input.HeightRequest = 40;
            }

            // Same split as the nickname popup: (334 - 40 - 14) / 2 = 140 for a 334-wide popup.
            int buttonSize = (popupWidth_pd - (margin * 2) - 14) / 2;
            Button btnCancel = new Button() { Style = (Xamarin.Forms.Style)Xamarin.Forms.Application.Current.Resources["BUTTON_ROBOTO_REGULAR_16_88"], Margin = new Thickness(0, 0, 7, 0), WidthRequest = buttonSize, HorizontalOptions = LayoutOptions.Start };
            btnCancel.SetBinding(Button.TextProperty, "LanguageVM.Cancel");
            btnCancel.SetBinding(Button.CommandProperty, "CancelTapped");
            btnCancel.Clicked += Finish_Clicked;

            Button btnOk = new Button() { Style = (Xamarin.Forms.Style)Xamarin.Forms.Application.Current.Resources["BUTTON_ROBOTO_REGULAR_16_FF"], Margin = new Thickness(7, 0, 0, 0), WidthRequest = buttonSize, HorizontalOptions = LayoutOptions.End };
            btnOk.SetBinding(Button.TextProperty, "LanguageVM.Ok");
            btnOk.SetBinding(Button.CommandProperty, "OkTapped");
            // OK has its own handler, but it closes the popup exactly as Cancel does. The OK
            // action itself comes from the OkTapped command binding.
            btnOk.Clicked += Ok_Clicked;

            StackLayout stackLayout_OK_CANCEL_BUTTON = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Children = { btnCancel, btnOk },
                Margin = new Thickness(margin, 20, margin, 20),
                HorizontalOptions = LayoutOptions.Fill
            };

            StackLayout stackLayout = new StackLayout()
            {
                WidthRequest = popupWidth_pd,
                HeightRequest = popupHeight_lp,
                BackgroundColor = Color.White,
                Spacing = 0,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Children = { lblRegularCompleteTime, lblRangeCompleteTime, input, stackLayout_OK_CANCEL_BUTTON },
            };

            return stackLayout;
        }
        
        void Input_TextChanged(object sender, TextChangedEventArgs e)
        {
            // No validation runs while the page has no binding context.
            if (BindingContext == null)
                return;

            // An empty field is allowed, so the user can clear it before typing a new number. This
            // check and the decimal check read the entry's current text, not the event's new
            // value.
            if (string.IsNullOrEmpty(input.Text))
                return;

            // Any decimal point is rejected by restoring the old text, so typing '5' then '5.'
            // goes back to '5'.
            if (input.Text.Contains("."))
            {
                input.Text = e.OldTextValue;
                return;
            }

            // TryParse leaves 0 for text it cannot read, such as '-' or a number too large for
            // int. That 0 falls below the range, so this text is reverted as well.
            int number = 0;
            Int32.TryParse(e.NewTextValue, out number);
            // For example, '6' followed by '61' reverts to '6', typing '0' into an empty field
            // restores the empty text, and '60' is kept.
            if (number < 1 || number > 60)
            {
                //Min-max 범위 밖에있다
                input.Text = e.OldTextValue;
            }
        }

        void Finish_Clicked(object sender, EventArgs e)
        {
            OnBackGroundClickedHandle();
        }

        void Ok_Clicked(object sender, EventArgs e)
        {
            OnBackGroundClickedHandle();
        }

        /// <summary>
        /// Detaches the validator before the base close runs, so text changes made from then on are
        /// not reverted.
        /// </summary>
        public override void OnBackGroundClickedHandle()
        {
            input.TextChanged -= Input_TextChanged;
            base.OnBackGroundClickedHandle();
        }
    }
}
