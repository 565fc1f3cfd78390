/*
 * Supplies the localized texts of the CT individual menu. Each property reads AppResources on
 * every get with nothing cached, so a change notification for all properties makes bindings fetch
 * the texts again.
 */
using WelmeBex.ViewModels.Base;

namespace WelmeBex.ViewModels.LanguagesModel
{
    /// <summary>
    /// CT Individual menu text view model
    /// </summary>
    public class CTIndividualMenuTextViewModel : BaseViewModel
    {
        public string Title => Localize.Resource.AppResources.RS_INDIVIDUAL_PURPOSE_MENU_TITLE;
        public string Battery => Localize.Resource.AppResources.INDIVIDUAL_MENU_BATTERY;
        public string BladeStatus => Localize.Resource.AppResources.CT_BLADE_STATUS;
        public string Menu => Localize.Resource.AppResources.INDIVIDUAL_MENU_TITLE;
        public string BladeWare => Localize.Resource.AppResources.CT_BLADE_WEAR_LEVEL;
        public string HeightPostion => Localize.Resource.AppResources.CT_HEIGHT_POSITION;
        public string Cancel => Localize.Resource.AppResources.CANCEL;
        public string OK => Localize.Resource.AppResources.OK;
        public string LogChart => Localize.Resource.AppResources.INDIVIDUAL_MENU_LOG_CHART;
        public string UsageCountList => Localize.Resource.AppResources.CT_USAGE_COUNT_LIST;
        public string Clear => Localize.Resource.AppResources.CT_CLEAR;
        /// <summary>
        /// FiberCount follows the same pattern; the view binds these names directly, so renaming
        /// one breaks its binding.
        /// </summary>
        public string FiberCount => Localize.Resource.AppResources.CT_FIBER_COUNT;
        /// <summary>
        /// Constructor
        /// </summary>
        public CTIndividualMenuTextViewModel()
        {
        }


    }
}
