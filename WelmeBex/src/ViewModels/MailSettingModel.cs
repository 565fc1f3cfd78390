/*
 * Edits the email address and subject kept in shared preferences. The constructor reads both under
 * "email_address" and "email_subject", defaulting to empty text, and the save command writes them
 * back only when the address passes validation. A bad address raises an alert and leaves the
 * stored values unchanged, while a good one closes the mail popup. The subject is saved as
 * entered, without checks.
 */
using WelmeBex.ViewModels.Base;
using WelmeBex.Database;
using Xamarin.Forms;
using System.Windows.Input;
using WelmeBex.Localize.Resource;
using WelmeBex.Utils;
using WelmeBex.ViewModels.LanguagesModel;

namespace WelmeBex.ViewModels
{
	public class MailSettingModel : ScreenViewModel
	{
		public override eNavigationMessage ScreenKey
		{
			get
			{
				return eNavigationMessage.MailPopupScreen;
			}
		}

		string mailAddress;

		public string MailAddress
		{
			get
			{
				return mailAddress;
			}
			set
			{
				if (mailAddress == value) return;
				mailAddress = value;
				PushPropertyChanged("MailAddress");
			}
		}

		string mailSubject;

		public string MailSubject
		{
			get
			{
				return mailSubject;
			}
			set
			{
				if (mailSubject == value) return;
				mailSubject = value;
				PushPropertyChanged("MailSubject");
			}
		}

		BaseViewModel language = new AppSettingTextModel();

		public override BaseViewModel LanguageVM
		{
			get
			{
				return language;
			}
		}

		public MailSettingModel()
		{
			MailAddress = DependencyService.Get<ISharePreference>().GetValue("email_address", "");
			MailSubject = DependencyService.Get<ISharePreference>().GetValue("email_subject", "");
		}

		public override void HandleEvents()
		{
			SaveClick = new Command(() =>
				{
					SaveEmailAddress();
				});
		}

		void SaveEmailAddress()
		{
			if(!IsEmailAddressValid(MailAddress))
			{
				MessagingCenter.Send(new NavigationMessage(){Title="", Message = AppResources.EMAIL_WRONG_FORMAT_MESSAGE}, eNavigationMessage.ShowAlertDialog.ToString());
				return;
			}

			DependencyService.Get<ISharePreference>().UpdateValue("email_address", MailAddress);
			DependencyService.Get<ISharePreference>().UpdateValue("email_subject", MailSubject);

			MessagingCenter.Send(new NavigationMessage(), eNavigationMessage.CloseMailPopup.ToString());
		}

		/// <summary>
		/// Null or empty text fails before the shared email check is reached.
		/// </summary>
		bool IsEmailAddressValid(string mail)
		{
			if (string.IsNullOrEmpty(mail))
			{
				return false;
			}

			return Utils.Utils.IsEmailValidation(mail, false);
		}

		public ICommand SaveClick { get; set; }
	}
}
