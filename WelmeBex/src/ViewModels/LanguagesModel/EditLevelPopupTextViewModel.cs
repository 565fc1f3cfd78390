/*
 * Carries the title and button captions of an edit-level popup, which the caller fixes at
 * construction, plus a message the caller can set afterwards.
 */
using WelmeBex.Localize.Resource;
using WelmeBex.ViewModels.Base;

namespace WelmeBex.ViewModels.LanguagesModel
{
    public class EditLevelPopupTextViewModel : BaseViewModel
    {
        string _popupTitle;
        string _popupMessage;
        string _cancelName;
        string _saveName;


        /// <summary>
        /// Arguments are stored as given with no checks, so a null passed here comes back unchanged
        /// from the matching getter.
        /// </summary>
        public EditLevelPopupTextViewModel(string popupTitle            
            , string cancelButtonName
            , string saveButtonName)
        {
            _popupTitle = popupTitle;            
            _cancelName = cancelButtonName;
            _saveName = saveButtonName;
        }
        
        public string PopupTitle
        {
            get
            {
                return _popupTitle;
            }
        }

        /// <summary>
        /// Unlike the other texts, this is a settable auto-property. It starts as null and stays
        /// null until the caller assigns it.
        /// </summary>
        public string PopupMessage
        {
            get;
            set;
        }

        public string CancelButtonName
        {
            get
            {
                return _cancelName;
            }
        }

        public string SaveButtonName
        {
            get
            {
                return _saveName;
            }
        }
    }
}
