/*
 * Supplies the localized wording for the RS individual menu screen and its popups. This covers
 * device status and blade usage, heat, ECO and preheat settings, completion and shutdown times,
 * buzzer volume, the menu links, and the reset, shutdown-limit, nickname and completion-time
 * dialogs. All properties are computed on read from AppResources, and the instance holds no state
 * of its own.
 */
using WelmeBex.Localize.Resource;
using WelmeBex.ViewModels.Base;

namespace WelmeBex.ViewModels.LanguagesModel
{
    public class RSIndividualMenuTextViewModel : BaseViewModel
    {
        public RSIndividualMenuTextViewModel() { }

        public string Title => AppResources.RS_INDIVIDUAL_PURPOSE_MENU_TITLE;
        public string Status => AppResources.STATUS;
        public string Battery => AppResources.INDIVIDUAL_MENU_BATTERY;
        public string BladeUsed => AppResources.INDIVIDUAL_MENU_BLADE_USED;
        public string Reset => AppResources.RESET;

        public string Setting => AppResources.INDIVIDUAL_MENU_SETTINGS;
        public string HeatTemperatureLevel => AppResources.INDIVIDUAL_MENU_HEAT_TEMPERATURE_LEVEL;
        public string ECOPreheatMode => AppResources.INDIVIDUAL_MENU_ECO_PREHEAT_MODE;
        public string ECO => AppResources.INDIVIDUAL_MENU_ECO;
        public string ON => AppResources.ON;
        public string OFF => AppResources.OFF;
        public string Preheat => AppResources.INDIVIDUAL_MENU_PREHEAT;
        public string PreheatLevel => AppResources.INDIVIDUAL_MENU_PREHEAT_LEVEL;
        public string CompletionTime => AppResources.INDIVIDUAL_MENU_COMPLETION_TIME;
        public string ShutdownTime => AppResources.INDIVIDUAL_MENU_SHUTDOWN_TIMES;
        /// <summary>
        /// This reads the same key as BuzzerSettingPopupTextViewModel, so the menu entry and the
        /// popup heading match.
        /// </summary>
        public string BuzzerVolume => AppResources.INDIVIDUAL_MENU_BUZZER_VOLUME;
        /// <summary>
        /// Menu reads INDIVIDUAL_MENU_TITLE, while the FS menu's Menu property reads a different
        /// key, so the two screens can word this entry differently.
        /// </summary>
        public string Menu => AppResources.INDIVIDUAL_MENU_TITLE;
        public string ApplyPresetRecipe => AppResources.INDIVIDUAL_MENU_APPLY_PRESET_RECIPE;
        public string LogChart => AppResources.INDIVIDUAL_MENU_LOG_CHART;
        public string Optimization => AppResources.HEATING_CONDITION_OPTIMIZATION;

        /// <summary>
        /// The blade reset prompt comes from an INDIVIDUAL_MENU_POPUP key, separate from the
        /// generic RESET caption above.
        /// </summary>
        public string BladeResetMessage => AppResources.INDIVIDUAL_MENU_POPUP_BLADE_USED;
        public string YES => AppResources.YES;
        public string NO => AppResources.NO;

        public string TimeLimit => AppResources.INDIVIDUAL_MENU_POPUP_SHUTDOWN_TIME_LIMIT;
        public string Cancel => AppResources.CANCEL;
        public string OK => AppResources.OK;

        public string EditNickNameTitle => AppResources.EDIT_NICK_NAME_TITLE;
        public string EditNickNameMessage => AppResources.EDIT_NICK_NAME_MESSAGE;

        public string RegularCompletionTitle => AppResources.INDIVISUAL_MENU_COMPLETION_TIME_TITLE;
        public string RegularCompletionMessage => AppResources.INDIVISUAL_MENU_COMPLETION_TIME_MESSAGE;

        public string HeatTimeExtension => AppResources.INDIVIDUAL_MENU_HEATING_TIME;
        /// <summary>
        /// Each unit suffix comes from its own resource, so translating one unit leaves the other
        /// two untouched.
        /// </summary>
        public string TIMES => AppResources.INDIVIDUAL_MENU_USAGE_COUNTER_UNIT;
        public string MINS => AppResources.INDIVIDUAL_MENU_SHUTDOWN_TIME_UNIT;
        public string SECS => AppResources.INDIVIDUAL_MENU_FINISH_TIME_UNIT;
        public string VER => AppResources.INDIVIDUAL_MENU_DEVICE_VERSION;
    }
}
