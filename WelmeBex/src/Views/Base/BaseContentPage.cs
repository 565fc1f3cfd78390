/*
 * Base page that puts an action bar above optional page content and binds the page to the view
 * model given by ContentViewModel. The bar's buttons and their visibility bind by name to
 * properties of that view model. IsEventValid drops clicks less than one second apart. While the
 * page is visible it listens for POP, ShowAppSetting and ShowTimeoutPopup messages, and it stops
 * when the page disappears. PageRemoved tells the view model to tear down by sending a DestroyFlag
 * message under its ScreenKey.
 */
using System;
using WelmeBex.Utils;
using Xamarin.Forms;
using WelmeBex.ViewModels.Base;
using Rg.Plugins.Popup.Extensions;
using WelmeBex.ViewModels;
using WelmeBex.Localize.Resource;
using WelmeBex.Views.Customs;

namespace WelmeBex.Views.Base
{
	public abstract class BaseContentPage : ContentPage, IViewLifeCycle
	{
		protected int[] ScreenSize;
		protected int _pagePadding = 5;
		/// <summary>
		/// Set at construction, so any click in the page's first second is rejected as well.
		/// </summary>
		private DateTime _lastClickTime = DateTime.Now;
		private object _lock = new object();
		protected INativeApp _nativeApp;

		public BaseContentPage()
		{
			NavigationPage.SetHasNavigationBar(this, false);
			ScreenSize = DependencyService.Get<INativeApp>().GetScreenSize();
			// Builds the UI from the constructor, so derived overrides of PageContent and
			// ScrollViewContainer are read at that point.
			InitUI();
			if (_nativeApp == null)
			{
				_nativeApp = DependencyService.Get<INativeApp>();
			}
			// The action bar bindings below resolve against this view model, so a page whose
			// ContentViewModel is null gets a bar with unbound visibility and titles.
			BindingContext = ContentViewModel;
		}

		public bool IsEventValid()
		{
			// Make sure no event  is  handled in 1s
			lock (_lock)
			{
				DateTime nowTime = DateTime.Now;
				// Math.Abs also lets a click through when the clock has moved back by a second or
				// more. Example: clicks at 0.0 s and 0.4 s give true then false, and a click at
				// 1.2 s gives true again.
				if (Math.Abs(nowTime.Subtract(_lastClickTime).TotalSeconds) >= 1)
				{
					_lastClickTime = nowTime;
					return true;
				}
				return false;
			}
		}

		protected virtual bool ScrollViewContainer
		{
			get
			{
				return false;
			}
		}

		private void InitUI()
		{
			var content = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				BackgroundColor = Color.White,
				Spacing = 0.0
			};

			content.Children.Add(RenderActionBar());
			if (PageContent != null)
			{
				content.Children.Add(PageContent);
			}

			// we'll use a scrollview on iOS because our
			// content may not fit the screen at times
			if (ScrollViewContainer && Utils.Utils.IsIOS)
			{
				this.Content = new ExtendedScrollView
				{
					Content = content
				};
			}
			else
			{
				this.Content = content;
			}
		}

