/*
 * A popup page base that wraps caller-supplied content in a tinted container, closes itself when
 * that container is tapped, and ignores such taps until its opening animation has finished.
 * SetViewContent stores the content and view model and builds the container. OnAppearing animates
 * the stored content and then marks the page as shown. OnBackGroundClickedHandle removes the popup
 * and clears the view model, and OnDisappearing resets the shown flag.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using System.Threading.Tasks;
using WelmeBex.Utils;
using WelmeBex.ViewModels.Base;
using WelmeBex.Views.Customs;

namespace WelmeBex.Views.Base
{
	public class BaseStackPopupPage : PopupPage
	{
		private View viewContent;
		private ScreenViewModel screenVM;
		private bool _tapOutSideToClose = true;
		/// <summary>
		/// Becomes true 200 ms after the popup animation's completion callback and false again on
		/// disappearing; until then background taps do nothing.
		/// </summary>
		private bool _didAppear;

		public BaseStackPopupPage ()
		{
		}

		protected void HiddenStatusBar()
		{
			MessagingCenter.Send<NavigationMessage>(new NavigationMessage(), eNavigationMessage.iOSHiddenStatusBar.ToString());
		}

		protected void ShowStatusBar()
		{
			MessagingCenter.Send<NavigationMessage>(new NavigationMessage(), eNavigationMessage.iOSShowStatusBar.ToString());
		}

		public bool TapOutSideToClose
		{
			get
			{
				return _tapOutSideToClose;
			}
			set
			{
				_tapOutSideToClose = value;
			}
		}

		public ScreenViewModel ScreenVM
		{
			get
			{
				return screenVM;
			}
		}

		public void SetViewContent(View content, ScreenViewModel vm, eNavigationMessage message, bool scrollViewContainer = false)
		{
			HasSystemPadding = false;
			viewContent = content;
			screenVM = vm;
			// When either argument is null the fields are still overwritten, but Content and
			// BindingContext keep their previous values.
			if (viewContent != null && vm != null)
			{

				View container = null;
				if (!scrollViewContainer)
				{
					container = new StackLayout()
					{
						Children = { viewContent }
					};
				}
				else
				{
					container = new ExtendedScrollView { Content = viewContent };
				}
				container.BackgroundColor = Color.FromHex("#80000000");

				container.GestureRecognizers.Add(new TapGestureRecognizer
				{
					Command = new Command(() =>
					{
						if (TapOutSideToClose)
						{
							OnBackGroundClickedHandle();
						}
					})
				});
				viewContent.GestureRecognizers.Add(new TapGestureRecognizer
				{
					Command = new Command(() =>
					{
					})
				});
				this.Content = container;
				this.BindingContext = screenVM;
			}
		}

		/// <summary>
		/// Does nothing unless SetViewContent was called with scrollViewContainer true, because
		/// only then is Content an ExtendedScrollView; otherwise scrolls after a 500 ms wait.
		/// </summary>
		protected async void scrollToBottom()
		{
			var scrollView = this.Content as ExtendedScrollView;
			if (scrollView != null)
			{
				await Task.Delay(500);
				scrollView.ScrollToBottomDelegate();
			}
		}

		/// <summary>
		/// Returns early before the appear animation completes, so a tap during opening cannot
		/// remove the page; after removal ScreenVM reads null.
		/// </summary>
		public virtual async void OnBackGroundClickedHandle()
		{
			if (!_didAppear)
			{
				return;
			}
			if (Navigation != null)
			{
				await Navigation.RemovePopupPageAsync(this);
			}
			this.BindingContext = null;
			screenVM = null;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Without content no animation runs, so _didAppear stays false and background taps
			// never close the page.
			if (viewContent != null)
			{
				CustomAnimation.ExecutePopupAnimation(viewContent, Content, async () =>
				{
					await Task.Delay(200);
					_didAppear = true;
				}

				);
			}
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			_didAppear = false;
		}

	}
}
