using WelmeBex.Localize;
using Xamarin.Forms;

namespace WelmeBex.ViewModels.Base
{
    public class BasePopupViewModel : ScreenViewModel
    {
        public BaseViewModel _language;

        protected eNavigationMessage _screenKey;

        public BasePopupViewModel()
        {
            
        }

        /// <summary>
        /// A subclass must set _screenKey before the base constructor subscribes under it, so it
        /// has to be set in a field initializer.
        /// </summary>
        public override eNavigationMessage ScreenKey => _screenKey;

        /// <summary>
        /// Update localize
        /// </summary>
        /// <param name="languageVM"></param>
        public virtual void UpdateLocalize(BaseViewModel languageVM)
        {
            // Only keeps the reference; it raises no change notification for the new texts.
            _language = languageVM;
        }
    }
}
