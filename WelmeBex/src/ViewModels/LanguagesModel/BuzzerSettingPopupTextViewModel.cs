/*
 * Supplies the localized labels for the buzzer settings popup. Each read-only property returns an
 * AppResources string, so a binding gets whatever text AppResources returns at the moment it
 * reads.
 */
using WelmeBex.Localize.Resource;
using WelmeBex.ViewModels.Base;

namespace WelmeBex.ViewModels.LanguagesModel
{
    /// <summary>
    /// Buzzer Setting Popup
    /// </summary>
    public class BuzzerSettingPopupTextViewModel : BaseViewModel
    {
        /// <summary>
        /// The class holds no state, so a fresh instance can be made for every popup without any
        /// setup.
        /// </summary>
        public BuzzerSettingPopupTextViewModel() { }

        public string BuzzerVolume => AppResources.INDIVIDUAL_MENU_BUZZER_VOLUME;
        public string Notification => AppResources.INDIVIDUAL_MENU_POPUP_NOTIFICATION;
        public string PowerOn => AppResources.INDIVIDUAL_MENU_POPUP_POWER_ON;
        public string PowerOff => AppResources.INDIVIDUAL_MENU_POPUP_POWER_OFF;
        public string HeatCompleted => AppResources.INDIVIDUAL_MENU_POPUP_HEAT_COMPLETED;

        public string AutomaticShutdown => AppResources.INDIVIDUAL_MENU_POPUP_AUTOMATIC_SHUTDOWN;
        public string StartOfCharging => AppResources.INDIVIDUAL_MENU_POPUP_START_OF_CHARGING;
        public string EndOfCharging => AppResources.INDIVIDUAL_MENU_POPUP_END_OF_CHARGING;
        public string Done => AppResources.APPLY;//需要的字眼 Apply

    }
}
