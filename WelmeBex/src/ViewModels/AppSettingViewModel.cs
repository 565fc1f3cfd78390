/*
 * Backs the app settings screen. On each AppSettingAppearing message it reloads the shown language
 * label, the saved email address and the app version. Most commands send a NavigationMessage
 * through MessagingCenter so that a page handles the navigation, after the inherited IsEventValid
 * gate lets them through. Seven quick taps on the hidden menu open a password dialog, and a
 * matching password sends a SelectDevice message with a display type. The tap counter and its
 * timestamp are the only state kept between command calls.
 */
using System;
using System.Collections.ObjectModel;
using WelmeBex.Models;
using Menu = WelmeBex.Models.Menu;
using WelmeBex.Utils;
using Xamarin.Forms;
using WelmeBex.Localize;
using System.Globalization;
using WelmeBex.Database;
using WelmeBex.Localize.Resource;
using System.Windows.Input;
using WelmeBex.ViewModels.Base;
using WelmeBex.ViewModels.LanguagesModel;

namespace WelmeBex.ViewModels
{
	/// <summary>
	/// Gives the settings screen its title, button visibility, bound values and commands; the
	/// action bar in BaseContentPage binds to these by property name.
	/// </summary>
	public class AppSettingViewModel : ScreenViewModel
	{
		private ObservableCollection<Menu> _settingItems;
		private String _languageSetting;
		private String _emailSetting;
		private String _appVersion;

		/// <summary>
		/// Counts consecutive hidden-menu taps that came less than 500 ms apart; it goes back to 0
		/// once the dialog opens.
		/// </summary>
		int _hideMenuCount = 0;
		DateTime _lastTimeHideMenu;
		/// <summary>
		/// Number of quick taps needed before the password dialog opens.
		/// </summary>
		const int HideMenuClickTime = 7;

		const string PASSWORD_CT_A = "zaKgFDmZgk";
		const string PASSWORD_CT_B = "MeArnUTamn";

		public override bool IsShowSettingIcon
		{
			get
			{
				// Hides the action bar's settings button, since this view model backs the settings
				// screen itself.
				return false;
			}
		}

		AppSettingTextModel _language = new AppSettingTextModel();

		public AppSettingViewModel()
		{
		}

		#region Commands

		public override string BackButtonTitle
		{
			get
			{
				return AppResources.APP_SETTING;
			}
		}

		/// <summary>
		/// Method to initialize values for menu.
		/// </summary>
		private void InitMenuValue()
		{
			// Picks the label by the culture name's prefix, so "en-US" and "en-GB" both show
			// English and "ja-JP" shows Japanese. Any other culture, such as "fr-FR", falls
			// through to the Chinese label.
			CultureInfo currentCI = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
			if (currentCI.Name.StartsWith("en"))
			{
				this.Language = AppResources.LANGUAGE_ENGLISH;
			}
			else if (currentCI.Name.StartsWith("ja"))
			{
				this.Language = AppResources.LANGUAGE_JAPANESE;
			}
			else
			{
				this.Language = AppResources.LANGUAGE_CHINESE;
			}

			// Update Email
			this.Email = DependencyService.Get<ISharePreference>().GetValue("email_address", "");

			// Update app version
			string versionCode = String.Empty;
			// GetVersionName also fills versionCode through ref; only the returned name is shown,
			// and the code is dropped.
			this.AppVersion = DependencyService.Get<INativeApp>().GetVersionName(ref versionCode);
		}

		public String Language
		{
			get
			{
				return _languageSetting;
			}
			set
            {
				// Raises a change only on a real change, so the repeated reloads in InitMenuValue
				// do not cause redundant UI updates; Email and AppVersion follow the same pattern.
				if (_languageSetting != value)
				{
					_languageSetting = value;
					PushPropertyChanged("Language");
				}
			}
		}

		public String Email
		{
			get
			{
				return _emailSetting;
            }
            set
            {
				if (_emailSetting != value)
				{
					_emailSetting = value;
					PushPropertyChanged("Email");
				}
			}
		}

		public String AppVersion
		{
			get
			{
				return _appVersion;
			}
			set
            {
				if (_appVersion != value)
				{
					_appVersion = value;
					PushPropertyChanged("AppVersion");
				}
			}
		}

		public ObservableCollection<Menu> SettingItems
		{
			get
			{
				return _settingItems;
			}
		}

		public override BaseViewModel LanguageVM
		{
			get
			{
				// Returns the same AppSettingTextModel instance every time; the field is created
				// once with this view model.
				return _language;
			}
		}

		public ICommand HistoryClicked
		{
			get;
			set;
		}

		public ICommand InformationClicked
		{
			get;
			set;
		}

		public ICommand DistributorClicked
		{
			get;
			set;
		}

		public ICommand EmailClicked
		{
			get;
			set;
		}

		public ICommand LanguageClicked
		{
			get;
			set;
		}

		public ICommand HideMenuClicked
		{
			get;
			set;
		}

		public ICommand LicenseClicked
		{
			get;
			set;
		}
		#endregion

		#region Handle events

