/*
 * Builds a popup for editing a heating item's nickname. It has two bound labels, an entry bound to
 * the item's HeatTitle, and Cancel/OK buttons bound to the view model's CancelTapped and OkTapped
 * commands. The constructor builds the view first and then passes it, with the view model, to
 * SetViewContent. Typing is capped at 64 characters by undoing any longer edit. Both buttons close
 * through OnBackGroundClickedHandle, while the OnBackgroundClicked override detaches the length
 * check before calling its base.
 */
using System;
using Xamarin.Forms;
using WelmeBex.ViewModels;
using WelmeBex.Converter;
using WelmeBex.Views.Base;
using WelmeBex.Utils;

namespace WelmeBex
{
    /// <summary>
    /// Nick Name 팝업 페이지
    /// </summary>
    public class NickNamePopupPage : BaseStackPopupPage
    {
        /// <summary>
        /// Kept as a field so the OnBackgroundClicked override can detach its TextChanged handler.
        /// </summary>
        Entry input;
        public NickNamePopupPage(HeatingConditionItem vm)
        {
            SetViewContent(CreateView(), vm, eNavigationMessage.CloseShutdownTimePopup, false);
        }

        View CreateView()
        {
            // The first value of the screen size is used as the width. The popup is that width
            // minus 26 (the 20 margin plus 6), so a width of 360 gives 334.
            int[] size = DependencyService.Get<INativeApp>().GetScreenSize();
            int margin = 20;
            int popupWidth_pd = size[0] - (margin + 6);

            // Styles are looked up by key in the application resources, and a missing key makes
            // the dictionary indexer throw.
            Label lblEditNickName = new Label() { Style = (Xamarin.Forms.Style)Xamarin.Forms.Application.Current.Resources["LABEL_ROBOTO_MEDIUM_16_44"], Margin = new Thickness(margin, 10, margin, 0) };
            lblEditNickName.SetBinding(Label.TextProperty, "LanguageVM.EditNickName");

            Label lblRuleNickName = new Label() { Style = (Xamarin.Forms.Style)Xamarin.Forms.Application.Current.Resources["LABEL_ROBOTO_MEDIUM_16_88"], Margin = new Thickness(margin, 10, margin, 0) };
            lblRuleNickName.SetBinding(Label.TextProperty, "LanguageVM.RuleNickName");

            input = new Entry
            {
                TextColor = Color.FromHex("#888888"),
                FontSize = 20,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(margin, 20, margin, 0)
            };

            // Removing the handler before adding it keeps exactly one subscription, even if this
            // method ran again.
            input.TextChanged -= Input_TextChanged;
            input.TextChanged += Input_TextChanged;

            // Entry text binds two-way by default, so every accepted edit goes straight into
            // HeatTitle.
            input.SetBinding(Entry.TextProperty, "HeatTitle");
            input.SetBinding(Entry.PlaceholderProperty, "HeatTitle", converter: new StringDisplayConverter("HeatTitle"));

            // Only iOS gets a fixed entry height of 40; other platforms keep the default height.
            if (Utils.Utils.IsIOS)
            {
                input.HeightRequest = 40;
            }

            // The two buttons split the inner width equally after the 20 side margins and the 7+7
            // gap between them. With a 334 popup this is (334 - 40 - 14) / 2 = 140, and integer
            // division drops any half.
            int buttonSize = (popupWidth_pd - (margin * 2) - 14) / 2;
            Button btnCancel = new Button() { Style = (Xamarin.Forms.Style)Xamarin.Forms.Application.Current.Resources["BUTTON_ROBOTO_REGULAR_16_88"], Margin = new Thickness(0, 0, 7, 0), WidthRequest = buttonSize, HorizontalOptions = LayoutOptions.Start };
            btnCancel.SetBinding(Button.TextProperty, "LanguageVM.Cancel");
            // Each button runs its bound command, and its Clicked handler closes the popup.
            btnCancel.SetBinding(Button.CommandProperty, "CancelTapped");
            btnCancel.Clicked += Finish_Clicked;

            Button btnOk = new Button() { Style = (Xamarin.Forms.Style)Xamarin.Forms.Application.Current.Resources["BUTTON_ROBOTO_REGULAR_16_FF"], Margin = new Thickness(7, 0, 0, 0), WidthRequest = buttonSize, HorizontalOptions = LayoutOptions.End };
            btnOk.SetBinding(Button.TextProperty, "LanguageVM.Ok");
            btnOk.SetBinding(Button.CommandProperty, "OkTapped");
            btnOk.Clicked += Finish_Clicked;

            StackLayout stackLayout_OK_CANCEL_BUTTON = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.Fill,
                Orientation = StackOrientation.Horizontal,
                Children = { btnCancel, btnOk },
                Margin = new Thickness(margin, 20, margin, 20)
            };

            StackLayout stackLayout = new StackLayout()
            {
                WidthRequest = popupWidth_pd,
                BackgroundColor = Color.White,
                Spacing = 0,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Children = { lblEditNickName, lblRuleNickName, input, stackLayout_OK_CANCEL_BUTTON },
            };

            return stackLayout;
        }

        void Input_TextChanged(object sender, TextChangedEventArgs e)
        {
            // No length check runs while the page has no binding context.
            if (BindingContext == null)
                return;


            // An edit that passes 64 characters is undone by restoring the old text, such as a
            // 65th typed character or a long paste. Restoring fires this handler again with the
            // shorter old value, which passes. Null or empty text is never rejected.
            if (!String.IsNullOrEmpty(e.NewTextValue) && e.NewTextValue.Length > 64)
            {
                ((Entry)sender).Text = e.OldTextValue;
            }
        }

        void Finish_Clicked(object sender, EventArgs e)
        {
            OnBackGroundClickedHandle();
        }

        /// <summary>
        /// Detaches the length check before the base handling runs, so later text changes are no
        /// longer reverted.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            input.TextChanged -= Input_TextChanged;
            return base.OnBackgroundClicked();
        }
    }
}
