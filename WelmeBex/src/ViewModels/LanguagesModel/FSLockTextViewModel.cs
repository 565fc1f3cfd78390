/*
 * Gives the FS lock screen its localized wording (title, lock setting, password, effective date
 * and lock time) along with the shared dialog captions it reuses from the general resources.
 */
using WelmeBex.Localize.Resource;
using WelmeBex.ViewModels.Base;

namespace WelmeBex.ViewModels.LanguagesModel
{
    public class FSLockTextViewModel : BaseViewModel
    {
        public FSLockTextViewModel() { }
        public string Title => AppResources.FS_LOCK_TITLE;

        public string YES => AppResources.YES;

        public string NO => AppResources.NO;

        public string Cancel => AppResources.CANCEL;
        public string OK => AppResources.OK;

        /// <summary>
        /// These are the same EDIT_NICK_NAME keys that the individual-menu view models read, so the
        /// nickname dialog shows identical wording from any of these screens.
        /// </summary>
        public string EditNickNameTitle => AppResources.EDIT_NICK_NAME_TITLE;
        public string EditNickNameMessage => AppResources.EDIT_NICK_NAME_MESSAGE;

        public string VER => AppResources.INDIVIDUAL_MENU_DEVICE_VERSION;

        public string LockSetting => AppResources.FS_LOCK_SETTING;
        public string Password => AppResources.FS_LOCK_PASSWORD;
        public string LockEffectiveDate => AppResources.FS_LOCK_EFFECTIVE_DATE;
        public string LockTime => AppResources.FS_LOCK_TIME;
    }
}
