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
        /// The base constructor subscribes before a subclass constructor sets _screenKey, so a
        /// subclass sets it through SubscribeAgain.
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
