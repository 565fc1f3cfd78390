/*
 * Drives a popup that edits a device's serial number and, for RS and CT devices, its model name,
 * then writes them over Bluetooth through the shared RsCommandApi instance. The constructor seeds
 * the input text from the item model and chooses which model selector to show. The commands are
 * created in HandleEvents, not in the constructor, so they are null until it runs. Saving
 * validates the text, writes the serial number, chains a model-name write when a selector is
 * shown, and reports the outcome through DidFinishInput. The LED, motor and blade commands start a
 * check, then poll its confirm call about once a second, reporting through DidComfirm and holding
 * IsActive false while polling.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using WelmeBex.Bluetooth;
using WelmeBex.Utils;
using WelmeBex.ViewModels.Base;
using WelmeBex.ViewModels.LanguagesModel;
using WelmeBex.Views;
using Xamarin.Forms;

namespace WelmeBex.ViewModels
{
    public class EditSerialNumberViewModel : BasePopupViewModel
    {
        /// <summary>
        /// Receives true only when the serial write succeeds and, if a model selector is shown, the
        /// model-name write succeeds too.
        /// </summary>
        public Action<Boolean> DidFinishInput;
        /// <summary>
        /// Receives (true, null) when a check confirms with "0", or (false, result text) for any
        /// result other than "0" or "1".
        /// </summary>
        public Action<Boolean,String> DidComfirm;
        TopItemsModel _itemModel;
        DisplayType _displayType;
        public ICommand OkTapped { get; set; }
        public ICommand CancelTapped { get; set; }
        public ICommand RS03Tapped { get; set; }
        public ICommand RS0380Tapped { get; set; }
        public ICommand LEDTapped { get; set; }
        public ICommand MotorTapped { get; set; }
        public ICommand BladeAdjustTapped { get; set; }

        string _inputText;
        EditSerialNumberTextViewModel languageVM = new EditSerialNumberTextViewModel();
        /// <summary>
        /// InputRange
        /// </summary>
        private InputRange range = new InputRange(1, RibbonModel.SERIAL_NO_MAX_LENGTH, InputCheckType.BYTES, Keyboard.Numeric);
        /// <summary>
        /// Gets or sets InputText
        /// </summary>
        public string InputText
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
        /// <summary>
        /// Gets or sets Extension
        /// </summary>
		public string Extension { get; set; }
        /// <summary>
        /// Gets Range
        /// </summary>
        public InputRange Range
        {
            // Range allows 1 up to SERIAL_NO_MAX_LENGTH bytes of numeric input, while SaveSetting
            // is stricter and accepts only exactly SERIAL_NO_MAX_LENGTH bytes.
            get { return range; }
        }

        /// <summary>
        /// Chooses which of the two RS model names SaveSetting writes; it only has an effect while
        /// IsShowModel is true.
        /// </summary>
        bool isRS03;
        public Boolean IsRS03
        {
            get
            {
                return isRS03;
            }
            set
            {
                isRS03 = value;
                PushPropertyChanged("IsRS03");
            }
        }

        /// <summary>
        /// Set only for an RS item whose current model name matches one of the two RS resource
        /// strings.
        /// </summary>
        bool isShowModel;
        public Boolean IsShowModel
        {
            get
            {
                return isShowModel;
            }
            set
            {
                isShowModel = value;
                PushPropertyChanged("IsShowModel");
            }
        }

        bool isShowModelCT;
        public Boolean IsShowModelCT
        {
            get
            {
                return isShowModelCT;
            }
            set
            {
                isShowModelCT = value;
                PushPropertyChanged("IsShowModelCT");
            }
        }

        /// <summary>
        /// Unlike the other setters, this one raises a change notice only when the value actually
        /// differs.
        /// </summary>
        bool _wariningVisible;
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

        ObservableCollection<string> _listModelNameCT;
        public ObservableCollection<string> ListModelNameCT
        {
            get { return _listModelNameCT; }
            set
            {
                _listModelNameCT = value;
                PushPropertyChanged("ListModelNameCT");
            }
        }

        private string _modelNameCTCurrent;
        public string ModelNameCTCurrent
        {
            get { return _modelNameCTCurrent; }
            set
            {
                _modelNameCTCurrent = value;
                PushPropertyChanged("ModelNameCTCurrent");
            }
        }

        public override BaseViewModel LanguageVM
        {
            get { return languageVM; }
        }

        /// <summary>
        /// SetupModelName offers list A for the SerialCTA display type and list B for every other
        /// display type.
        /// </summary>
        string[] ModelNameCTsA = { "CT50", "CT52", "CT58" };
        string[] ModelNameCTsB = { "SCT-A50" };

        /// <summary>
        /// Starts true; a started check sets it false, and it returns to true only when a confirm
        /// result other than "1" arrives.
        /// </summary>
        private Boolean _isActive = true;
        public Boolean IsActive
        {
            get { return _isActive; }
            set
            {
                _isActive = value;
                PushPropertyChanged("IsActive");
            }
        }

        public EditSerialNumberViewModel(TopItemsModel itemModel, DisplayType type)
        {
            _itemModel = itemModel;
            _displayType = type;
            // Spaces are stripped so a stored value such as "12 34" becomes "1234" and can pass
            // the digit and byte-length checks in SaveSetting.
            InputText = itemModel.SerialNo.Replace(" ","");
            SetupModelName();
        }

        public override void HandleEvents()
        {
            base.HandleEvents();
            // The Command objects are replaced on every call, so a view binding to them must read
            // them after this method has run.
            OkTapped = new Command((obj) =>
            {
                SaveSetting();
            });

            RS03Tapped = new Command((obj) =>
            {
                IsRS03 = true;
            });

            RS0380Tapped = new Command((obj) =>
            {
                IsRS03 = false;
            });

            LEDTapped = new Command((obj) =>
            {
                LedInspect();
            });

            MotorTapped = new Command((obj) =>
            {
                MotorInspect();
            });

            BladeAdjustTapped = new Command((obj) =>
            {
                BladeAdjust();
            });


        }

        /// <summary>
        /// Setup ModelName 
        /// </summary>
        private void SetupModelName()
        {
            // An RS item whose name matches neither resource string gets no selector, and saving
            // then writes only the serial number.
            if (_itemModel is RsItemModel)
            {
                if (_itemModel.ModelName.Equals(Localize.Resource.AppResources.TOP_SCREEN_RS03))
                {
                    IsShowModel = true;
                    IsRS03 = true;
                    return;
                }
                if (_itemModel.ModelName.Equals(Localize.Resource.AppResources.TOP_SCREEN_RS0380))
                {
                    IsShowModel = true;
                    IsRS03 = false;
                    return;
                }
            }
            else if (_itemModel is CtItemModel)
            {
                IsShowModelCT = true;
                ListModelNameCT = new ObservableCollection<string>(_displayType == DisplayType.SerialCTA ? ModelNameCTsA : ModelNameCTsB);
                // The current name is preselected as is; it is not checked against the list just
                // assigned.
                ModelNameCTCurrent = _itemModel.ModelName;
            }
        }
        /// <summary>
        /// Save Setting
        /// </summary>
        void SaveSetting()
        {
            // The null-or-empty test comes first so GetBytes never receives null; for ASCII digits
            // the UTF-8 byte count equals the character count, so this demands exactly
            // SERIAL_NO_MAX_LENGTH digits.
            if (String.IsNullOrEmpty(InputText) || Encoding.UTF8.GetBytes(InputText).Length != RibbonModel.SERIAL_NO_MAX_LENGTH || !Utils.Utils.IsNumberValidation(InputText))
            {
                // Nothing is sent to the device when validation fails; the popup stays open with
                // the warning shown.
                WarningVisible = true;
                return;
            }
            else
            {
                WarningVisible = false;
                // The same ribbon object goes to every write in this chain and is then stored back
                // on the item and saved.
                var ribbon = _itemModel?.GetRibbonModel();
                RsCommandApi.ShareInstance.WriteSerialNo(ribbon, InputText, (BLEResult res) =>
                {
                    // A failed serial write, or a null item, skips both the model-name write and
                    // the save.
                    if (res.Status == BLEResponseStatus.Success && _itemModel != null)
                    {
                        // The model-name write starts only after the serial write has succeeded,
                        // so the two commands never overlap.
                        if (IsShowModel || IsShowModelCT)
                        {
                            if(_itemModel is RsItemModel)
                                RsCommandApi.ShareInstance.WriteModelName(ribbon, IsRS03 ? languageVM.RS03 : languageVM.RS0380, (res1) =>
                                {
                                    // The ribbon is stored and saved even when the model-name
                                    // write fails; only the callback value reports that failure.
                                    _itemModel.SetRibbonModel(ribbon);
                                    _itemModel.SaveDeviceInfo();
                                    DidFinishInput?.Invoke(res1.Status == BLEResponseStatus.Success);
                                });
                            else if(_itemModel is CtItemModel)
                                RsCommandApi.ShareInstance.WriteModelNameCT(ribbon, ModelNameCTCurrent, (res1) =>
                                {
                                    _itemModel.SetRibbonModel(ribbon);
                                    _itemModel.SaveDeviceInfo();
                                    DidFinishInput?.Invoke(res1.Status == BLEResponseStatus.Success);
                                });
                        }
                        else
                        {
                            _itemModel.SetRibbonModel(ribbon);
                            _itemModel.SaveDeviceInfo();
                            // The status is already known to be Success here, so this always
                            // passes true.
                            DidFinishInput?.Invoke(res.Status == BLEResponseStatus.Success);
                        }
                    }
                    else
                    {
                        // Covers both a failed serial write and a null item; no device info is
                        // saved.
                        DidFinishInput?.Invoke(false);
                    }
                });
            }
        }

        /// <summary>
        /// LED点灯点検 => LED-Inspection
        /// </summary>
        void LedInspect()
        {
            // If the item is null, a null ribbon is passed straight to the command API.
            var ribbon = _itemModel?.GetRibbonModel();
            RsCommandApi.ShareInstance.LedInspection(ribbon, (BLEResult res) =>
             {
                 // When the start command fails nothing is reported and IsActive is left
                 // unchanged.
                 if (res.Status == BLEResponseStatus.Success)
                 {
                     // The view is disabled before polling begins so no other command can be
                     // issued mid-check.
                     IsActive = false;
                     LedInspectConfirm();
                 }
             });
        }

        /// <summary>
        /// プリンティング動作点検 => Motor-Inspection
        /// </summary>
        void MotorInspect()
        {
            var ribbon = _itemModel?.GetRibbonModel();
            RsCommandApi.ShareInstance.MotorInspection(ribbon, (BLEResult res) =>
             {
                 if (res.Status == BLEResponseStatus.Success)
                 {
                     IsActive = false;
                     MotorInspectConfirm();
                 }
             });
        }

				/// <summary>
				/// Blade Adjustment
				/// </summary>
        void BladeAdjust()
        {
            var ribbon = _itemModel?.GetRibbonModel();
            RsCommandApi.ShareInstance.BladePositionAdjustment(ribbon, (BLEResult res) =>
            {
                if (res.Status == BLEResponseStatus.Success)
                {
                    IsActive = false;
                    BladeAdjustConfirm();
                }
            });
        }

        /// <summary>
        /// LED点灯点検確認 -- LED-Inspection Confirm
        /// </summary>
        async void LedInspectConfirm()
        {
            // Each poll, including every re-poll triggered by a "1" result, waits one second
            // first; there is no limit on the number of re-polls.
            await System.Threading.Tasks.Task.Delay(1000);

            var ribbon = _itemModel?.GetRibbonModel();
            RsCommandApi.ShareInstance.LedInspectionConfirm(ribbon, (BLEResult res) =>
             {
                 // A failed poll or a null result ends polling silently, leaving IsActive false
                 // and DidComfirm uncalled.
                 if (res.Status == BLEResponseStatus.Success && res.Result != null)
                 {
                     // "0" ends the LED check successfully. As in the motor and blade checks, any
                     // result other than "0" or "1" is passed to the caller as a failure.
                     switch (res.Result)
                     {
                         case "0":
                             DidComfirm?.Invoke(true,null);
                             IsActive = true;
                            break;
                         case "1":
                             // Result "1" means the check is still running, so this schedules
                             // another delayed poll from inside the callback.
                             LedInspectConfirm();
                            break;
                         default:
                             DidComfirm?.Invoke(false, res.Result.ToString());
                             IsActive = true;
                             break;
                     }
                 }
             });
        }

				/// <summary>
				/// プリンティング動作点検確認 => Motor-Inspection Confirm
				/// </summary>
        async void MotorInspectConfirm()
        {
            // Same one-second wait as the LED check, applied before every motor confirm poll.
            await System.Threading.Tasks.Task.Delay(1000);

            var ribbon = _itemModel?.GetRibbonModel();
            RsCommandApi.ShareInstance.MotorInspectionConfirm(ribbon, (BLEResult res) =>
             {
                 // As with the LED check, a failed or empty response stops polling without
                 // notifying the caller.
                 if (res.Status == BLEResponseStatus.Success && res.Result != null)
                 {
                     switch (res.Result)
                     {
                         case "0":
                             DidComfirm?.Invoke(true, null);
                             IsActive = true;
                             break;
                         case "1":
                             // Keeps polling while the motor check reports "1".
                             MotorInspectConfirm();
                             break;
                         default:
                             DidComfirm?.Invoke(false, res.Result.ToString());
                             IsActive = true;
                             break;
                     }
                 }
             });
        }

        /// <summary>
        /// Blade Adjustment Confirm
        /// </summary>
        async void BladeAdjustConfirm()
        {
            // Waits one second before each blade-adjustment confirm poll.
            await System.Threading.Tasks.Task.Delay(1000);

            var ribbon = _itemModel?.GetRibbonModel();
            RsCommandApi.ShareInstance.BladePositionAdjustmentConfirm(ribbon, (BLEResult res) =>
            {
                // A failed or empty response stops polling and leaves the view disabled.
                if (res.Status == BLEResponseStatus.Success && res.Result != null)
                {
                    switch (res.Result)
                    {
                        case "0":
                            DidComfirm?.Invoke(true, null);
                            IsActive = true;
                            break;
                        case "1":
                            // Result "1" re-polls after another delay; "0" and any other value end
                            // the loop and re-enable the view.
                            BladeAdjustConfirm();
                            break;
                        default:
                            DidComfirm?.Invoke(false, res.Result.ToString());
                            IsActive = true;
                            break;
                    }
                }
            });
        }
    }
}
