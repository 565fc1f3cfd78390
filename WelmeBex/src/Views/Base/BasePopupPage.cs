/*
 * Shows a popup with its content over a translucent full-screen backdrop, and a tap on the
 * backdrop closes it. SetViewContent must run before the popup appears, and both the view and the
 * view model must be non-null. Otherwise Content and BindingContext stay unset, and OnAppearing
 * skips the entry animation.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Rg.Plugins.Popup.Extensions;
using WelmeBex.Utils;
using WelmeBex.ViewModels.Base;

namespace WelmeBex.Views.Base
{
	public class BasePopupPage : PopupPage
	{
		#region Private fields
		private View viewContent;
		private ScreenViewModel screenVM;
		#endregion

		#region Properties, Indexers
		public ScreenViewModel ScreenVM
		{
			get
			{
				return screenVM;
			}
		}
		#endregion

		public void SetViewContent(View content, ScreenViewModel vm, eNavigationMessage message)
		{
			// Without system padding, the overlay also covers the status bar area.
			HasSystemPadding = false;
			viewContent = content;
			screenVM = vm;
			if (viewContent != null
				&& vm != null)
			{
				AbsoluteLayout absoluteLayout = new AbsoluteLayout();
				absoluteLayout.BackgroundColor = Color.FromHex("#80000000");
				// Backdrop sits behind the content so taps on the content do not reach it.
				BoxView backdrop = new BoxView();
				// Proportional bounds of (0, 0, 1, 1) stretch the backdrop over the whole layout.
				// The content is added after it, so it sits on top.
				absoluteLayout.Children.Add(backdrop, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
				absoluteLayout.Children.Add(viewContent);
				backdrop.GestureRecognizers.Add(new TapGestureRecognizer()
				{
					Command = new Command(() =>
					{
						OnBackGroundClickedHandle();
					})
				});
				Content = absoluteLayout;
				BindingContext = screenVM;
			}
		}

		/// <summary>
		/// Virtual so that a popup which must stay open can override the backdrop tap.
		/// </summary>
		public virtual async void OnBackGroundClickedHandle()
		{
			if (this.Navigation != null)
            {
                await this.Navigation.RemovePopupPageAsync(this);
			}
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			if (viewContent != null)
			{
				// Runs on every appearance, so the entry animation plays again each time the popup
				// is shown.
				CustomAnimation.ExecutePopupAnimation(viewContent, Content, null);
			}
		}
	}
}
