/*
 * Backs a popup where the user picks an integer level within an InputRange. The level can be
 * stepped down or up, or set by tapping an item whose index is offset from the range minimum. The
 * constructor stores the range before calling UpdateLocalize, because that method writes a "min -
 * max" message built from the range into the language view model. OK and Cancel both report the
 * current level through DidFinishInput, differing only in the flag. Setting Level raises notices
 * for both Level and LevelDisplay, since the display value is derived from it.
 */
using System;
using WelmeBex.ViewModels.Base;
using WelmeBex.ViewModels.LanguagesModel;
using Xamarin.Forms;
using System.Windows.Input;
using WelmeBex.Localize.Resource;

namespace WelmeBex.ViewModels
{
    public class EditLevelPopupViewModel : BasePopupViewModel
    {
		public InputRange Range{get;set;}

        /// <summary>
        /// Invoked with true and the level on OK, and with false and the level on Cancel; while
        /// unset, both taps do nothing.
        /// </summary>
        public Action<Boolean, int> DidFinishInput;//Confirm Or Cancel

        private int _level;


        /// <summary>
        /// Divisor for LevelDisplay; at zero or below, the level is shown unchanged.
        /// </summary>
        public int LevelLength = 0;

		public EditLevelPopupViewModel(EditLevelPopupTextViewModel languageVM, eNavigationMessage screenKey,InputRange range)
        {
			SubscribeAgain(() => _screenKey = screenKey);
			// Must be assigned before UpdateLocalize, which reads MinValue and MaxValue to build
			// the popup message.
			Range = range;
			UpdateLocalize(languageVM);
        }

		public override void UpdateLocalize (BaseViewModel languageVM)
		{
			base.UpdateLocalize (languageVM);
			(this._language as EditLevelPopupTextViewModel).PopupMessage = String.Format("{0} - {1}",Range.MinValue,Range.MaxValue);
		}

        #region Events
        public override void HandleEvents()
        {
            base.HandleEvents();

            this.CancelTapped = new Command((obj) => CancelOnClick());
            this.OkTapped = new Command((obj) => SaveSetting());
            this.MinusHeatLevelTapped = new Command(() => OnDownHeatLevel());
            this.PlusHeatLevelTapped = new Command((obj) => OnUpHeatLevel());
            // The tapped item's position arrives as the command parameter and is cast to int.
            this.ItemClick = new Command((index) => ItemClickHandle((int)index));
        }

        #endregion

        #region Events

        public ICommand MinusHeatLevelTapped { get; set; }

        private void OnDownHeatLevel()
        {
            // Stepping stops at the lower bound: with range 1-5 and Level 1, a minus tap changes
            // nothing.
            if (Level > Range.MinValue)
            {
                Level -= 1;
            }
        }

        public ICommand PlusHeatLevelTapped { get; set; }

        private void OnUpHeatLevel()
        {
            if (Level < Range.MaxValue)
            {
                Level += 1;
            }
        }

        public ICommand ItemClick { get; set; }
        private void ItemClickHandle(int index)
        {
			// Maps list position to value: with MinValue 3, index 2 gives level 5.
			Level = Range.MinValue+index;
        }
        #endregion


        public string Extension { get; set; }

        #region Events
        public ICommand OkTapped { get; set; }
        public ICommand CancelTapped { get; set; }

        #endregion

        #region Binding

        public int Level
        {
            get { return _level; }
            set
            {
                _level = value;
                PushPropertyChanged("Level");
                // LevelDisplay has no setter, so its notice is raised here whenever Level changes.
                PushPropertyChanged("LevelDisplay");
            }
        }

        public int LevelDisplay
        {
            get
            {
                if (LevelLength > 0)
                {
                    // Integer division: Level 25 with LevelLength 10 displays 2.
                    return Level / LevelLength;
                }
                else
                {
                    return Level;
                }
            }
        }

        #region Methods
        public EditLevelPopupTextViewModel EditLevelTextVM
        {
            get
            {
                return _language as EditLevelPopupTextViewModel;
            }
        }

        private void SaveSetting()
        {
            if (DidFinishInput != null)
            {
                DidFinishInput(true, Level);
            }
        }

        private void CancelOnClick()
        {
            if (DidFinishInput != null)
            {
                DidFinishInput(false, Level);
            }
        }
        #endregion

        #endregion
    }

}
