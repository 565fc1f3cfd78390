using WelmeBex.Localize.Resource;
using WelmeBex.ViewModels.Base;

namespace WelmeBex.ViewModels.LanguagesModel
{
    /// <summary>
    /// Texts for the device list of the firmware update. The column titles are the device selection keys.
    /// </summary>
    public class SelectDeviceTextViewModel : BaseViewModel
    {
        public string Description => AppResources.SELECT_DEVICE_DESCRIPTION;

        public string Link => AppResources.DEVICE_SELECTION_LINK;

        public string NameAndSerialNo => AppResources.DEVICE_SELECTION_NAME_AND_SERIAL_NO;

        public string Status => AppResources.DEVICE_SELECTION_STATUS;
    }
}
