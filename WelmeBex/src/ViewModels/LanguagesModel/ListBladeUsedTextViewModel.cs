/*
 * Provides the title, the High, Middle and Low level labels, and the reset text of the blade usage
 * list. Each is read from AppResources on every get.
 */
namespace WelmeBex.ViewModels.LanguagesModel
{
    /// <summary>
    /// Blade usage list text model
    /// </summary>
    public class ListBladeUsedTextViewModel : Base.BaseViewModel
    {
        public string Title => Localize.Resource.AppResources.CT_LIST_USAGE_COUNT_LIST;
        public string High => Localize.Resource.AppResources.CT_LIST_HIGH;
        public string Middle => Localize.Resource.AppResources.CT_LIST_MIDDLE;
        public string Low => Localize.Resource.AppResources.CT_LIST_LOW;
        public string Reset => Localize.Resource.AppResources.RESET;

        /// <summary>
        /// Constructor
        /// </summary>
        public ListBladeUsedTextViewModel() { }
    }
}
