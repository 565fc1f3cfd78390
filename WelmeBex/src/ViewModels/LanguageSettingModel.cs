/*
 * Drives the language setting screen. It derives the highlighted language from the current
 * culture. Each of the three language commands stores the choice, refreshes the resource culture,
 * broadcasts LanguageChanged and then closes the screen.
 */
using System;
using System.Windows.Input;
using WelmeBex.Bluetooth;
using WelmeBex.Localize;
using WelmeBex.Localize.Resource;
using WelmeBex.Utils;
using static WelmeBex.Utils.Constants;
using WelmeBex.ViewModels.Base;
using WelmeBex.ViewModels.LanguagesModel;
using Xamarin.Forms;
using WelmeBex.Database;

namespace WelmeBex.ViewModels
{
    public class LanguageSettingModel : ScreenViewModel
    {
        private Language _currentLanguage;
        public override eNavigationMessage ScreenKey
        {
            get { return eNavigationMessage.LanguageScreen; }
        }
        public override bool IsShowSettingIcon
        {
            get { return false; }
        }

        public LanguageSettingModel()
        {
            var curentLanguageInfo = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
            // Matching is by culture-name prefix: "ja-JP" gives Japan, "en-US" gives English, and
            // any other name, such as "fr-FR", falls through to Chinese.
            if (curentLanguageInfo.Name.StartsWith("en"))
                CurrentLanguage = Language.English;
            else if (curentLanguageInfo.Name.StartsWith("ja"))
                CurrentLanguage = Language.Japan;
            else
                CurrentLanguage = Language.Chinese;
        }

        public override string BackButtonTitle
        {
            get { return AppResources.LANGUAGE; }
        }

        public Language CurrentLanguage
        {
            get { return _currentLanguage; }
            set
            {
                // Raises PropertyChanged only when the enum value changes.
                if (!value.Equals(_currentLanguage))
                {
                    _currentLanguage = value;
                    PushPropertyChanged("CurrentLanguage");
                }
            }
        }
        public ICommand ChinaBtnClicked
        {
            get; set;
        }

        public ICommand EngBtnClicked
        {
            get; set;
        }

        public ICommand JapBtnClicked
        {
            get; set;
        }

        public override void HandleEvents()
        {
            base.HandleEvents();
            // Each button passes its own fixed Language value; clicks rejected by IsEventValid do
            // nothing.
            EngBtnClicked = new Command(() => { if (IsEventValid()) { LanguageChanged(Language.English); } });
            JapBtnClicked = new Command(() => { if (IsEventValid()) { LanguageChanged(Language.Japan); } });
            ChinaBtnClicked = new Command(() => { if (IsEventValid()) { LanguageChanged(Language.Chinese); } });
        }
        public override BaseViewModel LanguageVM
        {
            get
            {
                // Unlike the other screens here, this builds a new text model on every read.
                return new AppSettingTextModel();
            }
        }

        private void LanguageChanged(Language language)
        {
			// The same enum name is stored under both the language and date_language keys.
			DependencyService.Get<ISharePreference>().UpdateValue("language", language.ToString());
			DependencyService.Get<ISharePreference>().UpdateValue("date_language", language.ToString());
			// The culture is read again after both writes and assigned to AppResources, so
			// resource lookups made after this, including any prompted by the LanguageChanged
			// broadcast, use it.
			AppResources.Culture = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
			MessagingCenter.Send(new NavigationMessage(),eNavigationMessage.LanguageChanged.ToString());
            // The close message goes after the change broadcast, so listeners see LanguageChanged
            // first.
            MessagingCenter.Send(new NavigationMessage(), eNavigationMessage.CloseLanguageSetting.ToString());
        }

    }
}
