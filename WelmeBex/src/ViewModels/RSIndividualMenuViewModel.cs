/*
 * Runs the RS device menu screen. While the screen is visible it keeps a Bluetooth scan cycling,
 * loads the selected device's settings into bindable properties, and writes the user's edits back
 * through RsCommandApi. Appearing and disappearing navigation messages start and stop the scan and
 * call UpdateConnectionState. That method hides the content, runs InitData on a background task
 * and then shows the content again. InitData awaits three device reads in turn when connected, or
 * restores saved settings when offline. Popup view models are built lazily and reseeded each time
 * they are fetched, and their callbacks refresh the shown values from the shared _ribbonModel.
 */
using WelmeBex.Bluetooth;
using WelmeBex.Localize.Resource;
using WelmeBex.Models;
using WelmeBex.Utils;
using WelmeBex.ViewModels.Base;
using WelmeBex.ViewModels.LanguagesModel;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Windows.Input;
using WelmeBex.Views;

namespace WelmeBex.ViewModels
{
    public class RSIndividualMenuViewModel : TemplateViewModel, IBleListener
    {
        /// <summary>
        /// Width in percent of one battery bar, used as the divisor in the BatteryValue setter, so
        /// 100 percent maps to 100 / 25 = 4 bars.
        /// </summary>
        private const int BATTERY_LEVEL_VALUE = 25;
        /// <summary>
        /// Starts false and is set only at the end of the background load in UpdateConnectionState.
        /// Until then, content is hidden on every load, the 500 ms wait runs, and GetDBSetting may
        /// restore saved values.
        /// </summary>
        private bool _didInit;
        private const int PREHEAT_LEVEL_VALUE = 2;
        /// <summary>
        /// Starts true. The appearing handler sets it back to true and the disappearing handler
        /// clears it, and ScanBle reads it to decide whether to act at all.
        /// </summary>
        private bool _isActiveScan = true;
        private RSIndividualMenuTextViewModel _language = new RSIndividualMenuTextViewModel();
        /// <summary>
        /// Fetched from DependencyService on the first ScanBle call and reused after that.
        /// DetectedBLEDevice also calls it, which works because scan results arrive only after
        /// StartLeScan has run through this field.
        /// </summary>
        IBluetoothLE Bluetooth;

        /// <summary>
        /// Registers both navigation handlers with this instance as the subscriber. They stay
        /// registered until UnSubscribe or UnSubscribeToMessages removes them.
        /// </summary>
        public RSIndividualMenuViewModel()
        {
            MessagingCenter.Subscribe<NavigationMessage>(
                this,
                eNavigationMessage.RSIndividualMenuAppearing.ToString(),
                (msg) =>
                {
                    // The boxed _didInit is passed only as the sender argument, which this class's
                    // override just forwards to the base. The load itself runs in the background,
                    // so the scan below starts without waiting for it.
                    UpdateConnectionState(_didInit);
                    // The flag is set again before scanning, so the scan loop restarts each time
                    // the screen appears.
                    _isActiveScan = true;
                    // A new scan generation is begun before scanning, ahead of the delays that
                    // AutoStopScan and AutoStartScan later check through IsScanDelayCurrent.
                    NewScanGeneration();
                    ScanBle(true);
                    RegisterUserEvent();
                });

            MessagingCenter.Subscribe<NavigationMessage>(
                this,
                eNavigationMessage.RSIndividualMenuDisAppearing.ToString(),
                (msg) =>
                {
                    // The scan is stopped before the flag is cleared, because ScanBle returns
                    // early once _isActiveScan is false.
                    ScanBle(false);
                    _isActiveScan = false;
                });
        }

        /// <summary>
        /// Every call is ignored once the screen has disappeared. This lets the scan cycle end
        /// itself, because AutoStopScan and AutoStartScan keep calling back in here.
        /// </summary>
        private async void ScanBle(bool isEnable)
        {
            if( _isActiveScan == false )
            {
                return;
            }

            // Lazy lookup, so no Bluetooth service is requested until the screen first scans.
            if (Bluetooth == null)
            {
                Bluetooth = DependencyService.Get<IBluetoothLE>();
            }

            if (isEnable)
            {
                // This instance is passed as the IBleListener, so scan results for RS devices come
                // back through DetectedBLEDevice.
                Bluetooth.StartLeScan(this, Constants.DeviceType.RS);
                // The scan repeats in a loop: it runs for 3000 ms, pauses for 1000 ms, then runs
                // again, until _isActiveScan is cleared.
                AutoStopScan(Constants.SCAN_TIME);
            }
            else
            {
                Bluetooth.StopLeScan(this, Constants.DeviceType.RS);
            }
        }

        /// <summary>
        /// This is the stop half of the scan cycle. It waits through IsScanDelayCurrent and ends
        /// the chain if that returns false. Otherwise it stops the scan and hands over to
        /// AutoStartScan, which schedules the next start.
        /// </summary>
        public async void AutoStopScan(int ms)
        {
            if (!await IsScanDelayCurrent(ms))
            {
                return;
            }
            ScanBle(false);
            AutoStartScan(Constants.SCAN_REPEAT);
        }

        /// <summary>
        /// This is the start half of the cycle. After its wait, ScanBle(true) starts the scan and
        /// calls AutoStopScan again, which closes the loop. If IsScanDelayCurrent returns false, no
        /// new scan starts.
        /// </summary>
        public async void AutoStartScan(int ms)
        {
            if (!await IsScanDelayCurrent(ms))
            {
                return;
            }
            ScanBle(true);
        }

        /// <summary>
        /// Removes both handlers added in the constructor. Until this runs, MessagingCenter keeps
        /// delivering these navigation messages to the instance.
        /// </summary>
        public void UnSubscribe()
        {
            MessagingCenter.Unsubscribe<NavigationMessage>(
                this,
                eNavigationMessage.RSIndividualMenuAppearing.ToString());

            MessagingCenter.Unsubscribe<NavigationMessage>(
                this,
                eNavigationMessage.RSIndividualMenuDisAppearing.ToString());
        }

        #region   IBleListener
        /// <summary>
        /// Called for each device the scan reports. Devices other than DeviceSelected, or ones not
        /// already paired, fall through with no effect. When DeviceSelected is null, nothing is
        /// done at all.
        /// </summary>
        public void DetectedBLEDevice(RibbonModel device)
        {
            // Only the device selected on this screen is handled, and only if it is already known
            // as paired. A bonded device is reconnected; otherwise the stale pairing is removed.
            if (DeviceSelected != null
            && device.Address == DeviceSelected.Address
            && Bluetooth.IsAlreadyPaired(device))
            {
                // The log line is written once per matching detection, before the bonded branch,
                // so both outcomes are recorded.
                DependencyService.Get<INativeApp>().WriteLog("DevLog_BLE", "Scan detected " + device.Address + " is bonded=" + device.IsBonded);
                if (device.IsBonded == true)
                {
                    DeviceSelected.Connect(false);
                }
                else
                {
                   ((RsItemModel) DeviceSelected).UnpairTask(device, false);
                }
            }
        }

        /// <summary>
        /// An empty implementation of the listener member: no location prompt is shown from this
        /// screen.
        /// </summary>
        public void ShowRequireLocation()
        {
            
        }

