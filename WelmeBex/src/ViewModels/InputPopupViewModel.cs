/*
 * Backs a text-input popup. On OK, the bound InputText is passed to DidFinishInput with true;
 * Cancel passes false and null. The InputRange holds the limits, check types, pattern and keyboard
 * for the entry, and this class only stores it. CreateEditNicknameVM builds a ready instance for
 * editing a nickname, with its localized texts, range and callback.
 */
using System;
using WelmeBex.ViewModels.Base;
using WelmeBex.ViewModels.LanguagesModel;
using Xamarin.Forms;
using System.Windows.Input;
using WelmeBex.Localize.Resource;

namespace WelmeBex.ViewModels
{
    public class InputPopupViewModel : BasePopupViewModel
    {
        /// <summary>
        /// While unset, OK and Cancel do nothing.
        /// </summary>
        public Action<Boolean, String> DidFinishInput;//Confirm Or Cancel

		public InputRange Range{ get; set;}

        /// <summary>
        /// Backs WarningVisible; this class never sets it, and the setter notifies only on a real
        /// change.
        /// </summary>
        private Boolean _wariningVisible;

        public Boolean WarningVisible
        {
            get { return _wariningVisible; }
            set
            {
                if (_wariningVisible != value)
                {
                    _wariningVisible = value;
                    PushPropertyChanged("WarningVisible");
                }
            }
        }
        public InputPopupViewModel(InputPopupTextViewModel languageVM, eNavigationMessage screenKey,InputRange range)
        {
            _language = languageVM;
            SubscribeAgain(() => _screenKey = screenKey);
			Range = range;
        }
			
		public static InputPopupViewModel CreateEditNicknameVM(eNavigationMessage screenKey, Action<Boolean, String> callback)
        {
			// Range 0 to NICK_NAME_MAX_LENGTH with BYTES and REGEX checks. The pattern accepts
			// only letters, digits and spaces and needs at least one character. The callback is
			// set through the initializer once construction has finished.
			return new InputPopupViewModel(new InputPopupTextViewModel(
				AppResources.EDIT_NICK_NAME_TITLE,
				AppResources.EDIT_NICK_NAME_MESSAGE,
				AppResources.CANCEL,
				AppResources.OK,
				""), screenKey,new InputRange(0,WelmeBex.Bluetooth.RibbonModel.NICK_NAME_MAX_LENGTH,new[]{InputCheckType.BYTES,InputCheckType.REGEX},"^[a-zA-Z0-9 ]+$",Keyboard.Text)) { DidFinishInput = callback };
        }

        private String _inputText;
        public String InputText
        {
            get
            {
                return _inputText;
            }
            set
            {
                _inputText = value;
                PushPropertyChanged("InputText");
            }
        }

        #region Events
        public override void HandleEvents()
        {
            base.HandleEvents();

            this.CancelTapped = new Command((obj) => CancelOnClick());
            this.OkTapped = new Command((obj) => SaveSetting());
        }

        #endregion

        #region Events
        public ICommand OkTapped { get; set; }
        public ICommand CancelTapped { get; set; }

        #endregion

        public string Extension { get; set; }

        public InputPopupTextViewModel InputLanguageVM
        {
            get
            {
                return _language as InputPopupTextViewModel;
            }
        }

        private void SaveSetting()
        {
            if (DidFinishInput != null)
            {
                // Passes InputText exactly as bound; it is null if nothing was ever entered.
                DidFinishInput(true, InputText);
            }
        }

        private void CancelOnClick()
        {
            if (DidFinishInput != null)
            {
                // Cancel never passes text, so the second argument carries nothing when the flag
                // is false.
                DidFinishInput(false, null);
            }
        }

    }

}
