/*
 * Gives the heat-condition selection screen its description, add-new caption, title and empty-list
 * message, all read from AppResources on each access.
 */
using WelmeBex.Localize.Resource;
using WelmeBex.ViewModels.Base;

namespace WelmeBex.ViewModels.LanguagesModel
{
    class SelectHeatConditionTextViewModel : BaseViewModel
    {

        public string Description => AppResources.SELECT_EDIT_HEAT_CONDITION_DESCRIPTION;

        public string AddNew => AppResources.SELECT_EDIT_HEAT_CONDITION_ADD_NEW;

        public string Title => AppResources.ALL_RS;

        public string NoData => AppResources.MESSAGE_NO_DATA;
    }
}