		/// <summary>
		/// This function is used to create back button, title, setting buttons
		/// </summary>
		/// <returns>Action bar view</returns>
		private View RenderActionBar()
		{
			Image backIcon = new Image
			{
				Source = ImageSource.FromFile("icon_back.png"),
				HeightRequest = 20.0,
				WidthRequest = 20.0,
				Margin = new Thickness(13.0, 0.0, 15.0, 0.0),
				VerticalOptions = LayoutOptions.Center
			};

			Label backButtonTitle = new Label
			{
				Style = (Style)Application.Current.Resources["LABEL_ROBOTO_REGULAR_14_FF"],
				LineBreakMode = LineBreakMode.WordWrap,
				VerticalOptions = LayoutOptions.Center
			};
			// Title text comes from the view model's BackButtonTitle, for example the app-setting
			// title on the settings screen.
			backButtonTitle.SetBinding(Label.TextProperty, "BackButtonTitle");

			var backStackView = new SelectedStackView
			{
				Orientation = StackOrientation.Horizontal
			};
			backStackView.Children.Add(backIcon);
			backStackView.Children.Add(backButtonTitle);

			backStackView.SetBinding(SelectedStackView.OnClickedProperty, "BackButtonClick");
			backStackView.SetBinding(SelectedStackView.IsVisibleProperty, "IsShowBackButton");

			Image settingIcon = new Image
			{
				Source = ImageSource.FromFile("icon_setting.png"),
				HeightRequest = 20.0,
				WidthRequest = 20.0,
				Margin = new Thickness(20.0, 15.0, 0.0, 0.0)
			};

			SelectedBackgroundView settingItemView = new SelectedBackgroundView
			{
				HeightRequest = 50.0,
				WidthRequest = 60.0,
				OnClicked = new Command(() =>
				{
					if (IsEventValid())
					{
						HandleSettingButtonClick();
					}
				})
			};
			settingItemView.Children.Add(settingIcon);
			settingItemView.SetBinding(SelectedBackgroundView.IsVisibleProperty, "IsShowSettingIcon");

			Image callIcon = new Image
			{
				Source = ImageSource.FromFile("icon_call.png"),
				HeightRequest = 20.0,
				WidthRequest = 20.0,
				Margin = new Thickness(20.0, 15.0, 0.0, 0.0)
			};

			SelectedStackView callItemView = new SelectedStackView
			{
				MinimumHeightRequest = 50.0,
				HeightRequest = 50.0,
				WidthRequest = 60.0
			};
			callItemView.Children.Add(callIcon);
			callItemView.SetBinding(SelectedStackView.IsVisibleProperty, "IsShowCallIcon");
			callItemView.OnClicked = new Command(() =>
			{
				if (IsEventValid())
				{
					HandleCallButtonClick();
				}
			});
									
			Image shareIcon = new Image
			{
				Source = ImageSource.FromFile("icon_share.png"),
				HeightRequest = 20.0,
				WidthRequest = 20.0,
				Margin = new Thickness(20.0, 15.0, 0.0, 0.0)
			};

			SelectedBackgroundView shareItemView = new SelectedBackgroundView
			{
				MinimumHeightRequest = 50.0,
				HeightRequest = 50.0,
				WidthRequest = 60.0,
				OnClicked = new Command(() =>
				{
					if (IsEventValid())
					{
						HandleShareButtonClick();
					}
				})
			};
			shareItemView.Children.Add(shareIcon);
			shareItemView.SetBinding(SelectedBackgroundView.IsVisibleProperty, "IsShowShareIcon");

			Image deleteIcon = new Image
			{
				Source = ImageSource.FromFile("icon_delete.png"),
				HeightRequest = 20.0,
				WidthRequest = 20.0,
				Margin = new Thickness(20.0, 15.0, 0.0, 0.0)
			};

			SelectedBackgroundView deleteItemView = new SelectedBackgroundView
			{
				MinimumHeightRequest = 50.0,
				HeightRequest = 50.0,
				WidthRequest = 60.0,
				OnClicked = new Command(() =>
				{
					if (IsEventValid())
					{
						HandleDeleteButtonClick();
					}
				})
			};
			deleteItemView.Children.Add(deleteIcon);
			deleteItemView.SetBinding(SelectedBackgroundView.IsVisibleProperty, "IsShowDeleteIcon");

			// The separator expands to fill the free width, which pushes the icons added after it
			// to the right edge of the bar.
			BoxView separatorView = new BoxView
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			separatorView.SetBinding(BoxView.IsVisibleProperty, "IsShowSeparator");

			StackLayout navigationBar = new StackLayout
			{
				HeightRequest = 50.0,
				MinimumHeightRequest = 50.0,
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.FromHex("#064380")
			};


			navigationBar.Children.Add(backStackView);
			navigationBar.Children.Add(separatorView);
			navigationBar.Children.Add(callItemView);
			navigationBar.Children.Add(settingItemView);
			navigationBar.Children.Add(shareItemView);
			navigationBar.Children.Add(deleteItemView);
			// With a single argument, OnPlatform runs the action only on iOS, adding 20 units of
			// top padding above the bar.
			Device.OnPlatform(() => navigationBar.Padding = new Thickness(0, 20, 0, 0));
			return navigationBar;
		}

		protected virtual View PageContent
		{
			get
			{
				return null;
			}
		}

		protected virtual ScreenViewModel ContentViewModel
		{
			get
			{
				return null;
			}
		}

		public virtual void PageRemoved()
		{
			// The direct cast throws if BindingContext is set to a type other than
			// ScreenViewModel; a null context just skips the message.
			ScreenViewModel screen = (ScreenViewModel)BindingContext;
			if (screen != null)
			{
				MessagingCenter.Send(new NavigationMessage()
				{
					DestroyFlag = true
				}, screen.ScreenKey.ToString());
			}
			// Clearing the binding after the message stops the page from holding the view model it
			// just told to tear down.
			BindingContext = null;
		}

		protected View RenderSeparator(int height = 2)
		{
			return new LineHorizontal();
		}

		protected async void HandleCallButtonClick()
		{
			if (this.Navigation != null)
			{
				await this.Navigation.PushAsync(new ContactDistributorScreen());
			}
		}

		/// <summary>
		/// Empty hook that pages showing the delete icon override; the share hook below works the
		/// same way.
		/// </summary>
		protected virtual void HandleDeleteButtonClick()
		{

		}

		protected virtual void HandleShareButtonClick()
		{

		}

		private void HandleSettingButtonClick()
		{
			// Sends a message rather than pushing directly, so whichever page is currently
			// subscribed pushes the settings screen.
			MessagingCenter.Send(new NavigationMessage(), eNavigationMessage.ShowAppSetting.ToString());
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Subscribing only while the page is visible means pages lower in the stack do not
			// also react. Otherwise one POP message could pop more than once, and ShowAppSetting
			// could push several settings screens.
			SubscribeToMessages();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			UnsubscribeFromMessages();
		}

		protected virtual void SubscribeToMessages()
		{
			MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowTimeoutPopup.ToString(), (navigationMessage) =>
			{
				ShowTimeoutPopup();
			});
			MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.POP.ToString(), (navigationMessage) =>
			{
				if (this.Navigation != null)
				{
					this.Navigation.PopAsync();
				}
			});
			MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowAppSetting.ToString(), (navigationMessage) =>
			{
				if (this.Navigation != null)
				{
					this.Navigation.PushAsync(new AppSettingScreen());
				}
			});

		}

		protected virtual void UnsubscribeFromMessages()
		{
			MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.POP.ToString());
			MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowAppSetting.ToString());
			MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowTimeoutPopup.ToString());
		}

		private async void ShowTimeoutPopup()
		{
			// An error confirmation with only an OK button; the other button's text is passed as
			// empty.
			var confirmVM = new BaseConfirmViewModel("icon_error.png", AppResources.UPDATE_NICK_NAME_TIMEOUT_MESSAGE, string.Empty, AppResources.OK);
			await Navigation.PushPopupAsync(new ConfirmPopupPage(confirmVM), true);
		}
	}
}
