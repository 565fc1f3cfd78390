/*
 * Builds and runs a device menu page with a loading indicator, a settings section and a menu
 * section, all bound by name to a lazily created CTIndividualMenuViewModel. The view model is
 * created in the constructor, and the content tree is built on first access to ContentView. The
 * settings and menu sections are built after short async delays, then appended on the main thread.
 * MessagingCenter messages from the view model open popups, push screens and move the marker line
 * over the scroll wheel. Two confirmation channels (ConfirmRotate and CTConfirmNotify) are
 * one-shot subscriptions that the page re-arms when the user answers the popup.
 */
using WelmeBex.Converter;
using WelmeBex.Localize.Resource;
using WelmeBex.Models;
using WelmeBex.Utils;
using static WelmeBex.Utils.Constants;
using WelmeBex.ViewModels;
using WelmeBex.ViewModels.Base;
using WelmeBex.Views.Customs;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace WelmeBex.Views
{
	public class CTIndividualMenuScreen : ScreenTemplate
	{
		#region Fields
		/// <summary>
		/// Marker line drawn over the scroll wheel; assigned in RenderSettingView and moved by
		/// OnTranslateNotify, which does nothing while it is still null.
		/// </summary>
		Label _line;
		CTIndividualMenuViewModel _viewModel;
		View _content;
		StackLayout loadingView;
		/// <summary>
		/// Both containers are created asynchronously after a delay, so OnAppearing null-checks
		/// them before toggling visibility on iOS.
		/// </summary>
		StackLayout settingContainer;
		StackLayout menuContainer;
		#endregion

		#region Size
		/// <summary>
		/// Padding is 13 when ScreenSize[0] is at least 350, otherwise 5; it drives the section
		/// padding, column widths and menu button widths below.
		/// </summary>
		int _horizontalPadding
		{
			get
			{
				if (ScreenSize[0] >= 350)
				{
					return 13;
				}
				return 5;
			}
		}

		int _sessionVerticalMargin
		{
			get
			{
				return 5;
			}
		}

		int _itemVerticalMargin
		{
			get
			{
				if (ScreenSize[1] >= 640)
				{
					return 5;
				}
				return 2;
			}
		}

		int _cellSpacing
		{
			get
			{
				if (ScreenSize[1] >= 640)
				{
					return 10;
				}
				return 5;
			}
		}

		int _cellHeight
		{
			get
			{
				return  55 + 2 * _itemVerticalMargin;
			}
		}

		int _cellWidth
		{
			get
			{
				return (ScreenSize[0] - _horizontalPadding * 3) / 2;
			}
		}

		int _menuItemHeight
		{
			get
			{
				return 20;
			}
		}

		bool _isBigSize
		{
			get
			{
				return ScreenSize[1] >= 640;
			}
		}

		int _heightLeftControl
		{
			get
			{
				// Total height of the AbsoluteLayout holding the wheel: the wheel, its pointer and
				// 6 units spare. For ScreenSize[1] = 600 this is 200 + 8 + 6 = 214.
				return (int)_heightScrollWheel + _heightScrollWheelPointer + 6;
			}
		}

		float _heightScrollWheel
		{
			get
			{

				// The scroll wheel is square, and this is both its height and width; a third of
				// ScreenSize[1], e.g. 200 for 600.
				return ScreenSize[1] / 3;
			}
		}

		int _heightScrollWheelPointer
		{
			get
			{
				if (ScreenSize[1] >= 640)
				{
					return 15;
				}
				return 8;
			}
		}

		/// <summary>
		/// Extra upward offset for the wheel block in the AbsoluteLayout: 6 when ScreenSize[1] is
		/// at least 640, 13 below that.
		/// </summary>
		int _plus
		{
			get
			{
				if (ScreenSize[1] >= 640)
				{
					return 6;
				}
				return 13;
			}
		}
		#endregion

		#region Override Methods + Variables
		/// <summary>
		/// Builds the header refresh button, whose icon and enabled state follow IsBleConnected
		/// through ImageDisplayConverter.
		/// </summary>
		protected override View ViewRenderRightHeaderItem()
		{
			//Refresh
			var imageRefresh = new Customs.ImageButton
			{
				Source = ImageSource.FromFile("ic_refresh_off.png"),
				Aspect = Aspect.AspectFit,
				WidthRequest = 25,
				Margin = new Thickness(0)
			};
			imageRefresh.SetBinding(Image.SourceProperty, "IsBleConnected", BindingMode.Default, new ImageDisplayConverter("EnableRefreshRS", null));
			imageRefresh.SetBinding(Image.IsEnabledProperty, "IsBleConnected", BindingMode.Default);
			imageRefresh.SetBinding(Customs.ImageButton.OnClickedProperty, "RefreshCommandClick");
			imageRefresh.VerticalOptions = LayoutOptions.CenterAndExpand;
			imageRefresh.HorizontalOptions = LayoutOptions.Center;
			//~Refresh
			var container = new SelectedStackView
			{
				Style = (Style)Application.Current.Resources["STACK_LAYOUT_STYLE"],
				Orientation = StackOrientation.Vertical,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness(13),
				BackgroundColor = Color.Transparent,
			};
			if (Utils.Utils.IsIOS)
			{
				container.WidthRequest = 30;
			}
			// The container carries the same RefreshCommandClick binding as the image, so a tap on
			// its 13-unit margin area also triggers refresh.
			container.SetBinding(Customs.SelectedStackView.OnClickedProperty, "RefreshCommandClick");
			container.Children.Add(imageRefresh);
			return container;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Reading ViewModel here creates _viewModel, which PageRemoved and the message handlers
		/// later use directly without going through the getter.
		/// </summary>
		public CTIndividualMenuScreen(CtItemModel item)
		{
			(ViewModel as CTIndividualMenuViewModel).SetRsItemModel(item, false);
			AddLoadingIcon();
		}

		public override View ContentView
		{
			get
			{
				// Built once and cached, so later reads return the same tree that the async render
				// methods append into.
				if (_content == null)
					_content = InitContent();
				return _content;
			}
		}

		public override TemplateViewModel ViewModel
		{
			get
			{
				if (_viewModel == null)
					_viewModel = new CTIndividualMenuViewModel();
				return _viewModel;
			}
		}

		public override void PageRemoved()
		{
			base.PageRemoved();
			_viewModel.UnSubscribe();
		}
		#endregion

		#region Init Content

		/// <summary>
		/// Stacks the loading view above the content view; each one's visibility is bound to its
		/// own view model flag (IsShowLoadingView, IsShowContentView).
		/// </summary>
		View InitContent()
		{
			//LoadingView
			var img = new LoadingView
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center
			};
			if (Utils.Utils.IsIOS)
			{
				img.SetBinding(LoadingView.ExecuteRotationProperty, "IsShowLoadingView");
			}
			loadingView = new StackLayout { VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.CenterAndExpand };
			loadingView.Children.Add(img);
			loadingView.SetBinding(IsVisibleProperty, "IsShowLoadingView");
			// On iOS the loading view is set visible right after its binding, and OnAppearing's
			// DidLoadContent handler toggles it later.
			if (Device.RuntimePlatform.Equals("iOS"))
			{
				loadingView.IsVisible = true;
			}
			//~LoadingView

			//Content
			var contentView = new StackLayout { Orientation = StackOrientation.Vertical, Spacing = 0 };
			// Hidden until IsShowContentView is set; the two sections are appended into it later
			// by the async render calls below.
			contentView.IsVisible = false;
			contentView.SetBinding(IsVisibleProperty, "IsShowContentView");

			//Setting View
			RenderSettingView(contentView);
			//Menu View
			RenderMenuView(contentView);
			//~Content

			StackLayout stackLayout = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Spacing = 0
			};
			stackLayout.Children.Add(loadingView);
			stackLayout.Children.Add(contentView);
			stackLayout.VerticalOptions = LayoutOptions.FillAndExpand;
			stackLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
			return stackLayout;
		}

		DataTemplate GetBatteryItemTemplate()
		{
			return new DataTemplate(() =>
			{
				var cell = new BoxView();
				cell.BackgroundColor = Color.Red;
				return cell;
			});
		}

		/// <summary>
		/// Builds the settings section: the blade status and battery row, the three-column
		/// information row, and the scroll wheel with its marker line. It finishes by queueing the
		/// append into containerView and, later, the tutorial.
		/// </summary>
		async void RenderSettingView(StackLayout containerView)
		{
			await Task.Delay(600);
			settingContainer = RenderStackContainer(StackOrientation.Vertical);

			settingContainer.Padding = new Thickness(_horizontalPadding, 0, _horizontalPadding, 0);
			settingContainer.SetBinding(IsVisibleProperty, "IsShowContentView");

			// Content View
			var bladeStatusLbl = new Label
			{
				Style = (Style)Application.Current.Resources["LABEL_ROBOTO_MEDIUM_14_44"],
				Margin = new Thickness(0, _sessionVerticalMargin, _horizontalPadding, _sessionVerticalMargin),
				HorizontalOptions = LayoutOptions.StartAndExpand
			};
			bladeStatusLbl.SetBinding(Label.TextProperty, "LanguageVM.BladeStatus");

			var lblBatteryCT = new Label
			{
				HeightRequest = 20,
				Margin = new Thickness(0, _sessionVerticalMargin, 0, _sessionVerticalMargin),
				HorizontalOptions = LayoutOptions.EndAndExpand,
				TextColor = Color.FromHex("#acacac"),
				FontSize = 10
			};
			lblBatteryCT.SetBinding(Label.TextProperty, "LanguageVM.Battery");
			lblBatteryCT.SetBinding(IsVisibleProperty, "IsBatteryDisplay");

			var imgBatteryCT = new Image
			{
				Source = ImageSource.FromFile("ic_batteryCT.png"),
				Aspect = Aspect.AspectFit,
				HeightRequest = 20,
				Margin = new Thickness(0, _sessionVerticalMargin / 2, _horizontalPadding, _sessionVerticalMargin),
				HorizontalOptions = LayoutOptions.End
			};
			imgBatteryCT.SetBinding(IsVisibleProperty, "IsBatteryDisplay");
			var batteryStackLayout = new SelectedStackView
			{
				Orientation = StackOrientation.Horizontal, //Content show in only one line
				Margin = new Thickness(0, 0, 0, 0)
			};
			// The whole status row, including the battery label and icon, forwards taps to
			// BatteryAreaClick.
			batteryStackLayout.SetBinding(Customs.SelectedStackView.OnClickedProperty, "BatteryAreaClick");

			batteryStackLayout.Children.Add(bladeStatusLbl);
			batteryStackLayout.Children.Add(lblBatteryCT);
			batteryStackLayout.Children.Add(imgBatteryCT);

			settingContainer.Children.Add(batteryStackLayout);

			var bladeWear = new BaseLabel
			{
				FontSize = 20,
				Margin = new Thickness(0),
			};
			bladeWear.SetBinding(Label.TextProperty, "BladeWare");
			var bladeWearLbl = new BaseLabel
			{
				TextColor = Color.FromHex("#acacac"),
				FontSize = 10,
			};
			bladeWearLbl.SetBinding(Label.TextProperty, "LanguageVM.BladeWare");

			// Each of the first two columns is a third of ScreenSize[0] minus the padding; the
			// count column takes the remaining width.
			var stackBladeWear = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Spacing = 5,
				WidthRequest = (ScreenSize[0] / 3 - _horizontalPadding),
				Padding = new Thickness(0, 0, 0, 0)
			};
			stackBladeWear.Children.Add(bladeWear);
			stackBladeWear.Children.Add(bladeWearLbl);
			var heightPosition = new BaseLabel
			{
				FontSize = 20,
				Margin = new Thickness(0),
			};
			heightPosition.SetBinding(Label.TextProperty, "HeightPositionOfBladeLevel");
			var heightPositionLbl = new BaseLabel
			{
				TextColor = Color.FromHex("#acacac"),
				FontSize = 10,
			};
			heightPositionLbl.SetBinding(Label.TextProperty, "LanguageVM.HeightPostion");

			var stackHeightPosition = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Spacing = 5,
				WidthRequest = (ScreenSize[0] / 3 - _horizontalPadding),
				Margin = new Thickness(_horizontalPadding, 0, 0, 0)
			};
			stackHeightPosition.Children.Add(heightPosition);
			stackHeightPosition.Children.Add(heightPositionLbl);

			var countNumber = new BaseLabel
			{
				FontSize = 20,
				Margin = new Thickness(0),
			};
			countNumber.SetBinding(Label.TextProperty, "FiberCount");
			var countNumberLbl = new BaseLabel
			{
				TextColor = Color.FromHex("#acacac"),
				FontSize = 10,
			};
			countNumberLbl.SetBinding(Label.TextProperty, "LanguageVM.FiberCount");

			var btnClear = RenderButtonView("LanguageVM.Clear", "ic_reset_white.png", new Thickness(9, 5, 9, 5));
			btnClear.SetBinding(Customs.SelectedStackView.OnClickedProperty, "ClearClick");
			// The Clear button is enabled only while IsBleConnected is true, and its background
			// colour comes from the same flag through ColorDisplayConverter.
			btnClear.SetBinding(IsEnabledProperty, "IsBleConnected");
			btnClear.SetBinding(BackgroundColorProperty, "IsBleConnected", BindingMode.Default, new ColorDisplayConverter("IsBTConnected"));

			var stackCountNumber = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Spacing = 5,
				Margin = new Thickness(_horizontalPadding, 0, 0, 0)
			};
			stackCountNumber.Children.Add(countNumber);
			stackCountNumber.Children.Add(countNumberLbl);
			stackCountNumber.Children.Add(btnClear);

			// These 1-unit-wide labels act only as vertical dividers between the three columns.
			var line = new Label
			{
				WidthRequest = 1,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.FromHex("#f4f4f4")
			};

			var line1 = new Label
			{
				WidthRequest = 1,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.FromHex("#f4f4f4")
			};

			var stackRowInformation = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Margin = new Thickness(0, _sessionVerticalMargin, 0, 0),
				Spacing = 0
			};
			stackRowInformation.Children.Add(stackBladeWear);
			stackRowInformation.Children.Add(line);
			stackRowInformation.Children.Add(stackHeightPosition);
			stackRowInformation.Children.Add(line1);
			stackRowInformation.Children.Add(stackCountNumber);

			settingContainer.Children.Add(stackRowInformation);
			//END Row information

			// Check Position

			var imageBladeCT = new Customs.ImageButton
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Aspect = Aspect.AspectFit,
				Margin = new Thickness(0),
				HeightRequest = 15,
				WidthRequest = 15,
				Source = ImageSource.FromFile("ic_down_arrow.png")
			};

			// Wheel state comes from view model bindings (rotation, translation, items, height
			// state and change notification), and user rotation is sent back through
			// OnRotateNotify.
			var scrollWheel = new ScrollWheelView
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				HeightRequest = _heightScrollWheel,
				WidthRequest = _heightScrollWheel
			};
			scrollWheel.SetBinding(ScrollWheelView.RotateNofityProperty, "RotateNofity");
			scrollWheel.SetBinding(ScrollWheelView.TranslateNofityProperty, "TranslateNofity");
			//Set Current Height
			scrollWheel.SetBinding(ScrollWheelView.RotateNofityByPositionProperty, "RotationPositionOfBlade");
			scrollWheel.SetBinding(ScrollWheelView.ItemsSourceProperty, "ListCounter");
			scrollWheel.SetBinding(ScrollWheelView.HeightStateProperty, "HeightPosition");

			//Set Notify Height Changed
			scrollWheel.SetBinding(ScrollWheelView.NotifyChangeProperty, "NotifyScrollWheelChange");

			// Rotations made on the wheel go straight to the view model's ConfirmRotate, which can
			// answer with a ConfirmRotate message handled by SubscribeConfirmRotate.
			scrollWheel.OnRotateNotify = (res)=> {
				_viewModel.ConfirmRotate(res);
			};

			var checkPosition = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Margin = new Thickness(0),
				HorizontalOptions = LayoutOptions.CenterAndExpand,
			};

			checkPosition.Children.Add(imageBladeCT);
			checkPosition.Children.Add(scrollWheel);

			// Only X is proportional, so 0.5 centres the block horizontally while Y stays in
			// absolute units and the -1 size means auto-size. For ScreenSize[1] = 600, Y = (214 -
			// 200) / 2 - (8 + 13) = -14, which moves the arrow and wheel upward.
			AbsoluteLayout.SetLayoutFlags(checkPosition, AbsoluteLayoutFlags.XProportional);
			AbsoluteLayout.SetLayoutBounds(checkPosition, new Rectangle(0.5, ((_heightLeftControl - _heightScrollWheel) / 2f - (_heightScrollWheelPointer + _plus )), -1f, -1f));

			_line = new Label
			{
				BackgroundColor = Color.FromHex("#ffffff")
			};
			// Position is proportional, so the line is centred, but its size is absolute: half the
			// wheel width by 0.5 units, for example 100 by 0.5 when the wheel is 200.
			AbsoluteLayout.SetLayoutFlags(_line, AbsoluteLayoutFlags.PositionProportional);
			AbsoluteLayout.SetLayoutBounds(_line, new Rectangle(0.5, 0.5, _heightScrollWheel / 2, 0.5));

			// The top margin leaves room for the pointer plus spacing, e.g. 8 + 6 + 5 = 19 for
			// ScreenSize[1] = 600.
			var stackLeftControl = new AbsoluteLayout()
			{
				Margin = new Thickness(0, (_heightScrollWheelPointer + 6 + _sessionVerticalMargin), 0, 0),
				HeightRequest = _heightLeftControl
			};
			stackLeftControl.Children.Add(checkPosition);
            stackLeftControl.Children.Add(_line);

			settingContainer.Children.Add(stackLeftControl); 
			//END Check Position

			Device.BeginInvokeOnMainThread(() => 
			{
				if (Device.RuntimePlatform.Equals("iOS"))
				{
					settingContainer.IsVisible = false;
				}
				containerView.Children.Add(settingContainer);
			});

			// The tutorial step is added only about 2.5 s after the section is queued, and only
			// when the view model's IsTutorial flag is set.
			await Task.Delay(2500);
			if (scrollWheel != null && _viewModel.IsTutorial)
            {
				_viewModel.TutorialInformations.Add(Utils.Utils.GetTutorialInfo(scrollWheel));
                OpenTutorial();
            }
		}

		StackLayout RenderStackContainer(StackOrientation orien)
		{
			var container = new StackLayout();
			container.Style = (Style)Application.Current.Resources["STACK_LAYOUT_STYLE"];
			container.Orientation = orien;
			return container;
		}

		/// <summary>
		/// Width is applied only when greater than 0, and colour only when hexColor is non-empty;
		/// otherwise the style's values remain.
		/// </summary>
		Label RenderRegularLabel<T>(string bindingProperty, string hexColor = null, int witdth = 0) where T : Label, new()
		{
			var label = new T
			{
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Start,
				HeightRequest = 18,
				Style = (Style)Application.Current.Resources["LABEL_ROBOTO_REGULAR_12_44"]
			};
			if (witdth > 0)
			{
				label.WidthRequest = witdth;
			}
			if (!string.IsNullOrEmpty(hexColor))
			{
				label.TextColor = Color.FromHex(hexColor);
			}
			label.SetBinding(Label.TextProperty, bindingProperty);
			return label;
		}

		/// <summary>
		/// Builds the menu section: a title and a row of two equal buttons, Log Chart and Usage
		/// Count List. It is appended to containerView on the main thread like the settings
		/// section.
		/// </summary>
		async void RenderMenuView(StackLayout containerView)
		{
			await Task.Delay(800);
			menuContainer = RenderStackContainer(StackOrientation.Vertical);
			menuContainer.IsVisible = false;
			menuContainer.SetBinding(IsVisibleProperty, "IsShowContentView");

			// Content View
			var menuLbl = new Label
			{
				Style = (Style)Application.Current.Resources["LABEL_ROBOTO_MEDIUM_16_44"],
				HeightRequest = 20,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness(_horizontalPadding, _sessionVerticalMargin, _horizontalPadding, _sessionVerticalMargin)
			};
			menuLbl.SetBinding(Label.TextProperty, "LanguageVM.Menu");
			menuContainer.Children.Add(menuLbl);

			// Log List
			var logWidth = (ScreenSize[0] - _horizontalPadding * 4) / 2;
			var btnLog = RenderButtonView("LanguageVM.LogChart", "icon_chart.png", new Thickness(0, 14, 0, 14), logWidth);
			btnLog.SetBinding(Customs.SelectedStackView.OnClickedProperty, "LogClick");
			var btnCountList = RenderButtonView("LanguageVM.UsageCountList", "ic_list_counter.png", new Thickness(0, 14, 0, 14), logWidth);
			btnCountList.SetBinding(Customs.SelectedStackView.OnClickedProperty, "CountListClick");
			// Only the count list button is gated on IsBleConnected; the log button stays enabled.
			btnCountList.SetBinding(IsEnabledProperty, "IsBleConnected");
			btnCountList.SetBinding(BackgroundColorProperty, "IsBleConnected", BindingMode.Default, new ColorDisplayConverter("IsBTConnected"));
			var menuStack = new StackLayout
			{
				Style = (Style)Application.Current.Resources["STACK_LAYOUT_STYLE"],
				Orientation = StackOrientation.Horizontal,
				Padding = new Thickness(_horizontalPadding, 0, _horizontalPadding, 0),
				Spacing = _horizontalPadding * 2,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children =
				{
					btnLog,
					btnCountList
				}
			};
			menuContainer.Children.Add(menuStack);

			Device.BeginInvokeOnMainThread(() => 
			{
				if (Device.RuntimePlatform.Equals("iOS"))
				{
					menuContainer.IsVisible = false;
				}
				containerView.Children.Add(menuContainer);
			});
		}

		/// <summary>
		/// Wraps an icon and a white bound label in a rounded blue box; a width of -1 leaves the
		/// width unrequested so the content decides it.
		/// </summary>
		Customs.RoundedCornerStackView RenderButtonView(string title, string imageName, Thickness padding, int width = -1)
		{
			var image = new Image
			{
				Source = ImageSource.FromFile(imageName),
				Aspect = Aspect.AspectFit
			};

			var label = RenderRegularLabel<Label>(title);
			label.TextColor = Color.White;

			var stackItem = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Children =
				{
					image,
					label
				},
				Spacing = 5,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};

			var btnView = new Customs.RoundedCornerStackView
			{
				RoundedCornerRadius = 3,
				WidthRequest = width,
				Padding = padding,
				Children =
				{
					stackItem
				},
				BackgroundColor = Color.FromHex("#00AAD3")
			};
			return btnView;
		}

		#endregion

		#region Subscribe Messages
		/// <summary>
		/// ConfirmRotate and CTConfirmNotify are set up through their one-shot helpers, not
		/// directly like the other five message keys.
		/// </summary>
		protected override void SubscribeToMessages()
		{
			base.SubscribeToMessages();
			MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowBatteryWarningPopup.ToString(), (navigationMessage) =>
			{
				OpenBatteryWarningPopup((SliderPopupViewModel)navigationMessage.Parameter);
			});
			MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.TranslateNotify.ToString(), (navigationMessage) =>
			{
				OnTranslateNotify((TranslateStatus)navigationMessage.Parameter);
			});
			SubscribeConfirmRotate();
			MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.TutorialCT.ToString(), (navigationMessage) =>
			{
				OpenTutorial();
			});
			MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.LogDataCT.ToString(), (navigationMessage) =>
			{
				OpenLogDataScreen((TopItemsModel)navigationMessage.Parameter);
            });
			SubscribeConfirmNotify();
			MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.CountListCT.ToString(), (navigationMessage) =>
			{
				OpenCountListScreen((HeightPositionState)navigationMessage.Parameter);
			});
		}

		/// <summary>
		/// Removes all seven keys this page listens to, including the two one-shot channels,
		/// whether or not they are currently armed.
		/// </summary>
		protected override void UnsubscribeFromMessages()
		{
			base.UnsubscribeFromMessages();
			MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowBatteryWarningPopup.ToString());
			MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ConfirmRotate.ToString());
			MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.TranslateNotify.ToString());
			MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.TutorialCT.ToString());
			MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.LogDataCT.ToString());
			MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.CTConfirmNotify.ToString());
			MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.CountListCT.ToString());
		}
		#endregion

		#region Listener methods

		async void OpenLogDataScreen(TopItemsModel itemModel)
		{
			await Navigation.PushAsync(new CTLogDataScreen(itemModel));
		}

		void OpenCountListScreen(HeightPositionState heightPosition)
		{
			Navigation.PushAsync(new CTListBladeUsedScreen((CtItemModel)ViewModel.DeviceSelected, heightPosition));
		}

        async void OpenBatteryWarningPopup(SliderPopupViewModel obj)
		{
			await Navigation.PushPopupAsync(new EditSliderPopupPage(obj, eNavigationMessage.RSIndividualMenu));
		}

		/// <summary>
		/// Moves the marker line up or down by a sixth of the wheel height, e.g. 200 / 6 ≈ 33.3
		/// units, or back to 0 for None.
		/// </summary>
		void OnTranslateNotify(TranslateStatus res)
		{
			if (_line == null) return;
			switch (res)
			{
				case TranslateStatus.None:
					_line.TranslateTo(0, 0);
					break;
				case TranslateStatus.Up:
					_line.TranslateTo(0, -_heightScrollWheel / 6);
					break;
				case TranslateStatus.Down:
					_line.TranslateTo(0, _heightScrollWheel / 6);
					break;
			}
		}

		/// <summary>
		/// Yes runs the message callback and re-arms the channel; No only re-arms it, so exactly
		/// one rotate popup can be pending at a time.
		/// </summary>
		void ShowConfirmRotate(NavigationMessage obj)
		{
			string message = (RotateStatus)obj.Parameter == RotateStatus.Left ? "Are you sure rotate left?" : "Are you sure rotate right?";
			var viewModel = new BaseConfirmViewModel(null, message, "",
			                                         AppResources.YES,
			                                         AppResources.NO, 
			                                         (new Command(() =>
			{
				obj.CallBack(null);
				SubscribeConfirmRotate();
			})), (new Command(() =>
			{
				SubscribeConfirmRotate();
			})));
			var popup = new ConfirmPopupPage(viewModel)
			{
				TapOutSideToClose = false
			};
			Navigation.PushPopupAsync(popup);
        }

		/// <summary>
		/// Message text comes from the notification itself, and Yes invokes its callback; both
		/// buttons re-arm the CTConfirmNotify subscription.
		/// </summary>
		void ShowConfirmNotifyYESNO(NavigationMessage obj)
		{
			string message = obj?.Message;
			BaseConfirmViewModel viewModel = new BaseConfirmViewModel(null, message, "",
                                                     AppResources.YES,
                                                     AppResources.NO,
                                                     (new Command(() =>
                                                     {
                                                         obj?.CallBack(null);
                                                         SubscribeConfirmNotify();
                                                     })), (new Command(() =>
                                                     {
                                                         SubscribeConfirmNotify();
                                                     })));
			Device.BeginInvokeOnMainThread(()=>
			{
				var popup = new ConfirmPopupPage(viewModel)
                {
                    TapOutSideToClose = false
                };
                Navigation.PushPopupAsync(popup);
			});
		}

		/// <summary>
		/// Shows a single OK popup with a fixed resource text for the three informational types;
		/// the default branch is not reached from SubscribeConfirmNotify, which routes only these
		/// three types here.
		/// </summary>
		void ShowConfirmNotifyOK(NavigationMessage obj)
		{
			string message = "";
			switch ((NotifyType)obj?.Parameter)
            {
				case NotifyType.ChangeHeight:
					message = AppResources.CT_CONFIRM_CHANGE_HEIGHT;
					break;
                case NotifyType.ReplaceBlade:
                    message = AppResources.CT_CONFIRM_REPLACE_BLADE;
                    break;
                case NotifyType.MotorStateNotAcceptable:
                    message = AppResources.CT_CONFIRM_NOT_ROTATE_BLADE;
					break;
                default: return;
            }
			var viewModel = new BaseConfirmViewModel(null, message, "",
													 AppResources.OK,
													 null,
													 (new Command(() =>
													 {
														 SubscribeConfirmNotify();
													 })), null);
			Device.BeginInvokeOnMainThread(() =>
			{
				var popup = new ConfirmPopupPage(viewModel)
				{
					TapOutSideToClose = false
				};
				Navigation.PushPopupAsync(popup);
			});
        }
        #endregion

        #region Private Methods

		/// <summary>
		/// One-shot subscription: the handler unsubscribes before showing the popup, so further
		/// ConfirmRotate messages are dropped until the popup's buttons call this again.
		/// </summary>
		private void SubscribeConfirmRotate()
		{
			MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ConfirmRotate.ToString(), (navigationMessage) =>
			{
				MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ConfirmRotate.ToString());
				ShowConfirmRotate(navigationMessage);
			});
		}

		/// <summary>
		/// Same one-shot pattern as SubscribeConfirmRotate: three notification types get an OK
		/// popup, while MotorStateError and Rotate get a Yes/No popup.
		/// </summary>
		private void SubscribeConfirmNotify()
		{
			MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.CTConfirmNotify.ToString(), (navigationMessage) =>
			{
				MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.CTConfirmNotify.ToString());
				NotifyType notifyType = (NotifyType)navigationMessage.Parameter;
				switch (notifyType)
                {
					case NotifyType.ChangeHeight:
						ShowConfirmNotifyOK(navigationMessage);
						break;
					case NotifyType.ReplaceBlade:
						ShowConfirmNotifyOK(navigationMessage);
						break;
					case NotifyType.MotorStateNotAcceptable:
						ShowConfirmNotifyOK(navigationMessage);
						break;
					case NotifyType.MotorStateError:
						ShowConfirmNotifyYESNO(navigationMessage);
						break;
					case NotifyType.Rotate:
						ShowConfirmNotifyYESNO(navigationMessage);
						break;
                }
			});
		}

        /// <summary>
        /// Opens the tutorial only when at least one entry exists, passing a ToList copy of the
        /// collected entries; it is called from the TutorialCT message and after the settings
        /// render.
        /// </summary>
        private void OpenTutorial()
        {
            if (_viewModel.TutorialInformations.Count > 0)
            {
                Navigation.PushPopupAsync(new TutorialScreen(_viewModel.TutorialInformations.ToList()));
            }
        }
		#endregion

		#region Override methods
		protected override void OnAppearing()
		{
			base.OnAppearing();
			// On iOS, section visibility is driven by the view model's DidLoadContent callback:
			// after a 600 ms wait on a background task, the loading view and both sections are
			// switched on the main thread.
			if (Device.RuntimePlatform.Equals("iOS") && _viewModel != null)
			{
				_viewModel.DidLoadContent = (bool didLoad) =>
				{
					Task.Run(async () =>
					{
						await Task.Delay(600);
						Device.BeginInvokeOnMainThread(() => {
							if (loadingView != null)
							{
								loadingView.IsVisible = !didLoad;
							}
							if (settingContainer != null)
							{
								settingContainer.IsVisible = didLoad;
							}
							if (menuContainer != null)
							{
								menuContainer.IsVisible = didLoad;
							}
						});
					});
				};
			}
			// Tells listeners that this menu is now showing; OnDisappearing sends the matching
			// DisAppearing message.
			MessagingCenter.Send(new NavigationMessage(), eNavigationMessage.CTIndividualMenuAppearing.ToString());
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			if (Device.RuntimePlatform.Equals("iOS") && _viewModel != null)
			{
				// Clears the iOS callback so the view model stops toggling this page's views while
				// it is not visible.
				_viewModel.DidLoadContent = null;
			}
			MessagingCenter.Send(new NavigationMessage(), eNavigationMessage.CTIndividualMenuDisAppearing.ToString());
		}
		#endregion
	}
}
