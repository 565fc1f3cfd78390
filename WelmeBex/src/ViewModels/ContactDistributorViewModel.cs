/*
 * Shows a distributor's contact details and lets the user call or email them. The phone numbers,
 * distributor name and email address are read from platform shared preferences when the view model
 * is built. They are read again each time a ContactDistributorAppear navigation message arrives,
 * so values saved elsewhere show up when the screen reappears. The phone and email setters raise
 * change notifications for the matching Have* flags. The three commands pass the current values to
 * the native dialer or to the mail helper, each gated by IsEventValid.
 */
using System;
using WelmeBex.ViewModels.Base;
using WelmeBex.ViewModels.LanguagesModel;
using System.Windows.Input;
using Xamarin.Forms;
using WelmeBex.Utils;

using WelmeBex.Database;


namespace WelmeBex.ViewModels
{
    public class ContactDistributorViewModel : TemplateViewModel
    {
        string _phoneLocal, _phoneLongDistance, _email, _issueType, _contactTo;
        /// <summary>
        /// Localized text source for this screen; IssueType, HeaderTextSection1 and LanguageVM all
        /// read from it.
        /// </summary>
        ContactDistributorTextViewModel _language = new ContactDistributorTextViewModel();
        public ContactDistributorViewModel()
        {
            
            // Fills the fields at construction, so they hold values before any appear message is
            // received.
            GetDistributorConfig();
        }

        public override void UpdateUILanguage()
        {
            base.UpdateUILanguage();
            // IssueType is built from a localized label, so its text changes with the language and
            // has to be re-announced.
            PushPropertyChanged("IssueType");
        }

        public override string BackButtonTitle
        {
            get
            {
                return Localize.Resource.AppResources.CONTACT_MENU;
            }
        }
        public override bool IsShowCallIcon
        {
            get
            {
                return false;
            }
        }
        public override void HandleEvents()
        {
            base.HandleEvents();
            PhoneLocalClick = new Command(() =>
            {
                if (IsEventValid())
                {
                    // The number is passed exactly as loaded from preferences, with no formatting
                    // or emptiness check at this point.
                    DependencyService.Get<INativeApp>().CallToNumber(PhoneLocal);
                }
            });

            PhoneLongDistanceClick = new Command(() =>
            {
                if (IsEventValid())
                {
                    DependencyService.Get<INativeApp>().CallToNumber(PhoneLongDistance);
                }
            });

            EmailClick = new Command(() =>
            {
                if (IsEventValid())
                {
                    // Only the recipient is filled; subject and body are passed as empty strings.
                    Utils.Utils.SendEmail(Email, "", "");
                }
            });
        }

        public override void SubscribeToMessages()
        {
            base.SubscribeToMessages();            

            // The message name is the enum member's string form. The handler ignores msg and
            // simply reloads everything from preferences.
            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ContactDistributorAppear.ToString(), (msg) =>
            {
                GetDistributorConfig();
            });
        }
        public override void UnSubscribeToMessages()
        {
            base.UnSubscribeToMessages();
            // Uses the same key string as the subscription; a different key would leave the
            // handler registered.
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ContactDistributorAppear.ToString());
        }
      

        private void GetDistributorConfig()
        {
            // Each key falls back to an empty string when missing, so the Have* flags read false
            // instead of tripping on null.
            PhoneLocal = DependencyService.Get<ISharePreference>().GetValue("phone_number_local", "");
            PhoneLongDistance = DependencyService.Get<ISharePreference>().GetValue("phone_number_long_distance", "");

            ContactTo = DependencyService.Get<ISharePreference>().GetValue("distributor_name", "");
            Email = DependencyService.Get<ISharePreference>().GetValue("email_sender", "");
            
		}

        public bool HavePhoneLocal
        {
            get
            {
                return !string.IsNullOrEmpty(PhoneLocal);
            }
        }
        public string PhoneLocal
        {
            get
            {
                return _phoneLocal;
            }
            set
            {
                // Equal values skip the notification, so reloading an unchanged number on reappear
                // raises nothing.
                if (_phoneLocal != value)
                {
                    _phoneLocal = value;
                    PushPropertyChanged("HavePhoneLocal");
                }
            }
        }

        public bool HavePhoneLongDistance
        {
            get
            {
                return !string.IsNullOrEmpty(PhoneLongDistance);
            }
        }
        public string PhoneLongDistance
        {
            get
            {
                return _phoneLongDistance;
            }
            set
            {
                if (_phoneLongDistance != value)
                {
                    _phoneLongDistance = value;
                    PushPropertyChanged("HavePhoneLongDistance");
                }
            }
        }

        public string ContactTo
        {
            get
            {
                return _contactTo;
            }
            set
            {
                if (_contactTo != value)
                {
                    _contactTo = value;
                    PushPropertyChanged("ContactTo");
                }
            }
        }

        public string IssueType
        {
            get
            {
                // A null _issueType concatenates as empty. A label of "Issue" alone therefore
                // yields "Issue " with a trailing space.
                return _language.IssueType + " " + _issueType;
            }            
        }

        public bool HaveEmail
        {
            get
            {
                return !string.IsNullOrEmpty(Email);
            }
        }

        public string Email
        {
            get
            {
                return _email;
            }
            set
            {
                if (_email != value)
                {
                    _email = value;
                    PushPropertyChanged("HaveEmail");
                }
            }
        }

        public override string HeaderTextSection1
        {
            get
            {
                return _language.HeaderTextSection1;
            }
        }
        
        public override BaseViewModel LanguageVM
        {
            get
            {
                return _language;
            }
        }
        

        public override eNavigationMessage ScreenKey
        {
            get
            {
                return eNavigationMessage.ContactDistributor;
            }
        }

        public ICommand PhoneLocalClick { get; set; }
        public ICommand PhoneLongDistanceClick { get; set; }
        public ICommand EmailClick { get; set; }
    }
}
