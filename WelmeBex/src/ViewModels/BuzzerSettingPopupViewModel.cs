/*
 * Holds a ribbon's buzzer settings while a popup edits them. InitData copies the values from a
 * RibbonModel, and each command created in HandleEvents flips one flag and raises a change
 * notification for it. Volume and enable are linked, because setting the volume rewrites the
 * enable flag. The Done command passes this live instance to DidFinishSetting, so the caller reads
 * the edited values straight from the properties. The command properties stay null until
 * HandleEvents has run, so it must run before the view binds to them.
 */
using System;
using System.Threading.Tasks;
using WelmeBex.ViewModels.Base;
using WelmeBex.ViewModels.LanguagesModel;
using Xamarin.Forms;
using System.Windows.Input;
using WelmeBex.Bluetooth;

namespace WelmeBex.ViewModels
{
    /// <summary>
    /// Editor for buzzer options on a ribbon; each toggle flips one flag locally, and Done hands
    /// the whole view model to DidFinishSetting so the caller reads every value from it.
    /// </summary>
    public class BuzzerSettingPopupViewModel : ScreenViewModel
    {
        /// <summary>
        /// Public and reassignable after construction; when it is null, Done does nothing. The
        /// receiver gets this instance rather than a copy, so later toggles stay visible through
        /// any reference it keeps.
        /// </summary>
        public Action<BuzzerSettingPopupViewModel> DidFinishSetting;

        public BuzzerSettingPopupViewModel(eNavigationMessage sceneKey, Action<BuzzerSettingPopupViewModel> didFinishSetting)
        {
            // ScreenKey reads _screenKey, which is assigned only when SubscribeAgain runs this
            // lambda; until then it holds the enum's default value.
            SubscribeAgain(() => _screenKey = sceneKey);
            // Stored after the subscription, so the constructor itself never calls the callback.
            DidFinishSetting = didFinishSetting;
        }

        /// <summary>
        /// BuzzerVolume is assigned last because its setter recomputes BuzzerEnable from the
        /// volume, overriding the BuzzerEnable value copied from the model on the first line.
        /// Nothing is awaited, so this completes synchronously.
        /// </summary>
        public async Task InitData(RibbonModel ribbonModel)
        {
            BuzzerEnable = ribbonModel.BuzzerEnable;
            AtPowerOn = ribbonModel.AtPowerOn;
            AtPowerOff = ribbonModel.AtPowerOff;
            AtEndOfHeating = ribbonModel.AtEndOfHeating;
            WhenTheAutoShutdownFunction = ribbonModel.WhenTheAutoShutdownFunction;
            WhenBatteryChargeFunctionEnd = ribbonModel.WhenBatteryChargeFunctionEnd;
            WhenBatteryChargeFunctionStart = ribbonModel.WhenBatteryChargeFunctionStart;
            // The cast assumes the model volume fits in Int32.
            BuzzerVolume = (Int32)ribbonModel.BuzzerVolume;
        }

        #region Language
        /// <summary>
        /// Returns the text model that the field initializer created for this instance, so the
        /// getter never yields null and always yields the same object.
        /// </summary>
        public override BaseViewModel LanguageVM
        {
            get { return _language; }
        }
        #endregion

        #region Screen Key
        public override eNavigationMessage ScreenKey
        {
            get { return _screenKey; }
        }
        #endregion

        #region Events
        public override void HandleEvents()
        {
            base.HandleEvents();

            // No CanExecute is supplied to any of these commands, so every button stays enabled,
            // including Done.
            this.BuzzerEnableClick = new Command(() => BuzzerEnableClickHandle());
            this.PowerOnClick = new Command(() => PowerOnClickedHandle());
            this.PowerOffClick = new Command(() => PowerOffClickHandle());
            this.HeatCompletedClick = new Command(() => HeatCompletedClickHanlde());
            this.AutomaticShutdownClick = new Command(() => AutomaticShutdownClickHandle());
            this.StartCharingClick = new Command(() => StartCharingClickHandle());
            this.EndCharingClick = new Command(() => EndCharingClickHandle());
            this.DoneBuzzerSettingClick = new Command(() => DoneBuzzerSettingClickHandle());
        }
        #endregion

        #region Data Binding

        public Int32 BuzzerVolume
        {
            get
            {
                return _buzzerVolume;
            }
            set
            {
                _buzzerVolume = value;
                // Any positive volume turns the buzzer on and zero or less turns it off, every
                // time the volume is set.
                BuzzerEnable = _buzzerVolume > 0;
                // The volume notification comes after any enable notification from the line above,
                // so a listener reacting to BuzzerVolume already sees the matching BuzzerEnable.
                PushPropertyChanged("BuzzerVolume");
            }
        }

        public Boolean BuzzerEnable
        {
            get
            {
                return _buzzerEnable;
            }

            set
            {
                // Guarded so an unchanged value raises no notification, unlike the other flags.
                if (value != _buzzerEnable)
                {
                    _buzzerEnable = value;
                    // With the guard, setting volume 5 when the buzzer is already enabled raises
                    // only the BuzzerVolume notification.
                    PushPropertyChanged("BuzzerEnable");
                }
            }
        }

