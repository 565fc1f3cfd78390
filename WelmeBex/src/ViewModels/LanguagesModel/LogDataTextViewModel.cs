/*
 * Supplies the stripper log labels, read from AppResources on each access.
 */
using WelmeBex.Localize.Resource;
using WelmeBex.ViewModels.Base;

namespace WelmeBex.ViewModels.LanguagesModel
{
    /// <summary>
    /// Texts for the stripper log data screen.
    /// </summary>
    public class LogDataTextViewModel : BaseViewModel
    {
        /// <summary>
        /// The list title uses LOG_DATA, while the cleaver log uses LOG_DATA_DESCRIPTION for the
        /// same property.
        /// </summary>
        public string LogDataList => AppResources.LOG_DATA;

        public string Lastest => AppResources.LOG_DATA_LASTEST;

        public string Histogram => AppResources.HISTOGRAM;

        public string Export => AppResources.EXPORT;

        public string Delete => AppResources.DELETE;

        public string NoData => AppResources.MESSAGE_NO_DATA;
    }
}