        /// <summary>
        /// Also empty, to match ShowRequireLocation.
        /// </summary>
        public void HideRequireLocation()
        {
            
        }

        #endregion


        /// <summary>
        /// Read from the resources on every access, so it follows the current UI language without
        /// caching.
        /// </summary>
        public override string BackButtonTitle { get { return AppResources.INDIVIDUAL_MENU; } }

        /// <summary>
        /// Runs the base unsubscription first, then also removes the appearing handler registered
        /// in the constructor.
        /// </summary>
        public override void UnSubscribeToMessages()
        {
            base.UnSubscribeToMessages();
            MessagingCenter.Unsubscribe<NavigationMessage>(
                this,
                eNavigationMessage.RSIndividualMenuAppearing.ToString());
        }

        /// <summary>
        /// Set only by BackButtonClickHandle and never reset in this class. The three read helpers
        /// and the BuzzerVolume setter check it to skip work while leaving.
        /// </summary>
        bool _backButtonClicked = false;
        public override void BackButtonClickHandle()
        {
            _backButtonClicked = true;
            // Queued device commands are dropped on leaving the screen, and _backButtonClicked
            // stops any further reads from being started.
            RsCommandApi.ShareInstance.ClearCommandQueue();
            // The base back handling runs only after the queue is cleared and the flag is set, so
            // nothing this screen queued outlives it.
            base.BackButtonClickHandle();
        }

        protected override bool IsShowHeaderTextSection3 { get { return true; } }
        public override int GCGenerator
        {
            get
            {
                return 5;
            }
        }

        /// <summary>
        /// Runs the base language refresh, then re-raises this screen's unit-bearing strings and
        /// drops its cached popup text.
        /// </summary>
        public override void UpdateUILanguage()
        {
            base.UpdateUILanguage();
            UpdateLocalize();
        }

        void UpdateLocalize()
        {
            // These three display strings embed localized unit words from _language, so they are
            // re-raised to pick up the new language.
            PushPropertyChanged("HeatTimeValueDisplay");
            PushPropertyChanged("ShutdownTimeDisplay");
            PushPropertyChanged("CompletionTimeDisplay");


            // Cached popup text models are dropped so the next access rebuilds them in the new
            // language.
            _bladeUseWarnLanguageVM = null;
            _shutdownLanguageVM = null;
            _completionTimeLanguageVM = null;
            _heatTimeLanguageVM = null;
            _batteryWarningTextVM = null;
            _editHeatLevelTextVM = null;
        }

        /// <summary>
        /// Example: on a refresh after the first load while disconnected, showHide is false, so the
        /// content stays visible. InitData then routes to GetDBSetting, which does nothing because
        /// _didInit is already true.
        /// </summary>
        protected override void UpdateConnectionState(object sender = null)
        {
            base.UpdateConnectionState(sender);
            bool showHide = false;
            if (_didInit)
            {
                showHide = IsBleConnected;
            }
            else
            {
                showHide = true;
            }
            // The content stays hidden while loading. Before the first load it is always hidden;
            // after that it is hidden only while connected, because the offline path shows saved
            // settings without waiting on Bluetooth.
            IsShowContentView = !showHide;
            // Loading runs on a thread-pool task, so this method returns before the reads finish.
            // The property changes below are raised from that task.
            Task.Run(async () =>
            {
                //make sure ble cmd completed
                if (!_didInit)
                {
                    // Only the first load waits. Later refreshes start reading at once.
                    await Task.Delay(500);
                }

                // When disconnected, pending device commands are dropped so stale writes are not
                // sent later.
                if (!IsBleConnected)
                {
                    RsCommandApi.ShareInstance.ClearCommandQueue();
                }
                
                // If InitData throws, the two lines after it do not run, so _didInit stays false
                // and the content stays hidden.
                await InitData();
                // _didInit is set only after the first load completes. GetDBSetting checks it, so
                // saved settings are loaded only on that first pass.
                _didInit = true;
                IsShowContentView = true;
            });
        }


        /// <summary>
        /// Backing flag for the override below, starting as disconnected.
        /// </summary>
        bool _isBleConnected = false;
        public override bool IsBleConnected
        {
            set
            {
                // Only a real change recomputes IsEnableRefresh and raises notices, so writing the
                // same value again does nothing.
                if (_isBleConnected != value)
                {
                    _isBleConnected = value;
                    // Refresh is enabled only while connected and while content is visible, not
                    // during a load.
                    IsEnableRefresh = IsBleConnected && IsShowContentView;
                    PushPropertyChanged("IsBleConnected");
                    PushPropertyChanged("IsEnableRefresh");
                }
            }
            get
            {
                return _isBleConnected;
            }
        }



        /// <summary>
        /// Event IDs from the device: 1 means heating has completed, 2 means the eco mode changed,
        /// 3 means the heat level changed. Any other ID is ignored here.
        /// </summary>
        protected override void CharacteristicChangedHandle(TopItemsModel item, int eventID, int eventVl, RibbonStripperLogs newLog)
        {
            // The base handler runs before the screen-specific refresh below.
            base.CharacteristicChangedHandle(item, eventID, eventVl, newLog);
           
            // Each case re-reads one field from the shared _ribbonModel. The eventVl argument is
            // not used here.
            switch(eventID)
            {
                case (int)UserEventID.EcoChanged:// mode eco
                    UpdateEcoMode();
                    break;
                case (int)UserEventID.HeatLevelChanged:
                    UpdateHeatTemperatureLevel();
                    break;
                case (int)UserEventID.HeaterComplete:
                    HeaterCompleteHandle();
                    break;
            }

        }

        void HeaterCompleteHandle()
        {
            // After a heating cycle completes, the strip count is read again so the blade-use
            // figure stays current.
            if (!IsBleConnected) return;
            // A failed read is ignored, and the count shown stays as it was.
            RsCommandApi.ShareInstance.ReadStripCount(_ribbonModel, (res) =>
            {
                if(res.Status == BLEResponseStatus.Success)
                {
                    UpdateStripCount();
                }
               
            });
        }

        /// <summary>
        /// Reads run one after another, so the device command queue sees them in order. When
        /// offline, saved settings are shown instead.
        /// </summary>
        private async Task InitData()
        {
            // The results of the three reads are not checked. A failed read just leaves its fields
            // unchanged, and the next read still runs.
            if (IsBleConnected)
            {
                await GetBatteryValue();
                await GetRsServiceDataAtOne();
                await GetRsCommonServiceDataAtOne();
            }
            else
            {
                await GetDBSetting();
            }
        }

        /// <summary>
        /// Returns the same text model for the whole life of this view model.
        /// </summary>
        public override WelmeBex.ViewModels.Base.BaseViewModel LanguageVM
        {
            get
            {
                return _language;
            }
        }

