/*
 * Builds a white, fixed-size confirmation popup and hands it to the base popup class along with
 * the view model and the CloseBladeResetPopup message. The message and button texts are bound by
 * path under LanguageVM. The YES button is also bound to ExecuteResetBlade. YES and NO both close
 * the popup through Finish_Clicked, which calls the base OnBackGroundClickedHandle. All positions
 * come from a few fixed offsets measured from the top of the popup.
 */
using System;
using WelmeBex.Utils;
using WelmeBex.Views.Base;
using WelmeBex.Views.Customs;
using Xamarin.Forms;
using WelmeBex.ViewModels;

namespace WelmeBex
{
    public class BladeResetPopupPage:BasePopupPage
    {
		/// <summary>
		/// Inset on each side of the buttons. With a screen width of 400, the popup is 370 wide and
		/// each button is 370 - 40 = 330.
		/// </summary>
		private int vPadding = 20;

		public BladeResetPopupPage(RSIndividualMenuViewModel vm)
        {
            // The view is built first and then passed to SetViewContent, so the layout already
            // exists when the base class takes it.
            SetViewContent(CreateBladeResetView(vm), vm, eNavigationMessage.CloseBladeResetPopup);
        }

        private View CreateBladeResetView(RSIndividualMenuViewModel vm)
        {
            var pageContainerLayout = new AbsoluteLayout()
            {
                BackgroundColor = Color.White,
            };

            // Popup width is the screen width minus 30, centred by the proportional position
            // below.
            int phoneScreenWidth = DependencyService.Get<INativeApp>().GetScreenSize()[0] - 30;
            int pageContainerHeight = 286;

            // Y offset of the YES button. The message is vertically centred in the space above it:
            // (126 - 30) / 2 = 48.
            float okButtonY = 126f;
            // Only the position is proportional, so (0.5, 0.5) centres the popup while the width
            // and height stay absolute pixels.
            AbsoluteLayout.SetLayoutBounds(
                bindable: pageContainerLayout,
                bounds: new Rectangle(
                    x: 0.5,
                    y: 0.5,
                    width: phoneScreenWidth,
                    height: pageContainerHeight));
            AbsoluteLayout.SetLayoutFlags(bindable: pageContainerLayout,
                                                 flags: AbsoluteLayoutFlags.PositionProportional);

            var confirm_message = new BaseLabel()
            {
                FontSize = 15,
                TextColor = Color.FromHex("#444444"),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            confirm_message.SetBinding(Label.TextProperty, "LanguageVM.BladeResetMessage");
            // The message spans the full popup width, and its top sits at y 48.
            AbsoluteLayout.SetLayoutBounds(confirm_message, new Rectangle(0, (okButtonY - 30) / 2, 1, 30));
            // Only the width is proportional (1 = full popup width); x, y and height are absolute.
            AbsoluteLayout.SetLayoutFlags(confirm_message, AbsoluteLayoutFlags.WidthProportional);
            pageContainerLayout.Children.Add(confirm_message);

            var okButton = new Button()
            {
                FontFamily = "Roboto",
                FontSize = 15,
                BackgroundColor = Color.FromHex("#03AAD6"),
                TextColor = Color.White
            };
            okButton.SetBinding(Button.TextProperty, "LanguageVM.YES");
            // The command binding runs ExecuteResetBlade, and the Clicked handler below closes the
            // popup independently of it.
            okButton.SetBinding(Button.CommandProperty, "ExecuteResetBlade");
            // Both buttons close the popup. YES also runs ExecuteResetBlade through its bound
            // command.
            okButton.Clicked += (sender, e) =>
            {
                Finish_Clicked(sender, e);
            };
            // An x of 0.5 with XProportional centres the button horizontally. Its width is
            // absolute, which leaves vPadding on each side.
            AbsoluteLayout.SetLayoutBounds(okButton, new Rectangle(0.5, okButtonY, phoneScreenWidth - (vPadding * 2), 50));
            AbsoluteLayout.SetLayoutFlags(okButton, AbsoluteLayoutFlags.XProportional);
            pageContainerLayout.Children.Add(okButton);

            var cancelButton = new Button()
            {
                FontFamily = "Roboto",
                FontSize = 15,
                BackgroundColor = Color.FromHex("#F2F2F2"),
                TextColor = Color.FromHex("#444444")
            };
            cancelButton.SetBinding(Button.TextProperty, "LanguageVM.NO");
            // NO has no command binding, so all it does is close the popup.
            cancelButton.Clicked += (sender, e) =>
            {
                Finish_Clicked(sender, e);
            };
            // The NO button sits one button height (50) plus a 20 gap below YES: 126 + 70 = 196.
            // Its bottom is at 246, inside the 286 height.
            float cancelButtonY = okButtonY + 50.0f + 20.0f;
            AbsoluteLayout.SetLayoutBounds(cancelButton, new Rectangle(0.5, cancelButtonY, phoneScreenWidth - (vPadding * 2), 50));
            AbsoluteLayout.SetLayoutFlags(cancelButton, AbsoluteLayoutFlags.XProportional);
            pageContainerLayout.Children.Add(cancelButton);

            return pageContainerLayout;
        }

        /// <summary>
        /// Ignores its sender and arguments, so it is shared by both buttons.
        /// </summary>
        private void Finish_Clicked(object sender, EventArgs e)
        {
            OnBackGroundClickedHandle();
		}
    }
}
