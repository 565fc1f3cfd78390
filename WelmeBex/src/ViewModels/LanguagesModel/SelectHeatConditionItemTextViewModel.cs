/*
 * Supplies the recipe edit popup labels; each getter reads AppResources on every access.
 */
using WelmeBex.Localize.Resource;
using WelmeBex.ViewModels.Base;

namespace WelmeBex.ViewModels.LanguagesModel
{
    /// <summary>
    /// Texts for the popups that edit one heat recipe: name, heat level and completion time.
    /// </summary>
    public class SelectHeatConditionItemTextViewModel : BaseViewModel
    {
        /// <summary>
        /// Each editable value pairs with a rule or range key: RuleNickName,
        /// RangeHeatTempuratureLevel and RangeCompleteTime.
        /// </summary>
        public string EditNickName => AppResources.SELECT_EDIT_HEAT_CONDITION_EDIT_NICK_NAME;

        public string RuleNickName => AppResources.SELECT_EDIT_HEAT_CONDITION_RULE_NICK_NAME;

        public string HeatTempuratureLevel => AppResources.SELECT_EDIT_HEAT_CONDITION_HEAT_TEMPURATURE_LEVEL;

        public string RangeHeatTempuratureLevel => AppResources.SELECT_EDIT_HEAT_CONDITION_RANGE_HEAT_TEMPURATURE_LEVEL;

        public string RegularCompleteTime => AppResources.SELECT_EDIT_HEAT_CONDITION_REGULAR_COMPLETE_TIME;

        public string RangeCompleteTime => AppResources.SELECT_EDIT_HEAT_CONDITION_RANGE_COMPLETE_TIME;

        /// <summary>
        /// Cancel and Ok use the shared CANCEL and OK keys, the same ones as the individual menu
        /// popup buttons.
        /// </summary>
        public string Cancel => AppResources.CANCEL;

        public string Ok => AppResources.OK;
    }
}