        /// <summary>
        /// Builds every command the view binds to. Most of them first call IsEventValid and do
        /// nothing if it returns false. ExecuteResetBlade and RefreshCommandClick skip that check.
        /// Popup commands send a navigation message whose Parameter is read from the popup's getter
        /// at send time, so the popup is created or reseeded with current values right then.
        /// </summary>
        public override void HandleEvents()
        {
            base.HandleEvents();
            BladeResetClicked = new Command(() =>
            {
                if (IsEventValid() == false)
                {
                    return;
                }
                // Sends no parameter, unlike the other popup messages. No clearing happens here:
                // the strip count is cleared only through ExecuteResetBlade.
                MessagingCenter.Send<NavigationMessage>(new NavigationMessage(), eNavigationMessage.ShowBladeResetPopup.ToString());
            });

            ShutdownTimeClicked = new Command(() =>
            {
                if (IsEventValid() == false)
                {
                    return;
                }

                // Reading ShutDownTimePopupVM here builds the popup on first use and refreshes its
                // input text and language every time.
                MessagingCenter.Send<NavigationMessage>(
                    new NavigationMessage() {
                        Parameter = ShutDownTimePopupVM                       
                    },
                    eNavigationMessage.ShowShutdownTimePopup.ToString());
            });

            // No IsEventValid check. The handler acts only while connected.
            ExecuteResetBlade = new Command(() =>
            {
                ExecuteResetBladeHandle();
            });

            // The command parameter is accepted but not used.
            SwitchModeClick = new Command((obj) =>
            {
                if (IsEventValid() == false)
                {
                    return;
                }
                SwitchModeClickedHandle();
            });

            RegularCompletionTimeClicked = new Command(() =>
            {
                if (IsEventValid() == false)
                {
                    return;
                }
                MessagingCenter.Send<NavigationMessage>(
                    new NavigationMessage()
                    {
                        Parameter = CompletionTimePopupVM
                    }
                    , eNavigationMessage.ShowRegularComptionTimePopup.ToString());
            });

            HeatTemperatureLevelClick = new Command(() =>
            {
                if (IsEventValid() == false)
                {
                    return;
                }
                MessagingCenter.Send<NavigationMessage>(
                    new NavigationMessage()
                    {
                        Parameter = EditHeatLevelPopupVM
                    },
                    eNavigationMessage.ShowHeatLevelPopup.ToString());
            });

            BatteryAreaClick = new Command(() =>
            {
                if (IsEventValid() == false)
                {
                    return;
                }
                MessagingCenter.Send<NavigationMessage>(
                    new NavigationMessage()
                    {
                        Parameter = BatteryWarningPoupVM
                    },
                    eNavigationMessage.ShowBatteryWarningPopup.ToString());
            });

            BladeUsedClick = new Command(() =>
            {
                if (IsEventValid() == false)
                {
                    return;
                }
                MessagingCenter.Send<NavigationMessage>(
                    new NavigationMessage()
                    {
                        Parameter = BladeUsedWarningPopupVM
                    },
                    eNavigationMessage.ShowBladeUsedWarningPopup.ToString());
            });

            HeatTimeExtensionClick = new Command(() =>
            {
                if (IsEventValid() == false)
                {
                    return;
                }
                MessagingCenter.Send<NavigationMessage>(
                    new NavigationMessage()
                    {
                        Parameter = HeatTimeExtensionPopupVM
                    },
                    eNavigationMessage.ShowHeatTimePopup.ToString());
            });

            OptimizationClick = new Command(() =>
            {
                if (IsEventValid() == false)
                {
                    return;
                }
                OptimizationClickHandle();
            });

            ApplyPresetClick = new Command(() =>
            {
                if (IsEventValid() == false)
                {
                    return;
                }
                ApplyPresetClickHandle();
            });

            LogChartClick = new Command(() =>
            {
                if (IsEventValid() == false)
                {
                    return;
                }
                LogChartClickHandle();
            });

            BuzzerVolumeClicked = new Command(() =>
            {
                if (IsEventValid() == false)
                {
                    return;
                }
                // Reading _buzzerSettingVM reloads the popup from _ribbonModel before it is sent.
                MessagingCenter.Send<NavigationMessage>(
                    new NavigationMessage()
                    {
                        Parameter = _buzzerSettingVM
                    },
                   eNavigationMessage.ShowBuzzerVolumePopup.ToString());
            });

            // No IsEventValid check. Whether refresh is offered is controlled through
            // IsEnableRefresh.
            RefreshCommandClick = new Command(() =>
            {
                RefreshCommandClickHandle();
            });

        }

        /// <summary>
        /// Passed as the screen key to the popup view models built below. EditHeatLevelPopupVM
        /// passes the same enum value directly.
        /// </summary>
        public override eNavigationMessage ScreenKey
        {
            get
            {
                return eNavigationMessage.RSIndividualMenu;
            }
        }




        /// <summary>
        /// Invoked with the new visibility on every IsShowContentView write, including writes that
        /// do not change the value.
        /// </summary>
        public Action<bool> DidLoadContent;
        bool _isShowContentView = true;
        /// <summary>
        /// The setter has no change check. Each write recomputes refresh and raises notices, even
        /// when the value is unchanged.
        /// </summary>
        public bool IsShowContentView
        {
            set
            {
                _isShowContentView = value;

                // Uses the same formula as the IsBleConnected setter, so a change to either input
                // keeps refresh in step.
                IsEnableRefresh = IsBleConnected && IsShowContentView;

                // On iOS the visibility change is raised 300 ms later, while the loading-view flag
                // is raised at once.
                if (Device.RuntimePlatform.Equals("iOS"))
                {
                    Task.Run(async () =>
                    {
                        await Task.Delay(300);
                        PushPropertyChanged("IsShowContentView");
                    });
                }
                else
                {
                    PushPropertyChanged("IsShowContentView");
                }
                // IsShowLoadingView is derived from this flag, so its notice is raised on every
                // write, with no delay on any platform.
                PushPropertyChanged("IsShowLoadingView");

                if (DidLoadContent != null)
                {
                    DidLoadContent(_isShowContentView);
                }
            }
            get
            {
                return _isShowContentView;
            }
        }
        /// <summary>
        /// Always the opposite of IsShowContentView, and has no backing field of its own.
        /// </summary>
        public bool IsShowLoadingView
        {
            get
            {
                return !IsShowContentView;
            }
        }
        int _batteryValue;
        /// <summary>
        /// Private, and set only after a successful read in GetBatteryValue. The view binds to
        /// BatteryDisplay, BatteryLevel and NotifyBatteryWarning instead.
        /// </summary>
        int BatteryValue
        {
            get
            {
                return _batteryValue;
            }
            set
            {
                _batteryValue = value;
                // Maps a 0-100 percentage onto a bar level by rounding up in steps of
                // BATTERY_LEVEL_VALUE: 0 gives 0, 1 to 25 give 1, 26 to 50 give 2, 76 to 100 give
                // 4. Any non-zero charge shows at least one bar.
                BatteryLevel = (int)Math.Ceiling(_batteryValue * 1.0 / BATTERY_LEVEL_VALUE);
                // The percent sign is appended with no space, so a value of 37 shows as "37%".
                BatteryDisplay = $"{BatteryValue}{"%"}";
                // NotifyBatteryWarning compares this value against BatteryWarningThreshold, so it
                // must be re-raised whenever either side changes.
                PushPropertyChanged("NotifyBatteryWarning");
            }
        }


        string _batteryDisplay;
        public string BatteryDisplay
        {
            set
            {
                _batteryDisplay = value;
                PushPropertyChanged("BatteryDisplay");
            }
            get
            {
                return _batteryDisplay;
            }
        }

