/*
 * Supplies the usage graph labels, read again from AppResources on every access.
 */
using WelmeBex.Localize.Resource;
using WelmeBex.ViewModels.Base;

namespace WelmeBex.ViewModels.LanguagesModel
{
    /// <summary>
    /// Texts for the usage graph screen.
    /// </summary>
    public class DataGraphTextViewModel : BaseViewModel
    {
        /// <summary>
        /// BackButton uses DATA_GRAPH, not a generic back label.
        /// </summary>
        public string BackButton => AppResources.DATA_GRAPH;

        /// <summary>
        /// Period names use DATA_GRAPH keys; the Today, ThisWeek and ThisMonth labels below come
        /// from GRAPH_SCREEN keys.
        /// </summary>
        public string DailyGraph => AppResources.DATA_GRAPH_DAILY;

        public string WeeklyGraph => AppResources.DATA_GRAPH_WEEKLY;

        public string MonthlyGraph => AppResources.DATA_GRAPH_MONTHLY;

        public string Today => AppResources.GRAPH_SCREEN_TODAY;

        public string ThisWeek => AppResources.GRAPH_SCREEN_THIS_WEEK;

        public string ThisMonth => AppResources.GRAPH_SCREEN_THIS_MONTH;

        public string ListButtonName => AppResources.DATA_GRAPH_BUTTON_LIST_NAME;

        public string NoData => AppResources.MESSAGE_NO_DATA;
    }
}
