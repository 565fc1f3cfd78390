/*
 * Gives the RS purpose menu its title, its description and the captions of its entries, from
 * creating or applying a heat recipe through maintenance help to restoring settings. The class is
 * internal and keeps no state, and each property re-reads AppResources on every access.
 */
using WelmeBex.Localize.Resource;
using WelmeBex.ViewModels.Base;

namespace WelmeBex.ViewModels.LanguagesModel
{
    class RSIndividualPurposeMenuTextViewModel : BaseViewModel
    {
        /// <summary>
        /// Title shares its key with RSIndividualMenuTextViewModel and RestoreSettingTextViewModel.
        /// </summary>
        public string Title => AppResources.RS_INDIVIDUAL_PURPOSE_MENU_TITLE;

        public string Description => AppResources.RS_INDIVIDUAL_PURPOSE_MENU_DESCRIPTION;

        public string CreateAHeat => AppResources.RS_INDIVIDUAL_PURPOSE_MENU_CREATE_A_HEAT_RECIPE;

        public string ApplyAPreset => AppResources.RS_INDIVIDUAL_PURPOSE_MENU_APPLY_A_PRESET_HEAT;

        public string CleanTheHeater => AppResources.RS_INDIVIDUAL_PURPOSE_MENU_CLEAN_THE_HEATER;

        public string ReplaceTheStripping => AppResources.RS_INDIVIDUAL_PURPOSE_MENU_REPLACE_THE_STRIPPING;

        public string FindASolution => AppResources.RS_INDIVIDUAL_PURPOSE_MENU_FIND_A_SOLUTION;

        public string ContactDistributor => AppResources.RS_INDIVIDUAL_PURPOSE_MENU_CONTACT_WITH_YOUR_DISTRIBUTOR;

        public string RestoreSetting => AppResources.RS_INDIVIDUAL_PURPOSE_MENU_RESTORE_SETTING;
    }
}