        int _batteryLevel;
        public int BatteryLevel
        {
            set
            {
                _batteryLevel = value;
                PushPropertyChanged("BatteryLevel");
            }
            get
            {
                return _batteryLevel;
            }
        }

        /// <summary>
        /// The task always completes. When disconnected or leaving the screen, it completes at once
        /// with a failure status, so InitData never waits forever.
        /// </summary>
        private Task<BLEResult> GetBatteryValue()
        {
            var tcs = new TaskCompletionSource<BLEResult>();
            if (IsBleConnected && !_backButtonClicked)
            {
                // The callback completes the task whatever the status, and also when _ribbonModel
                // is null, so the awaiting InitData always moves on.
                RsCommandApi.ShareInstance.ReadBatteryLevel(_ribbonModel, (res) =>
                {
                    if (_ribbonModel != null)
                    {
                        // Model fields are read under a lock on the shared model, so one read
                        // reflects a single consistent update.
                        lock (_ribbonModel)
                        {
                            // Only a successful read changes BatteryValue and calls UpdateRsInfo.
                            // A failure keeps the previous percentage on screen.
                            if (res.Status == BLEResponseStatus.Success)
                            {
                                BatteryValue = _ribbonModel.BatteryLevel;
                                UpdateRsInfo();
                            }
                        }
                    }
                    tcs.SetResult(res);
                });
            }
            else {
                tcs.SetResult(new BLEResult()
                {
                    Status = BLEResponseStatus.Faile
                });
            }
            return tcs.Task;
        }

        Int32 _batteryWarningThreshold;
        /// <summary>
        /// Set from the device read and after a confirmed write. It raises only
        /// NotifyBatteryWarning, because nothing on screen shows the raw threshold through this
        /// name.
        /// </summary>
        public Int32 BatteryWarningThreshold
        {
            set
            {
                _batteryWarningThreshold = value;
                PushPropertyChanged("NotifyBatteryWarning");
            }
            get
            {
                return _batteryWarningThreshold;
            }
        }



        /// <summary>
        /// Example: with a threshold of 20, a battery value of 19 raises the warning and 20 does
        /// not.
        /// </summary>
        public bool NotifyBatteryWarning
        {
            get
            {
                // With a threshold of 0 this is never true, because a battery value cannot be
                // below 0.
                return BatteryValue < BatteryWarningThreshold;
            }
        }

        /// <summary>
        /// A null model yields 0 rather than throwing. The model count is cast down to Int32.
        /// </summary>
        private void UpdateStripCount()
        {
            StripCountValue = _ribbonModel != null ? (int)_ribbonModel.StripCount : 0;
        }

        Int32 _baldeValue;
        /// <summary>
        /// Raises NotifyBladeUseOverThreshold as well, because that flag compares this value with
        /// the threshold.
        /// </summary>
        public Int32 StripCountValue
        {
            set
            {
                _baldeValue = value;
                PushPropertyChanged("StripCountValue");
                PushPropertyChanged("NotifyBladeUseOverThreshold");
            }
            get
            {
                return _baldeValue;
            }
        }

        Int32 _thicknessLevel;
        public Int32 ThicknessLevel
        {
            set
            {
                _thicknessLevel = value;
                PushPropertyChanged("ThicknessLevel");
            }
            get
            {
                return _thicknessLevel;
            }
        }

        Int32 _heatTemperatureLevel;
        /// <summary>
        /// The setter raises only the display property, not its own name, because the view shows
        /// the one-based value.
        /// </summary>
        public Int32 HeatTemperatureLevel
        {
            set
            {
                _heatTemperatureLevel = value;
                PushPropertyChanged("HeatTemperatureLevelDisPlay");
            }
            get
            {
                return _heatTemperatureLevel;
            }
        }

        public Int32 HeatTemperatureLevelDisPlay
        {
            get
            {
                // The device stores the heat level zero-based while the screen shows it one-based,
                // so a stored 0 displays as 1 and a stored 3 as 4.
                return HeatTemperatureLevel + 1;
            }
        }

        /// <summary>
        /// Reads the level straight from the shared model. It is called after a heat-level event
        /// and after each heat-level write.
        /// </summary>
        void UpdateHeatTemperatureLevel()
        {
            HeatTemperatureLevel = _ribbonModel.HeatTempuratureLevel;
        }

        Int32 _shutdownTimeValue;
        /// <summary>
        /// The setter raises only ShutdownTimeDisplay, the string the view shows.
        /// </summary>
        public Int32 ShutdownTimeValue
        {
            set
            {
                _shutdownTimeValue = value;
                PushPropertyChanged("ShutdownTimeDisplay");
            }
            get
            {
                return _shutdownTimeValue;
            }
        }
        /// <summary>
        /// For a value of 5 this gives "5 " followed by the localized MINS word, and it is
        /// re-raised on a language change.
        /// </summary>
        public string ShutdownTimeDisplay
        {
            get
            {
                return $"{ShutdownTimeValue} {_language.MINS}";
            }
        }

        Int32 _completionTimeValue;
        /// <summary>
        /// Like ShutdownTimeValue, the setter raises only the display string.
        /// </summary>
        public Int32 CompletionTimeValue
        {
            set
            {
                _completionTimeValue = value;
                PushPropertyChanged("CompletionTimeDisplay");
            }
            get
            {
                return _completionTimeValue;
            }
        }
        /// <summary>
        /// For a value of 30 this gives "30 " followed by the localized SECS word.
        /// </summary>
        public string CompletionTimeDisplay
        {
            get
            {
                return $"{CompletionTimeValue} {_language.SECS}";
            }
        }

        Boolean _isEcoMode = false;
        /// <summary>
        /// Change-checked, and it also raises IsPreHeatMode because that property is just the
        /// negation.
        /// </summary>
        public bool IsEcoMode
        {
            set
            {
                if (_isEcoMode != value)
                {
                    _isEcoMode = value;
                    PushPropertyChanged("IsEcoMode");
                    PushPropertyChanged("IsPreHeatMode");
                }
            }
            get
            {
                return _isEcoMode;
            }
        }

        /// <summary>
        /// Called after an eco-changed event and after every eco-mode write. It picks the live
        /// model when connected, and saved settings otherwise.
        /// </summary>
        void UpdateEcoMode()
        {
            if (IsBleConnected)
            {
                IsEcoMode = _ribbonModel.EcoMode == WriteSettingCommandID.ECO;
            }
            else
            {
                // Offline, eco mode comes from the saved PreheatMode field, which uses 1 for eco,
                // the same value the device uses.
                IsEcoMode = SaveSetting.PreheatMode == WriteSettingCommandID.ECO;
            }

            // The heat time extension is read again only in eco mode.
            if (IsEcoMode) GetHeatTimeValue();
        }

        /// <summary>
        /// Derived, so the two modes are always shown as mutually exclusive.
        /// </summary>
        public bool IsPreHeatMode { get { return !IsEcoMode; } }

