/*
 * Supplies the fusion splicer log labels by reading AppResources on each access; the constructor
 * does nothing.
 */
namespace WelmeBex.ViewModels.LanguagesModel
{
    /// <summary>
    /// FS log data text model
    /// </summary>
    public class FSLogDataTextViewModel : Base.BaseViewModel
    {
        public string SpliceResultList => Localize.Resource.AppResources.FS_LOG_RESULT_LIST;
        /// <summary>
        /// Export, Delete and NoData reuse the generic keys shared with the other log screens.
        /// </summary>
        public string Export => Localize.Resource.AppResources.EXPORT;
        public string Delete => Localize.Resource.AppResources.DELETE;
        public string NoData => Localize.Resource.AppResources.MESSAGE_NO_DATA;

        /// <summary>
        /// Constructor
        /// </summary>
        public FSLogDataTextViewModel() { }
    }
}
