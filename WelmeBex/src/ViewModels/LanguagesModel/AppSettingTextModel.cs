/*
 * Gives the settings screens their localized labels as read-only properties; each getter reads
 * AppResources again on every access, so nothing is cached and a re-read after a language change
 * returns the new text.
 */
using WelmeBex.Localize.Resource;
using WelmeBex.ViewModels.Base;

namespace WelmeBex.ViewModels.LanguagesModel
{
    /// <summary>
    /// Texts for the settings screen and the distributor, language and mail setting screens that share it.
    /// </summary>
    public class AppSettingTextModel : BaseViewModel
    {
        /// <summary>
        /// Setting uses the generic SETTING key, while most entries below carry the APP_SETTING_
        /// prefix.
        /// </summary>
        public string Setting => AppResources.SETTING;

        public string LanguageSetting => AppResources.APP_SETTING_LANGUAGE_SETTING;

        public string MailSetting => AppResources.APP_SETTING_MAIL_SETTING;

        public string Distributor => AppResources.APP_SETTING_DISTRIBUTOR;

        public string History => AppResources.APP_SETTING_HISTORY;

        public string HistorySaved => AppResources.HISTORY_SAVED;

        public string Information => AppResources.APP_SETTING_INFORMATION;

        /// <summary>
        /// Version reuses the device version key of the stripper individual menu, so editing that
        /// resource changes both screens.
        /// </summary>
        public string Version => AppResources.INDIVIDUAL_MENU_DEVICE_VERSION;

        public string Licenses => AppResources.SETTING_LICENSES;

        public string GoToWebSite => AppResources.APP_SETTING_GOTOWEBSITE;

        public string DistributorInformation => AppResources.DISTRIBUTOR_INFORMATION;

        public string ChooseFromList => AppResources.DISTRIBUTOR_CHOOSE_FROM_LIST;

        /// <summary>
        /// Name, PhoneLocal and PhoneDistance label the distributor's details; local and
        /// long-distance numbers have separate keys.
        /// </summary>
        public string Name => AppResources.DISTRIBUTOR_NAME;

        public string PhoneLocal => AppResources.DISTRIBUTOR_PHONE_NUMBER_LOCAL;

        public string PhoneDistance => AppResources.DISTRIBUTOR_PHONE_NUMBER_LONG_DISTANCE;

        public string Email => AppResources.APP_SETTING_EMAIL;

        public string Apply => AppResources.APPLY;

        public string CountriesAndRegions => AppResources.DISTRIBUTOR_COUNTRIES_AND_REGIONS;

        public string NoData => AppResources.MESSAGE_NO_DATA;

        /// <summary>
        /// English, Japanese and Chinese name the selectable languages on the language setting
        /// screen.
        /// </summary>
        public string English => AppResources.LANGUAGE_ENGLISH;

        public string Japanese => AppResources.LANGUAGE_JAPANESE;

        public string Chinese => AppResources.LANGUAGE_CHINESE;

        public string MailReceiver => AppResources.APP_SETTING_MAIL_RECEIVER;

        public string MailTitle => AppResources.MAIL_SETTING_TITLE;

        public string MailSubject => AppResources.MAIL_SETTING_SUBJECT;

        public string Save => AppResources.SAVE;
    }
}
