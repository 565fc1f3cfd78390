/*
 * Shows a white popup centred on screen. It holds a bold shutdown-time title, a time-limit
 * caption, a centred text entry, and Cancel and OK buttons side by side, with texts bound to
 * LanguageVM on the view model. Each element is placed at absolute coordinates built from
 * vPadding, and the container height is the sum of the same pieces.
 */
using WelmeBex.ViewModels;
using WelmeBex.Views.Base;
using WelmeBex.Utils;
using WelmeBex.Views.Customs;
using Xamarin.Forms;

namespace WelmeBex
{
    public class ShutdownTimePopupPage:BasePopupPage
    {
		private int vPadding = 20;

		public ShutdownTimePopupPage(RSIndividualMenuViewModel vm)
        {
            SetViewContent(CreateShutdownTimeView(), vm, eNavigationMessage.CloseShutdownTimePopup);
        }

        private View CreateShutdownTimeView()
        {
            var pageContainerLayout = new AbsoluteLayout()
            {
                BackgroundColor = Color.White,
            };

            int phoneScreenWidth = DependencyService.Get<INativeApp>().GetScreenSize()[0] - 30;
            // Stacks padding, title 30, gap 10, caption 30, padding, entry 40, padding, buttons 40
            // and padding, which gives 230 with vPadding at 20.
            int pageContainerHeight = vPadding + 30 + 10 + 30 + vPadding + 40 + vPadding + 40 + vPadding;

            AbsoluteLayout.SetLayoutBounds(
                bindable: pageContainerLayout,
                bounds: new Rectangle(
                    x: 0.5,
                    y: 0.5,
                    width: phoneScreenWidth,
                    height: pageContainerHeight));
            AbsoluteLayout.SetLayoutFlags(bindable: pageContainerLayout,
                                               flags: AbsoluteLayoutFlags.PositionProportional);

            var lbl_shutdown_time = new BaseLabel()
            {
                FontSize = 15,
                TextColor = Color.FromHex("#444444"),
				FontAttributes = FontAttributes.Bold
            };
			lbl_shutdown_time.SetBinding(Label.TextProperty, "LanguageVM.ShutdownTime");
			// WidthProportional makes 0.8 a fraction of the container width, while x, y and the
			// height of 30 stay absolute.
			AbsoluteLayout.SetLayoutBounds(lbl_shutdown_time, new Rectangle(vPadding, vPadding, 0.8, 30));
			AbsoluteLayout.SetLayoutFlags(lbl_shutdown_time, AbsoluteLayoutFlags.WidthProportional);
			pageContainerLayout.Children.Add(lbl_shutdown_time);

			var lbl_time_limit = new BaseLabel()
			{
				FontSize = 14,
				Text= "0 - 20 minutes",
				TextColor = Color.FromHex("#888888"),
				FontAttributes = FontAttributes.Bold
			};
			lbl_time_limit.SetBinding(Label.TextProperty, "LanguageVM.TimeLimit");
			AbsoluteLayout.SetLayoutBounds(lbl_time_limit, new Rectangle(vPadding, vPadding + 30 + 10, 0.8, 30));
			AbsoluteLayout.SetLayoutFlags(lbl_time_limit, AbsoluteLayoutFlags.WidthProportional);
			pageContainerLayout.Children.Add(lbl_time_limit);

			// The entry sits at 20 + 30 + 10 + 30 + 20 = 110, which is 20 below the caption's
			// bottom edge at 90.
			float shutdownTimeYLoc = vPadding + 30 + 10 + 30 + vPadding;
			BorderEntry shutdownTimeEntry = new BorderEntry()
            {
                BorderEntryColorHex = "#064380",
                FontFamily = "Roboto",
                FontSize = 20,
                HorizontalTextAlignment = TextAlignment.Center
			};
            // Only iOS gets an explicit 40 height; other platforms keep the entry's own height
            // inside the 40-high slot.
            if (Utils.Utils.IsIOS)
            {
                shutdownTimeEntry.HeightRequest = 40;
            }

			AbsoluteLayout.SetLayoutBounds(shutdownTimeEntry, new Rectangle(vPadding, shutdownTimeYLoc, phoneScreenWidth - (vPadding * 2), 40));
			pageContainerLayout.Children.Add(shutdownTimeEntry);

			// The buttons start 20 below the entry: 110 + 40 + 20 = 170, and end at 210 within the
			// 230 height.
			float buttonYLoc = shutdownTimeYLoc + 40 + 20;
			// The two buttons share the inner width less a 13 gap, computed in integers before the
			// conversion to float. A container 330 wide gives (330 - 40 - 13) / 2 = 138, and the
			// half is dropped.
			float buttonWidth = (phoneScreenWidth - (vPadding * 2) - 13) / 2;
            var cancelButton = new Button()
            {
                FontFamily = "Roboto",
                FontSize = 15,
                BackgroundColor = Color.FromHex("#F2F2F2"),
                TextColor = Color.FromHex("#888888")
            };
			cancelButton.SetBinding(Button.TextProperty, "LanguageVM.Cancel");
			AbsoluteLayout.SetLayoutBounds(cancelButton, new Rectangle(vPadding, buttonYLoc, buttonWidth, 40));
			pageContainerLayout.Children.Add(cancelButton);

            var okButton = new Button()
            {
                Text = "OK",
                FontFamily = "Roboto",
                FontSize = 15,
                BackgroundColor = Color.FromHex("#03AAD6"),
                TextColor = Color.White
            };
			okButton.SetBinding(Button.TextProperty, "LanguageVM.OK");
			// OK starts after Cancel and the gap, at 20 + 138 + 13 = 171 in that example. With the
			// same width formula it ends at 309, one unit short of the 310 inner edge because of
			// the dropped half.
			AbsoluteLayout.SetLayoutBounds(okButton, new Rectangle(vPadding + buttonWidth + 13, buttonYLoc, (phoneScreenWidth - (vPadding * 2) - 13) / 2, 40));
			pageContainerLayout.Children.Add(okButton);
            return pageContainerLayout;
        }
    }
}