        Int32 _buzzerVolume;
        /// <summary>
        /// Example: a volume of 0 sets BuzzerEnable to false, and a volume of 3 sets it to true.
        /// </summary>
        public Int32 BuzzerVolume
        {
            set
            {
                _buzzerVolume = value;
                if (!_backButtonClicked)
                {
                    PushPropertyChanged("BuzzerVolume");
                    // While leaving the screen neither the change notice nor BuzzerEnable is
                    // updated. A volume of 0 means the buzzer is off.
                    BuzzerEnable = BuzzerVolume > 0;
                }
            }
            get
            {
                return _buzzerVolume;
            }
        }

        Boolean _buzzerEnable;
        /// <summary>
        /// Change-checked, so setting the same state again raises no notice.
        /// </summary>
        public Boolean BuzzerEnable
        {
            set
            {
                if (_buzzerEnable != value)
                {
                    _buzzerEnable = value;
                    PushPropertyChanged("BuzzerEnable");
                }
            }
            get
            {

                return _buzzerEnable;
            }
        }

        public ICommand BladeResetClicked { get; set; }
        public ICommand ShutdownTimeClicked { get; set; }
        public ICommand RegularCompletionTimeClicked { get; set; }
        public ICommand BuzzerVolumeClicked { get; set; }

        public ICommand ExecuteResetBlade { get; set; }

        /// <summary>
        /// Does nothing while offline. The callback refreshes the count whatever the write status,
        /// so a failed clear still re-shows the model's value.
        /// </summary>
        void ExecuteResetBladeHandle()
        {
            if (IsBleConnected)
            {
                RsCommandApi.ShareInstance.ClearStripCount(_ribbonModel, new BLECharacteristicInteractionDelegate((res) =>
                {
                    UpdateStripCount();
                }));
            }
        }
        InputPopupTextViewModel _completionTimeLanguageVM;
        /// <summary>
        /// Built once and then cached. UpdateLocalize clears the cache, so the next access rebuilds
        /// it in the current language.
        /// </summary>
        public InputPopupTextViewModel CompletionTimeLanguageVM
        {
            get
            {
                if (_completionTimeLanguageVM == null)
                {
                    _completionTimeLanguageVM = new InputPopupTextViewModel(
                        _language.RegularCompletionTitle,
                        _language.RegularCompletionMessage,
                        _language.Cancel,
                        _language.OK,
                        string.Empty);
                }
                return _completionTimeLanguageVM;
            }
        }

        InputPopupViewModel _completionTimePopupVM;
        /// <summary>
        /// The popup and its DidFinishInput callback are created only once. Later accesses reuse
        /// them and just refresh the language and the seeded input text.
        /// </summary>
        public InputPopupViewModel CompletionTimePopupVM
        {
            get
            {
                if (_completionTimePopupVM == null)
                {
                    // The regular completion time is accepted as a whole number from 1 to 60,
                    // shown in seconds.
                    var range = new InputRange(1, WriteSettingCommandID.COMPLETE_TIME_MAX, new InputCheckType[] { InputCheckType.NUMBER, InputCheckType.INTEGER }, Keyboard.Numeric);

                    _completionTimePopupVM = new InputPopupViewModel(CompletionTimeLanguageVM, ScreenKey, range);

                    _completionTimePopupVM.DidFinishInput =
                        new Action<bool, String>((bool isSave, string result) =>
                        {
                            // Cancel or empty input writes nothing. Int32.Parse here throws on
                            // text that is not an integer.
                            if (isSave && !string.IsNullOrEmpty(result))
                            {
                                // The callback ignores the write status. It re-reads the model
                                // value and saves device info even when the write failed.
                                RsCommandApi.ShareInstance.WriteRegularCompletionTime(_ribbonModel, Int32.Parse(result), new BLECharacteristicInteractionDelegate((res) =>
                                {
                                    CompletionTimeValue = _ribbonModel.RegularCompleteTime;
                                    DeviceSelected.SaveDeviceInfo();
                                }));
                            }
                        });
                }



                // The language model may have been rebuilt since the popup was created, so the
                // popup is handed the current one each time.
                _completionTimePopupVM.UpdateLocalize(CompletionTimeLanguageVM);

                // The popup is reseeded with the device's current value each time it is opened.
                _completionTimePopupVM.InputText = _ribbonModel.RegularCompleteTime.ToString().Trim();

                return _completionTimePopupVM;
            }
        }

        InputPopupViewModel _shutDownTimePopupVM;
        /// <summary>
        /// Unlike the other input popups, this one is seeded from the on-screen ShutdownTimeValue
        /// rather than directly from the model.
        /// </summary>
        public InputPopupViewModel ShutDownTimePopupVM
        {
            get
            {
                if (_shutDownTimePopupVM == null)
                {
                    // The shutdown time is accepted as a whole number from 1 to 10, shown in
                    // minutes.
                    var range = new InputRange(WriteSettingCommandID.POWER_OFF_TIME_MIN, WriteSettingCommandID.POWER_OFF_TIME_MAX, new InputCheckType[] { InputCheckType.NUMBER, InputCheckType.INTEGER }, Keyboard.Numeric);

                    _shutDownTimePopupVM = new InputPopupViewModel(ShutdownLanguageVM, ScreenKey, range);

                    _shutDownTimePopupVM.DidFinishInput =
                        new Action<bool, String>((isSave, result) =>
                        {
                            if (isSave && !string.IsNullOrEmpty(result))
                            {
                                Int32 powOffTime = Int32.Parse(result);
                                // As with the completion time, the callback shows the model value
                                // and saves device info without checking the status.
                                RsCommandApi.ShareInstance.WritePowerOffTime(_ribbonModel, powOffTime, new BLECharacteristicInteractionDelegate((res) =>
                                {
                                    ShutdownTimeValue = _ribbonModel.PowerOffTime;
                                    DeviceSelected.SaveDeviceInfo();
                                }));
                            }
                        });
                }


                _shutDownTimePopupVM.InputText = ShutdownTimeValue.ToString();
                _shutDownTimePopupVM.UpdateLocalize(ShutdownLanguageVM);
                return _shutDownTimePopupVM;
            }
        }

        InputPopupTextViewModel _shutdownLanguageVM;
        /// <summary>
        /// Cached until UpdateLocalize clears it, then rebuilt from _language.
        /// </summary>
        public InputPopupTextViewModel ShutdownLanguageVM
        {
            get
            {
                if (_shutdownLanguageVM == null)
                {
                    _shutdownLanguageVM = new InputPopupTextViewModel(_language.ShutdownTime, _language.TimeLimit, _language.Cancel, _language.OK, string.Empty);
                }
                return _shutdownLanguageVM;
            }
        }

        public ICommand SwitchModeClick { get; set; }

        void SwitchModeClickedHandle()
        {
            // The toggle is applied on screen right away. Afterwards UpdateEcoMode syncs it back
            // to the model value, so a failed write reverts it.
            IsEcoMode = !IsEcoMode;
            // Maps the new screen state to the device code. It is computed after the toggle, so it
            // matches what is now shown.
            Int32 ecoMode = IsEcoMode ? WriteSettingCommandID.ECO : WriteSettingCommandID.PREHEATE;


            // While offline, only the on-screen toggle changes. Nothing is written or saved.
            if (IsBleConnected)
            {
                // UpdateEcoMode runs whatever the status. Saving and UpdateRsInfo happen only
                // after a successful write.
                RsCommandApi.ShareInstance.WriteEcoMode(_ribbonModel, ecoMode, new BLECharacteristicInteractionDelegate((res) =>
                {
                    UpdateEcoMode();
                    if (res.Status == BLEResponseStatus.Success)
                    {
                        DeviceSelected.SaveDeviceInfo();
                        UpdateRsInfo();
                    }

                }));
            }
        }

