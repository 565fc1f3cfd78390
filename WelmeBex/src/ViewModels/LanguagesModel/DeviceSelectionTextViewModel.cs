/*
 * Supplies the device selection labels; each getter reads AppResources on every access.
 */
using WelmeBex.Localize.Resource;
using WelmeBex.ViewModels.Base;

namespace WelmeBex.ViewModels.LanguagesModel
{
    /// <summary>
    /// Texts for the device selection screen of the firmware update.
    /// </summary>
    public class DeviceSelectionTextViewModel : BaseViewModel
    {
        /// <summary>
        /// Tab titles use the same ALL_RS, FUSION_SPLICER and CLEAVER keys as the firmware update
        /// screens.
        /// </summary>
        public string TitleRS => AppResources.ALL_RS;

        public string TitleFS => AppResources.FUSION_SPLICER;

        public string TitleCT => AppResources.CLEAVER;

        public string Link => AppResources.DEVICE_SELECTION_LINK;

        public string NameAndSerialNo => AppResources.DEVICE_SELECTION_NAME_AND_SERIAL_NO;

        /// <summary>
        /// Update shares UPDATE_FIRMWARE_UPDATE with the firmware update screen; the message and
        /// failure texts are this screen's own keys.
        /// </summary>
        public string Update => AppResources.UPDATE_FIRMWARE_UPDATE;

        public string UpdateMessage => AppResources.DEVICE_SELECTION_UPDATE_FIRMWARE_MESSAGE;

        public string UpdateFaile => AppResources.DEVICE_SELECTION_UPDATE_FIRMWARE_FAILE;

        public string Cancel => AppResources.CANCEL;
    }
}
