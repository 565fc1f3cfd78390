/*
 * Backs a popup that edits an integer with a slider and reports the result to its caller through a
 * callback. The constructor stores the range, unit suffix and callback before UpdateLocalize
 * builds the message from them. InitData sets the starting value, OK passes (true, current value)
 * to the callback and Cancel passes (false, 0).
 */
using System;
using System.Threading.Tasks;
using WelmeBex.Bluetooth;
using WelmeBex.Localize.Resource;
using WelmeBex.Models;
using WelmeBex.Utils;
using static WelmeBex.Utils.Constants;
using WelmeBex.ViewModels.Base;
using WelmeBex.ViewModels.LanguagesModel;
using Xamarin.Forms;

namespace WelmeBex.ViewModels
{
    public class SliderPopupViewModel : BasePopupViewModel
    {
        // Action callback whenuser finish input
        private Action<bool, int> DidFinishInput;
        private int _maxValue;
        private int _minvalue;
        public string Extension { get; set; }
        public SliderPopupViewModel(EditLevelPopupTextViewModel languageVM, eNavigationMessage screenKey, int max, int min, Action<bool, int> didFinishInput, string extension = null)
        {
            Extension = extension;
            SubscribeAgain(() => _screenKey = screenKey);
            DidFinishInput = didFinishInput;
            _maxValue = max;
            _minvalue = min;

            // Runs last so that the message sees min, max and Extension.
            UpdateLocalize(languageVM);
        }
        public override void UpdateLocalize(BaseViewModel languageVM)
        {
            base.UpdateLocalize(languageVM);
            (_language as EditLevelPopupTextViewModel).PopupMessage = string.Format("{0} - {1} {2}",
                            _minvalue, _maxValue, Extension).Trim();
        }
        /// <summary>
        /// Marked async but awaits nothing, so it completes synchronously.
        /// </summary>
        public async Task InitData(int sliderValue)
        {
            SliderValue = sliderValue;
        }
        private void SaveSetting()
        {
            if (DidFinishInput != null)
            {
                // Passes the current value as it is; no clamping to the min and max happens here.
                DidFinishInput(true, SliderValue);
            }
        }
        //Cancel Clicked, reports no input to the callback
        private void CancelOnClick()
        {
            if (DidFinishInput != null)
            {
                DidFinishInput(false, 0);
            }

        }
        public override void HandleEvents()
        {
            base.HandleEvents();
            CancelTapped = new Command((obj) => CancelOnClick());
            OkTapped = new Command((obj) => SaveSetting());
        }
        #region Bindable properties

        public System.Windows.Input.ICommand OkTapped { get; set; }
        public System.Windows.Input.ICommand CancelTapped { get; set; }

        private int _sliderValue;
        public int SliderValue {
            get {
                return _sliderValue;
            }
            set {
                _sliderValue = value;
                PushPropertyChanged("SliderValue");
            }
        }
        /// <summary>
        /// Returns the key that was set through SubscribeAgain in the constructor.
        /// </summary>
        public override eNavigationMessage ScreenKey
        {
            get{
                return _screenKey;
            }
        }
        public EditLevelPopupTextViewModel TextViewModel {
            get{
                return (_language as  EditLevelPopupTextViewModel);
            }
        }
        #endregion
    }
}