        EditLevelPopupTextViewModel _editHeatLevelTextVM;
        /// <summary>
        /// Cached text for the heat-level popup. UpdateLocalize clears it so a language change
        /// rebuilds it.
        /// </summary>
        EditLevelPopupTextViewModel _EditHeatLevelTextVM
        {
            get
            {
                if (_editHeatLevelTextVM == null)
                {
                    _editHeatLevelTextVM = new EditLevelPopupTextViewModel(_language.HeatTemperatureLevel,
                                                                                _language.Cancel,
                                                                                _language.OK);
                }
                return _editHeatLevelTextVM;
            }
        }

        EditLevelPopupViewModel _editHeatLevelPopupVM;
        /// <summary>
        /// Built once with no input checks and the default keyboard, because the value comes from a
        /// level picker rather than typed text.
        /// </summary>
        EditLevelPopupViewModel EditHeatLevelPopupVM
        {
            get
            {
                if (_editHeatLevelPopupVM == null)
                {
                    _editHeatLevelPopupVM = new EditLevelPopupViewModel(_EditHeatLevelTextVM, eNavigationMessage.RSIndividualMenu, new InputRange(WriteSettingCommandID.HEAT_LEVEL_MIN_DISPLAY, WriteSettingCommandID.HEAT_LEVEL_MAX_DISPLAY, InputCheckType.NONE, Keyboard.Default));

                    _editHeatLevelPopupVM.DidFinishInput =
                        new Action<bool, int>((isOk, newValue) =>
                        {
                            if (isOk)
                            {
                                // Only a confirmed choice is written. Cancelling leaves the device
                                // and the screen untouched.
                                HandleUpdateHeatLevel(newValue);
                            }
                        });
                }
                _editHeatLevelPopupVM.UpdateLocalize(_EditHeatLevelTextVM);
                // The popup is seeded with the one-based display value, matching the 1 to 4 range
                // it was built with.
                _editHeatLevelPopupVM.Level = HeatTemperatureLevelDisPlay;
                return _editHeatLevelPopupVM;
            }
        }

        public ICommand HeatTemperatureLevelClick { get; set; }

        /// <summary>
        /// Example: picking 3 in the popup writes level 2 to the device. The callback then reads
        /// the model level back, so the display shows 3 again.
        /// </summary>
        void HandleUpdateHeatLevel(int newLevel)
        {
            // The popup works in the one-based display range 1 to 4, so the value is shifted back
            // to the zero-based level the device stores before writing.
            newLevel--;
            // The callback re-reads the level and saves device info without checking the write
            // status.
            RsCommandApi.ShareInstance.WriteHeatLevel(_ribbonModel, newLevel, new BLECharacteristicInteractionDelegate((res) =>
            {
                UpdateHeatTemperatureLevel();
                DeviceSelected.SaveDeviceInfo();
            }));
        }

        EditLevelPopupTextViewModel _mEditPreHeatLevelTextVM;
        EditLevelPopupTextViewModel _EditPreHeatLevelTextVM
        {
            get
            {
                if (_mEditPreHeatLevelTextVM == null)
                {
                    _mEditPreHeatLevelTextVM = new EditLevelPopupTextViewModel(_language.PreheatLevel,
                                                                                _language.Cancel,
                                                                                _language.OK);
                }
                return _mEditPreHeatLevelTextVM;
            }
        }

        BuzzerSettingPopupViewModel _buzzerSettingVMInstance;
        /// <summary>
        /// The instance is created once, but every access reloads it from _ribbonModel, so each
        /// opening shows the device's current buzzer settings.
        /// </summary>
        private BuzzerSettingPopupViewModel _buzzerSettingVM
        {
            get
            {
                if (_buzzerSettingVMInstance == null)
                {
                    _buzzerSettingVMInstance = new BuzzerSettingPopupViewModel(ScreenKey, DoneBuzzerSettingClickHandle);
                }
                _buzzerSettingVMInstance.InitData(_ribbonModel);
                return _buzzerSettingVMInstance;
            }
        }

        /// <summary>
        /// Passed to the popup as its done callback. While offline the chosen settings are dropped
        /// without being written.
        /// </summary>
        private void DoneBuzzerSettingClickHandle(BuzzerSettingPopupViewModel vm)
        {
            if (IsBleConnected)
            {
                RsCommandApi.ShareInstance.WriteBuzzerFlags(_ribbonModel, vm, new BLECharacteristicInteractionDelegate((res) =>
                {
                    if (res.Status == BLEResponseStatus.Success)
                    {
                        DeviceSelected.SaveDeviceInfo();
                    }
                }));

                // Flags and volume are written as two separate commands. Only the second updates
                // the on-screen volume, so it shows the device's value even if the write fails.
                RsCommandApi.ShareInstance.WriteBuzzerVolume(_ribbonModel, vm.BuzzerVolume, new BLECharacteristicInteractionDelegate((res) =>
                {
                    if (res.Status == BLEResponseStatus.Success)
                    {
                        DeviceSelected.SaveDeviceInfo();
                    }
                    BuzzerVolume = _ribbonModel.BuzzerVolume;
                    UpdateRsInfo();

                }));
            }


        }

        public System.Windows.Input.ICommand BatteryAreaClick { get; set; }

        EditLevelPopupTextViewModel _batteryWarningTextVM;
        EditLevelPopupTextViewModel _BatteryWarningTextVM
        {
            get
            {
                if (_batteryWarningTextVM == null)
                {
                    _batteryWarningTextVM = new EditLevelPopupTextViewModel(_language.Battery,
                                                                                _language.Cancel,
                                                                                _language.OK);
                }
                return _batteryWarningTextVM;
            }
        }

        SliderPopupViewModel _batteryWarningPoupVM;
        /// <summary>
        /// Created once with UpdateBatteryWarningThreshold as its result callback. The maximum is
        /// passed before the minimum, and the slider is reseeded from the current threshold on
        /// every access.
        /// </summary>
        public SliderPopupViewModel BatteryWarningPoupVM
        {
            get
            {
                if (_batteryWarningPoupVM == null)
                {
                    // The slider covers 0 to 99 percent. A value of 0 turns the battery warning
                    // off, as described at NotifyBatteryWarning.
                    _batteryWarningPoupVM = new SliderPopupViewModel(_BatteryWarningTextVM, ScreenKey, WriteSettingCommandID.BATTERY_WARNING_THRESHOLD_MAX, WriteSettingCommandID.BATTERY_WARNING_THRESHOLD_MIN, UpdateBatteryWarningThreshold, "%");
                }
                _batteryWarningPoupVM.SliderValue = BatteryWarningThreshold;
                _batteryWarningPoupVM.UpdateLocalize(_BatteryWarningTextVM);
                return _batteryWarningPoupVM;
            }

        }

