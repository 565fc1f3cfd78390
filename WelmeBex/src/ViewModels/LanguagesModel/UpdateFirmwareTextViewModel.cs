using WelmeBex.Localize.Resource;
using WelmeBex.ViewModels.Base;

namespace WelmeBex.ViewModels.LanguagesModel
{
    /// <summary>
    /// Texts for the firmware update screens. The tab titles are the top screen tab names.
    /// </summary>
    public class UpdateFirmwareTextViewModel : BaseViewModel
    {
        public string TitleRS => AppResources.ALL_RS;

        public string TitleFS => AppResources.FUSION_SPLICER;

        public string TitleCT => AppResources.CLEAVER;

        public string Lastest => AppResources.UPDATE_FIRMWARE_LASTEST;

        public string Version => AppResources.UPDATE_FIRMWARE_VERSION;

        public string Date => AppResources.UPDATE_FIRMWARE_DATE;

        public string Size => AppResources.UPDATE_FIRMWARE_SIZE;

        public string Update => AppResources.UPDATE_FIRMWARE_UPDATE;

        public string NoData => AppResources.MESSAGE_NO_DATA;
    }
}
