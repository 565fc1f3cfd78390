/*
 * Supplies the restore-settings screen's heading, which reuses the RS purpose menu title, and its
 * restore caption.
 */
using WelmeBex.Localize.Resource;
using WelmeBex.ViewModels.Base;

namespace WelmeBex.ViewModels.LanguagesModel
{
    class RestoreSettingTextViewModel : BaseViewModel
    {
        public string Title => AppResources.RS_INDIVIDUAL_PURPOSE_MENU_TITLE;
        public string Restore => AppResources.RS_RESTORE_SETTING;
    }
}
