/*
 * Builds a confirmation popup from a BaseConfirmViewModel: an optional icon, title and message,
 * then an OK button and a Cancel button, all bound to the model by property name and passed with
 * the model to the base SetViewContent. Either button runs its bound command and also calls
 * Finish_Clicked, which closes the popup only when the model's IsEventValid returns true. Closing
 * goes through OnBackGroundClickedHandle, which raises DidPopupClosed before the base handler
 * runs.
 */
using System;

using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using WelmeBex.Views.Customs;
using WelmeBex.Utils;
using WelmeBex.Views.Base;
using WelmeBex.ViewModels.Base;

namespace WelmeBex
{
	public class ConfirmPopupPage : BaseStackPopupPage
	{
		/// <summary>
		/// Kept so the builder can read the model's current values directly, outside the bindings,
		/// and so Finish_Clicked can ask IsEventValid.
		/// </summary>
		private BaseConfirmViewModel _bindingContext;
        /// <summary>
        /// Optional listener raised on every close through OnBackGroundClickedHandle. Null means no
        /// listener, and the close still goes ahead.
        /// </summary>
        public PopupClosing DidPopupClosed;
        /// <summary>
        /// Read by OnBackButtonPressed. The default true lets the back press get its default
        /// handling, and false makes the page consume it.
        /// </summary>
        public bool IsBack = true;

        public ConfirmPopupPage (BaseConfirmViewModel vm) {
			this._bindingContext = vm;
			this.SetViewContent(CreateConfirmView(), vm, eNavigationMessage.CloseShutdownTimePopup, false);
		}

		private View CreateConfirmView()
		{
			// Element 0 of the screen size, less 26 units. For example, 375 gives a popup width of
			// 349.
			int screenWidth = DependencyService.Get<INativeApp>(DependencyFetchTarget.GlobalInstance).GetScreenSize()[0] - 26;
			Image imageIcon = new Image () { 
				WidthRequest = 72,
				HeightRequest = 64,
				HorizontalOptions = LayoutOptions.Center,
				Margin = new Thickness(0, 56, 0, 0)
			};
			imageIcon.SetBinding (Image.SourceProperty, "ImageIcon");
			// Visibility is computed once, at build time. If ImageIcon changes later, the binding
			// updates the source but the icon's visibility stays as it was.
			imageIcon.IsVisible = _bindingContext.ImageIcon != null;

			Label titleLabel = new Label ()
			{
				Style = (Style)Xamarin.Forms.Application.Current.Resources ["LABEL_ROBOTO_MEDIUM_16_44"],
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				Margin = new Thickness (13, 30, 13, 0)
			};
			titleLabel.SetBinding (Label.TextProperty, "Title");
			// Checked only at build time, like the icon. An empty or null Title at construction
			// hides the label for good.
			titleLabel.IsVisible = !string.IsNullOrEmpty(_bindingContext.Title);

			Label messageLabel = new Label () 
			{
				Style = (Style)Xamarin.Forms.Application.Current.Resources ["LABEL_ROBOTO_MEDIUM_16_88"],
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				Margin = new Thickness (13, 10, 13, 0)
			};
			messageLabel.SetBinding (Label.TextProperty, "Message");
			messageLabel.IsVisible = !string.IsNullOrEmpty(_bindingContext.Message);

			Button okButton = new Button () 
			{
				Style = (Style)Xamarin.Forms.Application.Current.Resources ["BUTTON_ROBOTO_REGULAR_16_FF"],
				Margin = new Thickness (20, 30, 20, 20),
				HorizontalOptions = LayoutOptions.FillAndExpand,
			};
			okButton.SetBinding (Button.TextProperty, "Ok");
			okButton.SetBinding (Button.CommandProperty, "OkClick");
			// Both buttons share Finish_Clicked, so OK and Cancel close the popup the same way.
			okButton.Clicked += Finish_Clicked;

			Button cancelButton = new Button () 
			{
				Style = (Style)Xamarin.Forms.Application.Current.Resources ["BUTTON_ROBOTO_REGULAR_16_44"],
				Margin = new Thickness (20, 0, 20, 20),
				HorizontalOptions = LayoutOptions.FillAndExpand,
			};
			cancelButton.SetBinding (Button.TextProperty, "Cancel");
			cancelButton.SetBinding (Button.CommandProperty, "CancelClick");
			cancelButton.Clicked += Finish_Clicked;
			// Unlike the icon and labels, this visibility is bound, so it follows later changes to
			// IsShowCancelButton.
			cancelButton.SetBinding (Button.IsVisibleProperty, "IsShowCancelButton");

			var stackLayout = new StackLayout {
				WidthRequest = screenWidth,
				BackgroundColor = Color.White,
				Spacing = 0,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Children = { imageIcon, titleLabel, messageLabel, okButton, cancelButton }
			};

			return stackLayout;
		}

		private void Finish_Clicked(object sender, EventArgs e)
		{
            // When IsEventValid returns false, the click still runs the bound command but the
            // popup stays open.
            if (_bindingContext.IsEventValid())
            {
                OnBackGroundClickedHandle();
            }
        }

		public override void OnBackGroundClickedHandle()
		{
            if (DidPopupClosed != null)
            {
				// Raised before the base handler, so the listener runs while the popup has not yet
				// been handed to the base close logic.
				DidPopupClosed ();
            }
            base.OnBackGroundClickedHandle ();
        }

		protected override bool OnBackButtonPressed()
		{
            // Returns the opposite of IsBack. True marks the back press as handled, false leaves
            // it to the default behaviour.
            return !IsBack;
        }

		/// <summary>
		/// Parameterless signature for DidPopupClosed, so listeners learn only that a close
		/// happened.
		/// </summary>
		public delegate void PopupClosing();
    }
}
