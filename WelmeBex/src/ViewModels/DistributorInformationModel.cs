/*
 * Backs the distributor popup. It holds the distributor's locale, local and long-distance phone
 * numbers, name and sender email as bindable properties. These are loaded from stored preferences
 * on construction and written back under the same five keys on Apply. The fields can also be
 * filled from a Distributor picked on the list screen through DistributorSelected. HandleEvents
 * must run before either command exists. Both commands check IsEventValid before acting, and the
 * popup closes only after a successful save.
 */
using System;
using System.Windows.Input;
using WelmeBex.Database;
using WelmeBex.Localize;
using WelmeBex.Models;
using WelmeBex.Utils;
using WelmeBex.ViewModels.Base;
using WelmeBex.ViewModels.LanguagesModel;
using Xamarin.Forms;
using WelmeBex.Localize.Resource;

namespace WelmeBex.ViewModels
{
    public class DistributorInformationModel : ScreenViewModel
    {
        /// <summary>
        /// One text model instance is created per view model and returned by every LanguageVM read.
        /// </summary>
        private AppSettingTextModel _language = new AppSettingTextModel();
        private string _locale;
        private string _phoneNumberLocal;
        private string _phoneNumberLongDistance;
        private string _distributorName;
        private string _emailSender;

        public DistributorInformationModel()
        {
			// An empty string is passed as the default for each preference read.
			Locale = DependencyService.Get<ISharePreference>().GetValue("phone_locale", "");
			PhoneNumberLocal = DependencyService.Get<ISharePreference>().GetValue("phone_number_local", "");
			PhoneNumberLongDistance = DependencyService.Get<ISharePreference>().GetValue("phone_number_long_distance", "");
			DistributorName = DependencyService.Get<ISharePreference>().GetValue("distributor_name", "");
			EmailSender = DependencyService.Get<ISharePreference>().GetValue("email_sender","");
        }

		/// <summary>
		/// Copies all five fields from the chosen distributor. Each setter raises PropertyChanged
		/// only when its value actually differs, and nothing is stored until Apply runs
		/// SaveDistributorInformation.
		/// </summary>
		public void DistributorSelected(Distributor distributor)
		{
			Locale = distributor.Locale;
			DistributorName = distributor.name;
			PhoneNumberLocal = distributor.phone;
			PhoneNumberLongDistance = distributor.phone_long;
			EmailSender = distributor.e_mail;
		}

        public override string BackButtonTitle
        {
            get { return AppResources.DISTRIBUTOR; }
        }
        public override bool IsShowSettingIcon
        {
            get { return false; }
        }
        public override eNavigationMessage ScreenKey
        {
            get { return eNavigationMessage.DistributorPopupScreen; }
        }

        public override BaseViewModel LanguageVM
        {
            get
            {
                return _language;
            }
        }

        /// <summary>
        /// All five string properties follow this pattern: assigning an equal string is a no-op, so
        /// reloading the same values does not re-notify the view.
        /// </summary>
        public string Locale
        {
			get { return _locale; }
			set
			{
				if (_locale != value)
				{
					_locale = value;
					PushPropertyChanged("Locale");
				}
			}
        }

		public string PhoneNumberLocal
		{
			get { return _phoneNumberLocal; }
			set
			{
				if (_phoneNumberLocal != value)
				{
					_phoneNumberLocal = value;
					PushPropertyChanged("PhoneNumberLocal");
				}
			}
		}

		public string PhoneNumberLongDistance
		{
			get { return _phoneNumberLongDistance; }
			set
			{
				if (_phoneNumberLongDistance != value)
				{
					_phoneNumberLongDistance = value;
					PushPropertyChanged("PhoneNumberLongDistance");
				}
			}
		}

		public string DistributorName
		{
			get { return _distributorName; }
			set
			{
				if (_distributorName != value)
				{
					_distributorName = value;
					PushPropertyChanged("DistributorName");
				}
			}
		}

		public string EmailSender
		{
			get { return _emailSender; }
			set
			{
				if (_emailSender != value)
				{
					_emailSender = value;
					PushPropertyChanged("EmailSender");
				}
			}
		}

        public ICommand ChooseFromListClicked
        {
            get;
            set;
        }

		public ICommand ApplyClicked
		{
			get;
			set;
		}

        public override void HandleEvents()
        {
            base.HandleEvents();
            // The commands are created here rather than in the constructor, so
            // ChooseFromListClicked and ApplyClicked stay null until HandleEvents is called.
            ChooseFromListClicked = new Command(() => { if(IsEventValid()){ ChooseFromList();}});
			ApplyClicked = new Command(() => { if (IsEventValid()) { SaveDistributorInformation(); } });
        }

        private void ChooseFromList()
        {
			// Packs the current, possibly unsaved field values into a Distributor so the list
			// screen receives what the popup is showing.
			MessagingCenter.Send(new NavigationMessage()
			{
				Parameter = new Distributor()
				{
					Locale = Locale,
					phone = PhoneNumberLocal,
					phone_long = PhoneNumberLongDistance,
					e_mail = EmailSender,
					name = DistributorName
				}
			},eNavigationMessage.ShowDistributorListScreen.ToString());//created distributor object to pass it to distributorpage
        }

		/// <summary>
		/// Scans the XML distributor table for the first entry whose phone equals the local phone
		/// number, then copies its long-distance phone, name and email; locale is not copied. If
		/// the table is null or empty, or nothing matches, the fields stay as they were.
		/// </summary>
		private void ReferDistributorList()
		{
            var xmlInfo = (Definitions)XmlParser.ReadXML(typeof(Definitions), "WelmeBex.DistributorTable.xml");
			if (xmlInfo != null && xmlInfo.Distributors != null && xmlInfo.Distributors.Count > 0)
			{
                foreach (Distributor item in xmlInfo.Distributors)
				{
                    if (item.phone.Equals(PhoneNumberLocal))
					{
						PhoneNumberLongDistance = item.phone_long;
                        DistributorName = item.name;
                        EmailSender = item.e_mail;
						break;
					}
				}
			}
		}

        private void SaveDistributorInformation()
        {
            // An empty email is accepted; only a non-empty one must pass IsEmailValidation. On
            // failure an alert is shown, nothing is stored, and the close message is not sent.
            if (!string.IsNullOrEmpty(EmailSender) && !Utils.Utils.IsEmailValidation(EmailSender, true))
            {
                MessagingCenter.Send(new NavigationMessage() { Title = "",Message = AppResources.EMAIL_WRONG_FORMAT_MESSAGE },
                                         eNavigationMessage.ShowAlertDialog.ToString());
                return;
            }
			// These keys match those read in the constructor, so the next instance starts from the
			// values saved here.
			DependencyService.Get<ISharePreference>().UpdateValue("phone_locale", Locale);
			DependencyService.Get<ISharePreference>().UpdateValue("phone_number_local", PhoneNumberLocal);
			DependencyService.Get<ISharePreference>().UpdateValue("phone_number_long_distance", PhoneNumberLongDistance);
			DependencyService.Get<ISharePreference>().UpdateValue("distributor_name", DistributorName);
            DependencyService.Get<ISharePreference>().UpdateValue("email_sender", EmailSender);
            // The close message is sent only after all five writes.
            MessagingCenter.Send(new NavigationMessage(), eNavigationMessage.CloseDistributorPopup.ToString());
        }
    }
}
