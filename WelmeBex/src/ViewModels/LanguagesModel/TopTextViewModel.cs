using WelmeBex.Localize.Resource;
using WelmeBex.ViewModels.Base;

namespace WelmeBex.ViewModels.LanguagesModel
{
    /// <summary>
    /// Texts for the rows of a top screen tab, read by the Android tab pager.
    /// </summary>
    public class TopTextViewModel : BaseViewModel
    {
        public string Link => AppResources.TOP_SCREEN_LINK;

        public string SerialNo => AppResources.TOP_SCREEN_NAME_AND_SERIAL_NO;

        public string Status => AppResources.TOP_SCREEN_STATUS;

        public string RsDetail => AppResources.TOP_SCREEN_RS_DETAIL;

        public string HeatCondition => AppResources.TOP_SCREEN_HEAT_CONDITION;

        public string Update => AppResources.TOP_SCREEN_UPDATE;

        public string Tutorial => AppResources.TOP_SCREEN_TUTORIAL;
    }
}