        /// <summary>
        /// Cancel, or any result while offline, changes nothing. After a successful write it shows
        /// newValue itself rather than re-reading the model.
        /// </summary>
        private void UpdateBatteryWarningThreshold(bool isOk, Int32 newValue)
        {
            if (isOk)
            {
                if (IsBleConnected)
                {
                    RsCommandApi.ShareInstance.WriteBatteryWarningThreshold(_ribbonModel, newValue, new BLECharacteristicInteractionDelegate((res) =>
                    {
                        if (res.Status == BLEResponseStatus.Success)
                        {
                            // The new threshold is shown only after the device confirms the write.
                            BatteryWarningThreshold = newValue;
                            UpdateRsInfo();
                        }
                    }));
                }
            }
        }

        public System.Windows.Input.ICommand BladeUsedClick { get; set; }

        Int32 _bladeUseWarningThreshold;
        /// <summary>
        /// Raises both the warning flag and the suffix text, because both depend on this value.
        /// </summary>
        public Int32 BladeUseWarningThreshold
        {
            get
            {
                return _bladeUseWarningThreshold;
            }
            set
            {
                _bladeUseWarningThreshold = value;
                PushPropertyChanged("NotifyBladeUseOverThreshold");
                PushPropertyChanged("BladeUseWarningThresholdDisPlay");
            }
        }

        /// <summary>
        /// Example: a threshold of 500 gives "/500", shown after the strip count.
        /// </summary>
        public string BladeUseWarningThresholdDisPlay
        {
            get
            {

                // A threshold of 0 shows no "/limit" suffix, so only the plain count is displayed.
                if (BladeUseWarningThreshold > 0)
                {
                    return string.Format("/{0}", BladeUseWarningThreshold);
                }
                return string.Empty;
            }
        }


        /// <summary>
        /// One read fills most of the screen's fields from the shared model. The fields are copied
        /// whatever the status, so after a failed read the screen shows whatever the model already
        /// held.
        /// </summary>
        private Task<BLEResult> GetRsServiceDataAtOne()
        {
            var tcs = new TaskCompletionSource<BLEResult>();
            if (IsBleConnected && !_backButtonClicked)
            {
                RsCommandApi.ShareInstance.ReadRsServiceDataAtOne(_ribbonModel, (res) =>
                {
                    if (_ribbonModel != null)
                    {
                        lock (_ribbonModel)
                        {
                            StripCountValue = (Int32)_ribbonModel.StripCount;

                            BatteryWarningThreshold = _ribbonModel.BatteryWarningThershold;
                            BladeUseWarningThreshold = (Int32)_ribbonModel.BladeWarning;

                            BuzzerVolume = _ribbonModel.BuzzerVolume;

                            // IsEcoMode is set directly here rather than through UpdateEcoMode, so
                            // this path starts no extra heat-time read.
                            IsEcoMode = _ribbonModel.EcoMode == WriteSettingCommandID.ECO;

                            HeatTemperatureLevel = _ribbonModel.HeatTempuratureLevel;
                            CompletionTimeValue = _ribbonModel.RegularCompleteTime;
                            HeatTimeValue = _ribbonModel.HeatTimeExtension;
                        }
                    }

                    tcs.SetResult(res);
                });
            }
            else {
                tcs.SetResult(new BLEResult()
                {
                    Status = BLEResponseStatus.Faile
                });
            }

            return tcs.Task;
        }

        /// <summary>
        /// Same always-completing pattern as the other reads, but only the power-off time is taken
        /// from this read.
        /// </summary>
        private Task<BLEResult> GetRsCommonServiceDataAtOne()
        {
            var tcs = new TaskCompletionSource<BLEResult>();
            if (IsBleConnected && !_backButtonClicked)
            {
                RsCommandApi.ShareInstance.ReadCommonServiceDataAtOne(_ribbonModel, (res) =>
                {
                    if (_ribbonModel != null)
                    {
                        lock (_ribbonModel)
                        {
                            ShutdownTimeValue = _ribbonModel.PowerOffTime;
                        }
                    }
                    tcs.SetResult(res);
                });
            }
            else {
                tcs.SetResult(new BLEResult()
                {
                    Status = BLEResponseStatus.Faile
                });
            }
            return tcs.Task;
        }

        /// <summary>
        /// Runs only on the offline path of InitData.
        /// </summary>
        private Task<object> GetDBSetting()
        {
            var tcs = new TaskCompletionSource<object>();

            // Saved settings are used only on the first offline load, so they do not overwrite
            // values already shown.
            if (IsBleConnected == false && SaveSetting != null && _didInit == false)
            {
                // Only these six values are restored. Battery, strip count and the warning
                // thresholds keep whatever they held before.
                lock (SaveSetting)
                {
                    HeatTemperatureLevel = (Int32)SaveSetting.HeatLevel;
                    CompletionTimeValue = (Int32)SaveSetting.RegularCompletionTime;
                    IsEcoMode = SaveSetting.PreheatMode == WriteSettingCommandID.ECO;
                    ShutdownTimeValue = (Int32)SaveSetting.PowerOffTime;
                    BuzzerVolume = (Int32)SaveSetting.BuzzerVolume;
                    HeatTimeValue = (Int32)SaveSetting.HeatTimeExtension;
                }
            }

            // This always finishes synchronously. The task exists only so InitData can await both
            // paths the same way.
            tcs.SetResult(new Object());
            return tcs.Task;
        }

        /// <summary>
        /// Example: with a threshold of 1000, a count of 1000 shows no warning and 1001 shows it.
        /// </summary>
        public bool NotifyBladeUseOverThreshold
        {
            get
            {
                // Strict greater-than, so the warning appears only once the strip count passes the
                // threshold. With a threshold of 0 any count above 0 raises it.
                return StripCountValue > BladeUseWarningThreshold;
            }
        }

        InputPopupViewModel _bladeUsedWarningPopupVM;
        /// <summary>
        /// Seeded from the model's BladeWarning on every access. The threshold shown changes only
        /// after a successful write.
        /// </summary>
        public InputPopupViewModel BladeUsedWarningPopupVM
        {
            get
            {
                if (_bladeUsedWarningPopupVM == null)
                {
                    // The blade warning accepts 0 to 300000. The same upper limit appears in the
                    // popup's range text, so both must change together.
                    var range = new InputRange(WriteSettingCommandID.BLADE_WARNING_MIN, WriteSettingCommandID.BLADE_WARNING_MAX, new InputCheckType[] { InputCheckType.NUMBER, InputCheckType.INTEGER }, Keyboard.Numeric);

                    _bladeUsedWarningPopupVM = new InputPopupViewModel(BladeUseWarnLanguageVM, ScreenKey, range);

                    _bladeUsedWarningPopupVM.DidFinishInput =
                        new Action<bool, String>((isSave, result) =>
                        {
                            if (isSave && !string.IsNullOrEmpty(result))
                            {
                                Int32 numberStrip = Int32.Parse(result);
                                RsCommandApi.ShareInstance.WriteBladeWarning(_ribbonModel, numberStrip, new BLECharacteristicInteractionDelegate((res) =>
                                {
                                    if (res.Status == BLEResponseStatus.Success)
                                    {
                                        // The model value is read back rather than using the typed
                                        // number, so the screen shows what the model holds after
                                        // the write.
                                        BladeUseWarningThreshold = (Int32)_ribbonModel.BladeWarning;
                                        UpdateRsInfo();
                                    }
                                }));
                            }
                        });
                }


                _bladeUsedWarningPopupVM.InputText = _ribbonModel.BladeWarning.ToString();
                _bladeUsedWarningPopupVM.UpdateLocalize(BladeUseWarnLanguageVM);
                return _bladeUsedWarningPopupVM;
            }
        }