        public Boolean AtPowerOn
        {
            get
            {
                return _atPowerOn;
            }
            set
            {
                // The setter notifies on every assignment, so writing the same value from InitData
                // still refreshes the binding.
                _atPowerOn = value;
                PushPropertyChanged("AtPowerOn");
            }
        }

        public Boolean AtPowerOff
        {
            get
            {
                return _atPowerOff;
            }
            set
            {
                _atPowerOff = value;
                PushPropertyChanged("AtPowerOff");
            }
        }

        public Boolean AtEndOfHeating
        {
            get
            {
                return _atEndOfHeating;
            }
            set
            {
                _atEndOfHeating = value;
                PushPropertyChanged("AtEndOfHeating");
            }
        }

        public Boolean WhenTheAutoShutdownFunction
        {
            get
            {
                return _whenTheAutoShutdownFunction;
            }
            set
            {
                _whenTheAutoShutdownFunction = value;
                PushPropertyChanged("WhenTheAutoShutdownFunction");
            }
        }

        public Boolean WhenBatteryChargeFunctionStart
        {
            get
            {
                return _whenBatteryChargeFunctionStart;
            }

            set
            {
                _whenBatteryChargeFunctionStart = value;
                PushPropertyChanged("WhenBatteryChargeFunctionStart");
            }
        }

        public Boolean WhenBatteryChargeFunctionEnd
        {
            get
            {
                return _whenBatteryChargeFunctionEnd;
            }
            set
            {
                _whenBatteryChargeFunctionEnd = value;
                PushPropertyChanged("WhenBatteryChargeFunctionEnd");
            }
        }
        #endregion

        /// <summary>
        /// This toggle is independent of the volume: a volume of 0 with the buzzer enabled is a
        /// state that Done will report as it stands.
        /// </summary>
        public ICommand BuzzerEnableClick { get; set; }

        private void BuzzerEnableClickHandle()
        {
            // Turning the buzzer on or off here leaves BuzzerVolume untouched, so the two can
            // disagree until the volume is set again.
            BuzzerEnable = !BuzzerEnable;
        }

        public ICommand PowerOnClick { get; set; }

        private void PowerOnClickedHandle()
        {
            // The handler reads the current value and writes its inverse, so each tap raises one
            // notification; for example, true becomes false.
            AtPowerOn = !AtPowerOn;
        }

        public ICommand PowerOffClick { get; set; }

        private void PowerOffClickHandle()
        {
            AtPowerOff = !AtPowerOff;
        }

        public ICommand HeatCompletedClick { get; set; }

        private void HeatCompletedClickHanlde()
        {
            // Flips the end-of-heating flag. The handler's name is used as it stands in
            // HandleEvents, so renaming it means updating the binding there too.
            AtEndOfHeating = !AtEndOfHeating;
        }

        public ICommand AutomaticShutdownClick { get; set; }

        private void AutomaticShutdownClickHandle()
        {
            WhenTheAutoShutdownFunction = !WhenTheAutoShutdownFunction;
        }

        public ICommand StartCharingClick { get; set; }

        private void StartCharingClickHandle()
        {
            // The start and end charging flags are kept separately; toggling one never touches the
            // other.
            WhenBatteryChargeFunctionStart = !WhenBatteryChargeFunctionStart;
        }

        public ICommand EndCharingClick { get; set; }

        private void EndCharingClickHandle()
        {
            WhenBatteryChargeFunctionEnd = !WhenBatteryChargeFunctionEnd;
        }

        public ICommand DoneBuzzerSettingClick { get; set; }

        /// <summary>
        /// No validation runs here and the model is never written; applying the values is entirely
        /// up to the callback.
        /// </summary>
        private void DoneBuzzerSettingClickHandle()
        {
            if (DidFinishSetting != null)
            {
                // The callback runs synchronously on the command's thread, and a second tap
                // invokes it again with the same instance.
                DidFinishSetting(this);
            }
        }

        #region Variables

        /// <summary>
        /// A separate text model is created for each popup instance, so language changes made
        /// through LanguageVM stay local to it.
        /// </summary>
        private LanguagesModel.BuzzerSettingPopupTextViewModel _language = new BuzzerSettingPopupTextViewModel();
        private eNavigationMessage _screenKey;

        /// <summary>
        /// Starts at 0 with the buzzer disabled, which agrees with the volume rule until InitData
        /// assigns real values.
        /// </summary>
        private int _buzzerVolume;
        private Boolean _buzzerEnable;
        private Boolean _atPowerOn;
        private Boolean _atPowerOff;
        private Boolean _atEndOfHeating;
        private Boolean _whenTheAutoShutdownFunction;
        private Boolean _whenBatteryChargeFunctionStart;
        private Boolean _whenBatteryChargeFunctionEnd;

        #endregion
    }
}
