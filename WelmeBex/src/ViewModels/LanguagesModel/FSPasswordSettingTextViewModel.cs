/*
 * Supplies the localized labels for the FS password-setting screen: the three password fields, the
 * lock date and time, and the cancel and OK captions.
 */
using WelmeBex.Localize.Resource;
using WelmeBex.ViewModels.Base;

namespace WelmeBex.ViewModels.LanguagesModel
{
    public class FSPasswordSettingTextViewModel : BaseViewModel
    {
        public FSPasswordSettingTextViewModel() { }
        public string Title => AppResources.FS_LOCK_PASSWORD_SETTING;

        public string CurrentPassword => AppResources.FS_LOCK_CURRENT_PASSWORD;
        public string NewPassword => AppResources.FS_LOCK_NEW_PASSWORD;
        public string ConfirmPassword => AppResources.FS_LOCK_CONFIRM_PASSWORD;

        /// <summary>
        /// These two reuse the FS_LOCK keys that FSLockTextViewModel reads, so both screens label
        /// the date and time fields alike.
        /// </summary>
        public string LockEffectiveDate => AppResources.FS_LOCK_EFFECTIVE_DATE;
        public string LockTime => AppResources.FS_LOCK_TIME;

        public string Cancel => AppResources.CANCEL;
        public string OK => AppResources.OK;
    }
}
