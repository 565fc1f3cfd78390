/*
 * Supplies the export history labels, read from AppResources on each access.
 */
using WelmeBex.Localize.Resource;
using WelmeBex.ViewModels.Base;

namespace WelmeBex.ViewModels.LanguagesModel
{
    /// <summary>
    /// Texts for the export history screen.
    /// </summary>
    public class HistoriesTextViewModel : BaseViewModel
    {
        public string HistorySummaryInfo => AppResources.HISTORY_SUMMARY_INFO;

        /// <summary>
        /// Both reuse generic keys: MESSAGE_NO_DATA and DELETE.
        /// </summary>
        public string NoHistories => AppResources.MESSAGE_NO_DATA;

        public string DeleteHistories => AppResources.DELETE;
    }
}