        InputPopupTextViewModel _bladeUseWarnLanguageVM;
        /// <summary>
        /// The TimeLimit message given at construction is replaced by the range text on every
        /// access.
        /// </summary>
        public InputPopupTextViewModel BladeUseWarnLanguageVM
        {
            get
            {
                if (_bladeUseWarnLanguageVM == null)
                {
                    _bladeUseWarnLanguageVM = new InputPopupTextViewModel(AppResources.INDIVIDUAL_MENU_BLADE_INDICATOR, _language.TimeLimit, _language.Cancel, _language.OK, string.Empty);
                }

                // The range message is rebuilt on every access so it follows the current language.
                string range = string.Format("0 - {0} {1}", WriteSettingCommandID.BLADE_WARNING_MAX, _language.TIMES);
                _bladeUseWarnLanguageVM.UdpateMessage(range);
                return _bladeUseWarnLanguageVM;
            }
        }

        public System.Windows.Input.ICommand HeatTimeExtensionClick { get; set; }

        InputPopupViewModel _heatTimeExtensionPopupVM;
        /// <summary>
        /// Created once, then reseeded from the model on each access. Only a successful write
        /// updates HeatTimeValue and saves device info.
        /// </summary>
        public InputPopupViewModel HeatTimeExtensionPopupVM
        {
            get
            {
                if (_heatTimeExtensionPopupVM == null)
                {
                    // The heat time extension is accepted as a whole number from 0 to 60 seconds.
                    var range = new InputRange(WriteSettingCommandID.HEAT_TIME_EXTENSION_MIN, WriteSettingCommandID.HEAT_TIME_EXTENSION_MAX, new InputCheckType[] { InputCheckType.NUMBER, InputCheckType.INTEGER }, Keyboard.Numeric);

                    _heatTimeExtensionPopupVM = new InputPopupViewModel(HeatTimeLanguageVM, ScreenKey
                                                                        ,range);

                    _heatTimeExtensionPopupVM.DidFinishInput =
                        new Action<bool, String>((isSave, result) =>
                        {
                            if (isSave && !string.IsNullOrEmpty(result))
                            {
                                Int32 heatTimeExtension = Int32.Parse(result);
                                RsCommandApi.ShareInstance.WriteHeatTimeExtension(_ribbonModel, heatTimeExtension, new BLECharacteristicInteractionDelegate((res) =>
                                {
                                    if (res.Status == BLEResponseStatus.Success)
                                    {
                                        HeatTimeValue = _ribbonModel.HeatTimeExtension;
                                        DeviceSelected.SaveDeviceInfo();
                                    }
                                }));
                            }
                        });
                }

                _heatTimeExtensionPopupVM.InputText = _ribbonModel.HeatTimeExtension.ToString();
                _heatTimeExtensionPopupVM.UpdateLocalize(HeatTimeLanguageVM);
                return _heatTimeExtensionPopupVM;
            }
        }

        InputPopupTextViewModel _heatTimeLanguageVM;
        /// <summary>
        /// Its title and limit text come straight from AppResources, while the buttons come from
        /// _language.
        /// </summary>
        public InputPopupTextViewModel HeatTimeLanguageVM
        {
            get
            {
                if (_heatTimeLanguageVM == null)
                {
                    _heatTimeLanguageVM = new InputPopupTextViewModel(AppResources.INDIVIDUAL_MENU_HEATING_TIME, AppResources.INDIVIDUAL_MENU_HEATING_TIME_LIMIT, _language.Cancel, _language.OK, string.Empty);
                }
                return _heatTimeLanguageVM;
            }
        }

        int _heatTimeValue;
        /// <summary>
        /// Raises both the raw value and its display string, since the view may bind to either.
        /// </summary>
        public int HeatTimeValue
        {

            set
            {
                _heatTimeValue = value;
                PushPropertyChanged("HeatTimeValue");
                PushPropertyChanged("HeatTimeValueDisplay");
            }
            get
            {
                return _heatTimeValue;
            }
        }

        /// <summary>
        /// For a value of 10 this gives "10 " followed by the localized SECS word.
        /// </summary>
        public string HeatTimeValueDisplay
        {
            get
            {
                return string.Format("{0} {1}", HeatTimeValue, _language.SECS);
            }
        }

        /// <summary>
        /// Does nothing while offline. Unlike the other reads, it takes the value from the reply's
        /// Result rather than from _ribbonModel.
        /// </summary>
        void GetHeatTimeValue()
        {
            if (IsBleConnected)
            {
                RsCommandApi.ShareInstance.ReadHeatTimeExtension(_ribbonModel, (res) =>
                {
                    if (res.Status == BLEResponseStatus.Success
                    && res.Result != null
                    && !String.IsNullOrEmpty(res.Result.ToString()))
                    {
                        // The reply is parsed as text. A result that is not an integer throws
                        // here.
                        HeatTimeValue = Int32.Parse(res.Result.ToString());
                    }
                });
            }
        }

        public System.Windows.Input.ICommand RefreshCommandClick { get; set; }

        private void RefreshCommandClickHandle()
        {
            // Refresh reruns the full connection-state load, just as when the screen appears.
            UpdateConnectionState(_didInit);
        }

        bool _isEnableRefresh =false;
        /// <summary>
        /// No change check, so every write raises the notice.
        /// </summary>
        public bool IsEnableRefresh
        {
            get
            {
                return _isEnableRefresh;
            }
            set
            {
                _isEnableRefresh = value;
                PushPropertyChanged("IsEnableRefresh");
            }
        }

        public System.Windows.Input.ICommand OptimizationClick { get; set; }

        /// <summary>
        /// Opens the optimization screen for the selected device. The IsEventValid check has
        /// already run in the command.
        /// </summary>
        void OptimizationClickHandle()
        {
            MessagingCenter.Send(new NavigationMessage() { Parameter = DeviceSelected },
                                 eNavigationMessage.ShowHeatingConditionsOptimizationScreen.ToString());
        }

        public System.Windows.Input.ICommand ApplyPresetClick { get; set; }

        /// <summary>
        /// Opens the heat-condition selection screen with the selected device as its parameter.
        /// </summary>
        void ApplyPresetClickHandle()
        {

            MessagingCenter.Send(new NavigationMessage() { Parameter = DeviceSelected },
                                 eNavigationMessage.ShowSelectEditHeatCondition.ToString());
        }

        public System.Windows.Input.ICommand LogChartClick { get; set; }

        /// <summary>
        /// Opens the data graph screen with the selected device as its parameter.
        /// </summary>
        void LogChartClickHandle()
        {
            MessagingCenter.Send(new NavigationMessage() { Parameter = DeviceSelected },
                                 eNavigationMessage.ShowDataGraphScreen.ToString());
        }
    }
}