		public override void HandleEvents()
		{
			base.HandleEvents();

			// Each command is built here rather than in the constructor, so the commands stay null
			// until HandleEvents has run.
			this.LanguageClicked = new Command((obj) =>
			{
				if (IsEventValid())
				{
					MessagingCenter.Send(new NavigationMessage(), eNavigationMessage.ShowLanguageScreen.ToString());
				}
			});

			this.DistributorClicked = new Command((obj) =>
			{
				if (IsEventValid())
				{
					MessagingCenter.Send(new NavigationMessage(), eNavigationMessage.ShowDistributorPopup.ToString());
				}
			});

			this.EmailClicked = new Command((obj) =>
			{
				if (IsEventValid())
				{
					MessagingCenter.Send(new NavigationMessage(), eNavigationMessage.ShowMailPopup.ToString());
				}
			});

			this.HistoryClicked = new Command((obj) =>
			{
				if (IsEventValid())
				{
					MessagingCenter.Send(new NavigationMessage(), eNavigationMessage.ShowHistoriesScreen.ToString());
				}
			});

			this.InformationClicked = new Command((obj) =>
			{
				if (IsEventValid())
				{
					// Opens the information page in the external browser instead of navigating
					// inside the app.
					Device.OpenUri(new Uri("https://www.splicer-info.example"));
				}
			});

			// Unlike the other commands, this one is not gated by IsEventValid, because the unlock
			// needs taps far closer together than that gate may allow.
			HideMenuClicked = new Command((obj) =>
			{
				// Counts on when this is the first tap or when it came under 500 ms after the last
				// one; otherwise the run starts over at 1. Example: six taps 300 ms apart bring
				// the count to 6, and a seventh 300 ms later opens the dialog. If the fourth tap
				// comes 600 ms after the third, the count drops back to 1 and six more quick taps
				// are needed.
				if (_hideMenuCount == 0
					|| (_hideMenuCount > 0 && DateTime.Now.Subtract(_lastTimeHideMenu).TotalMilliseconds < 500))
				{
					_hideMenuCount++;
					_lastTimeHideMenu = DateTime.Now;
				}
				else
				{
					_hideMenuCount = 0;
					_hideMenuCount++;
					_lastTimeHideMenu = DateTime.Now;
				}

				// Resets the counter before building the dialog, so the next unlock needs a fresh
				// run of seven taps.
				if (_hideMenuCount == HideMenuClickTime)
				{
					_hideMenuCount = 0;
					var popupInputText = new InputPopupTextViewModel(AppResources.APP_SETTING_PASSWORD_TITLE,
						AppResources.APP_SETTING_PASSWORD_RANGE,
						AppResources.CANCEL,
						AppResources.OK,
						AppResources.APP_SETTING_PASSWORD_INCORRECT);

					// Limits the entry to 1 to 128 under the BYTES check type and uses the default
					// keyboard.
					var inputRange = new InputRange(1, 128, InputCheckType.BYTES, Keyboard.Default);

					var vm = new InputPopupViewModel(popupInputText, eNavigationMessage.ShowPasswordDialog, inputRange);

					// The handler is attached before the dialog is requested below. The text is
					// checked only when the first argument is true.
					vm.DidFinishInput += (arg1, arg2) =>
					{
						if (arg1)
						{
							// The text must equal one of the two constants exactly, with the same
							// case. Any other input shows the warning text instead of navigating.
							if (!string.IsNullOrEmpty(vm.InputText)
								&& (vm.InputText.Equals(PASSWORD_CT_A) || vm.InputText.Equals(PASSWORD_CT_B)))
							{
								// The starting value is replaced by the switch below, which maps
								// each accepted password to its own display type.
								DisplayType displayType = DisplayType.SerialCTA;
								switch (vm.InputText)
								{
									case PASSWORD_CT_A:
										displayType = DisplayType.SerialCTA;
										break;
									case PASSWORD_CT_B:
										displayType = DisplayType.SerialCTB;
										break;
								}
								MessagingCenter.Send(new NavigationMessage()
								{
									Parameter = displayType
								}, eNavigationMessage.SelectDevice.ToString());
							}
							else
							{
								vm.WarningVisible = true;
							}
						}
					};
					// The dialog's view model travels as the message parameter, and the receiver
					// of ShowPasswordDialog is what displays it.
					MessagingCenter.Send(new NavigationMessage()
					{
						Parameter = vm
					}, eNavigationMessage.ShowPasswordDialog.ToString());
				}
			});

			LicenseClicked = new Command((obj) =>
			{
				if (IsEventValid())
				{
					MessagingCenter.Send(new NavigationMessage(), eNavigationMessage.ShowOpenSourceScreen.ToString());
				}
			});


		}

		public override void SubscribeToMessages()
		{
			base.SubscribeToMessages();
			// Runs InitMenuValue each time the screen reports it is appearing, so an email or
			// language changed on another screen shows up when the user returns.
			MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.AppSettingAppearing.ToString(), (obj) =>
			{
				InitMenuValue();
			});
		}

		public override void UnSubscribeToMessages()
		{
			base.UnSubscribeToMessages();
			// Removes only the subscription added here; the base call takes care of its own.
			MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.AppSettingAppearing.ToString());
		}

		#endregion

		public override eNavigationMessage ScreenKey
		{
			// Key under which BaseContentPage.PageRemoved sends the destroy message for this
			// screen.
			get { return eNavigationMessage.AppSetting; }
		}
	}
}
