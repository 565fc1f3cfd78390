/*
 * Holds the title, message, button captions and optional warning of an input popup, all given by
 * the caller at construction. Only the message can change afterwards, through UdpateMessage.
 */
using WelmeBex.Localize.Resource;
using WelmeBex.ViewModels.Base;

namespace WelmeBex.ViewModels.LanguagesModel
{
    /// <summary>
    /// to edit Nick name text menu items 
    /// </summary>
    public class InputPopupTextViewModel : BaseViewModel
    {
        string _popupTitle;
        string _popupMessage;
        string _cancelName;
        string _saveName;
        string _warningMessage;


        /// <summary>
        /// The warning defaults to an empty string when omitted. The other arguments are stored as
        /// given, without checks.
        /// </summary>
        public InputPopupTextViewModel(string popupTitle
            , string popupMessage
            , string cancelButtonName
            , string saveButtonName,
            string warningMessage = "")
        {
            _popupTitle = popupTitle;
            _popupMessage = popupMessage;
            _cancelName = cancelButtonName;
            _saveName = saveButtonName;
            _warningMessage = warningMessage;
        }

        /// <summary>
        /// Only the backing field is replaced, and the method makes no call into BaseViewModel. A
        /// bound view therefore sees the new message only when it next reads PopupMessage.
        /// </summary>
        public void UdpateMessage(string message)
        {
            _popupMessage = message;
        }

        public string PopupTitle
        {
            get
            {
                return _popupTitle;
            }
        }

        public string PopupMessage
        {
            get
            {
                return _popupMessage;
            }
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

        public string WarningMessage
        {
            get
            {
                return _warningMessage;
            }
        }
    }
}
