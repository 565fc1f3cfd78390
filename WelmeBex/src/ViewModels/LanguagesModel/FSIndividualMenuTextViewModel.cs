/*
 * Supplies the localized captions for the FS individual menu screen and its popups: status,
 * battery, paired tools, arc and total counts, maintenance dates, lock controls, nickname editing
 * and reset confirmation. Every property is an expression body, so nothing is cached and each
 * binding read goes back to AppResources.
 */
using WelmeBex.Localize.Resource;
using WelmeBex.ViewModels.Base;

namespace WelmeBex.ViewModels.LanguagesModel
{
    public class FSIndividualMenuTextViewModel : BaseViewModel
    {
        public FSIndividualMenuTextViewModel() { }

        public string Title => AppResources.FS_INDIVIDUAL_PURPOSE_MENU_TITLE;
        public string Status => AppResources.STATUS;
        public string Battery => AppResources.INDIVIDUAL_MENU_BATTERY;
        public string PairedTool => AppResources.FS_INDIVIDUAL_MENU_PAIRED_TOOLS;
        public string Reset => AppResources.RESET;
        public string ArcCount => AppResources.FS_INDIVIDUAL_MENU_ARC_COUNT;
        public string TotalCount => AppResources.FS_INDIVIDUAL_MENU_TOTAL_COUNT;
        public string DateOfService => AppResources.FS_INDIVIDUAL_MENU_DATE_OF_SERVICE;
        public string LastAuthorizedMaintainance => AppResources.FS_INDIVIDUAL_MENU_LAST_AUTHORIZED_MAINTAINANCE;
        public string NextAuthorizedMaintainance => AppResources.FS_INDIVIDUAL_MENU_NEXT_AUTHORIZED_MAINTAINANCE;

        public string YES => AppResources.YES;
        public string NO => AppResources.NO;

        public string Cancel => AppResources.CANCEL;
        public string OK => AppResources.OK;

        public string EditNickNameTitle => AppResources.EDIT_NICK_NAME_TITLE;
        public string EditNickNameMessage => AppResources.EDIT_NICK_NAME_MESSAGE;
        /// <summary>
        /// Only this resource is specific to resetting the arc count; the button caption comes from
        /// the shared RESET key above.
        /// </summary>
        public string ResetMessage => AppResources.FS_INDIVIDUAL_PURPOSE_MENU_RESET_ARC_MESSAGE;

        /// <summary>
        /// VER reads the same device-version key that the RS individual menu and the FS lock view
        /// models read.
        /// </summary>
        public string VER => AppResources.INDIVIDUAL_MENU_DEVICE_VERSION;
        public string EasyLock => AppResources.FS_INDIVIDUAL_PURPOSE_MENU_EASY_LOCK;

        /// <summary>
        /// Unlock and Lock read separate keys, so each state can carry its own wording.
        /// </summary>
        public string Unlock => AppResources.FS_INDIVIDUAL_PURPOSE_MENU_UNLOCK;

        public string Lock => AppResources.FS_INDIVIDUAL_PURPOSE_MENU_LOCK;
        public string Menu => AppResources.FS_INDIVIDUAL_PURPOSE_MENU_MENU;
        public string LogList => AppResources.FS_INDIVIDUAL_PURPOSE_MENU_LOG_LIST;
    }
}
