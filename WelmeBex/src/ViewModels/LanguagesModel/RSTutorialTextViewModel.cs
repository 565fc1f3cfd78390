/*
 * Supplies the RS tutorial screen's title, description and the captions of its topic list. The
 * topics run from operation and cleaning, through the blade, heat, mode and spacing settings, to
 * battery, stripping length and Bluetooth connection.
 */
using WelmeBex.Localize.Resource;
using WelmeBex.ViewModels.Base;

namespace WelmeBex.ViewModels.LanguagesModel
{
    class RSTutorialTextViewModel : BaseViewModel
    {
        public string Title => AppResources.RS_TUTORIAL_TITLE;

        public string Description => AppResources.RS_TUTORIAL_DESCRIPTION;

        /// <summary>
        /// Only the title and description use RS_TUTORIAL keys. The topic captions read plain
        /// TUTORIAL_ keys.
        /// </summary>
        public string HowToOperate => AppResources.TUTORIAL_HOW_TO_OPERATE;

        public string Cleaning => AppResources.TUTORIAL_CLEANING;

        public string BlaceReplacement => AppResources.TUTORIAL_BLADE_REPLACEMENT;

        public string HeatTemperatureSetting => AppResources.TUTORIAL_HEAT_TEMPERATURE_SETTING;

        public string OperationModeSetting => AppResources.TUTORIAL_OPERATION_MODE_SETTING;

        public string BladeSpaceSetting => AppResources.TUTORIAL_BLADE_SPACE_SETTING;

        public string Battery => AppResources.TUTORIAL_BATTERY;

        public string StrippingLengthChanging => AppResources.TUTORIAL_STRIPPING_LENGTH_CHANGING;

        public string BluetoothConnection => AppResources.TUTORIAL_BLUETOOTH_CONNECTION;
    }
}
