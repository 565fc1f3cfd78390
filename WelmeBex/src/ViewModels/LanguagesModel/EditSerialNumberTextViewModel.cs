/*
 * Gives the serial-number update popup all its fixed wording from AppResources: the title, the
 * range hint, the invalid-input warning, the button captions, the model names and the item labels
 * it shows.
 */
using WelmeBex.Localize.Resource;
using WelmeBex.ViewModels.Base;

namespace WelmeBex.ViewModels.LanguagesModel
{
    public class EditSerialNumberTextViewModel : BaseViewModel
    {
        public EditSerialNumberTextViewModel()
        {

        }

        public string PopupTitle => AppResources.UPDATE_SERIAL_NUMBER_TITLE;


        public string PopupMessage => AppResources.UPDATE_SERIAL_NUMBER_RANGE;

        public string CancelButtonName => AppResources.CANCEL;

        /// <summary>
        /// The save button reads the generic OK resource and the cancel button the generic CANCEL
        /// one. Several view models here read those same keys, so editing them changes every one of
        /// those popups.
        /// </summary>
        public string SaveButtonName => AppResources.OK;

        public string WarningMessage => AppResources.UPDATE_SERIAL_NUMBER_INVALID;

        public string RS03 => AppResources.TOP_SCREEN_RS03;

        public string RS0380 => AppResources.TOP_SCREEN_RS0380;
        public string MachineModel => AppResources.TOP_SCREEN_MACHINE_MODEL;
        public string TapChange => AppResources.UPDATE_SERIAL_TAP_CHANGE;

        public string Electrical => AppResources.UPDATE_SERIAL_ELECTRICAL;

        public string LedInspect => AppResources.UPDATE_SERIAL_LED_INSPECT;

        public string MotorInspect => AppResources.UPDATE_SERIAL_MOTOR_INSPECT;

        public string BladeAdjust => AppResources.UPDATE_SERIAL_BLADE_ADJUST;

        public string NotSelected => AppResources.UPDATE_SERIAL_NOT_SELECTED;
    }
}
