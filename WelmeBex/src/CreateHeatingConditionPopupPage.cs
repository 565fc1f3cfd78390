/*
 * Shows a 300-high white popup centred on screen with a bound title and two stacked buttons. Each
 * button runs its bound view-model command and also closes the popup through
 * OnBackGroundClickedHandle.
 */
using System;
using WelmeBex.ViewModels;
using WelmeBex.Utils;
using WelmeBex.Views.Base;
using WelmeBex.Views.Customs;

using Xamarin.Forms;

namespace WelmeBex
{
	public class CreateHeatingConditionPopupPage : BasePopupPage
	{
		private View CreatePopupView(int step)
		{
			var pageContainerLayout = new AbsoluteLayout()
			{
				BackgroundColor = Color.White,
			};

			int phoneScreenWidth = DependencyService.Get<INativeApp>().GetScreenSize()[0] - 30;
			int pageContainerHeight = 300;

			// PositionProportional turns x and y of 0.5 into fractions that centre the box. The
			// width (screen width minus 30) and the height of 300 stay in device units.
			AbsoluteLayout.SetLayoutBounds(
				bindable: pageContainerLayout,
				bounds: new Rectangle(
					x: 0.5,
					y: 0.5,
					width: phoneScreenWidth,
					height: pageContainerHeight));
			AbsoluteLayout.SetLayoutFlags(bindable: pageContainerLayout,
											   flags: AbsoluteLayoutFlags.PositionProportional);

			var viewTitle = new BaseLabel
			{
				FontSize = 14,
				FontAttributes = FontAttributes.None,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center
			};
			viewTitle.SetBinding(Label.TextProperty, "PopupTitle");
			AbsoluteLayout.SetLayoutBounds(viewTitle, new Rectangle(vPadding, 50, phoneScreenWidth - (vPadding * 2), 50));

			var processButton = new Button()
			{
				FontFamily = "Roboto",
				FontSize = 15,
				BackgroundColor = Color.FromHex("#03AAD6"),
				TextColor = Color.White
			};
			processButton.SetBinding(Button.TextProperty, "ProcessButton");
			processButton.SetBinding(Button.CommandProperty, "ProcessCommand");
			processButton.Clicked += Finish_Clicked;
			float processButtonY = 150.0f;
			// XProportional with x 0.5 centres the button horizontally while y stays absolute at
			// 150. The width is the container width minus 20 on each side.
			AbsoluteLayout.SetLayoutBounds(processButton, new Rectangle(0.5, processButtonY, phoneScreenWidth - (vPadding * 2), 50));
			AbsoluteLayout.SetLayoutFlags(processButton, AbsoluteLayoutFlags.XProportional);

			var cancelButton = new Button()
			{
				FontFamily = "Roboto",
				FontSize = 15,
				BackgroundColor = Color.FromHex("#F2F2F2"),
				TextColor = Color.FromHex("#444444")
			};
			cancelButton.SetBinding(Button.TextProperty, "CancelButton");
			cancelButton.SetBinding(Button.CommandProperty, "CancelCommand");
			cancelButton.Clicked += Finish_Clicked;
			// Cancel starts 20 below the 50-high process button, at 150 + 50 + 20 = 220, and ends
			// at 270 inside the 300 height.
			float cancelButtonY = processButtonY + 50.0f + 20.0f;
			AbsoluteLayout.SetLayoutBounds(cancelButton, new Rectangle(0.5, cancelButtonY, phoneScreenWidth - (vPadding * 2), 50));
			AbsoluteLayout.SetLayoutFlags(cancelButton, AbsoluteLayoutFlags.XProportional);

			pageContainerLayout.Children.Add(viewTitle);
			pageContainerLayout.Children.Add(processButton);
			pageContainerLayout.Children.Add(cancelButton);

			return pageContainerLayout;
		}

		private void Finish_Clicked(object sender, EventArgs e)
		{
			OnBackGroundClickedHandle();
		}

		/// <summary>
		/// Field initializers run before the constructor body, so vPadding is already 20 when the
		/// constructor calls CreatePopupView.
		/// </summary>
		private int vPadding = 20;

		public CreateHeatingConditionPopupPage(int step, CreateHeatingConditionViewModel vm)
		{
			SetViewContent(CreatePopupView(step), vm, eNavigationMessage.CloseCreateHeatingCondtionPopup);
		}
	}
}
