/*
 * Supplies the contact distributor labels; each getter reads AppResources on every access.
 */
using WelmeBex.Localize.Resource;
using WelmeBex.ViewModels.Base;

namespace WelmeBex.ViewModels.LanguagesModel
{
    /// <summary>
    /// Texts for the contact distributor screen.
    /// </summary>
    public class ContactDistributorTextViewModel : BaseViewModel
    {
        /// <summary>
        /// The header reuses ALL_RS, the same key used for TitleRS on the device selection and
        /// firmware update screens.
        /// </summary>
        public string HeaderTextSection1 => AppResources.ALL_RS;

        public string ContactTo => AppResources.CONTACT_MENU_DISTRIBUTOR_CONTACT_TO;

        public string IssueType => AppResources.CONTACT_MENU_DISTRIBUTOR_ISSUE_TYPE;

        public string ByEmail => AppResources.CONTACT_MENU_DISTRIBUTOR_BY_EMAIL;

        /// <summary>
        /// Local and long-distance phone numbers use separate keys.
        /// </summary>
        public string ByPhoneLocal => AppResources.CONTACT_MENU_DISTRIBUTOR_BY_PHONE;

        public string ByPhoneLongDistance => AppResources.CONTACT_MENU_DISTRIBUTOR_BY_PHONE_LONG_DISTANCE;
    }
}
