/*
 * A view model for one fusion splicer's individual menu. It pulls battery level, arc and total
 * counts, maintenance dates, paired counts and lock status from the device over Bluetooth LE, or
 * from saved settings when it is offline. Appearing and disappearing navigation messages start and
 * stop a repeating scan cycle that reconnects the selected splicer when it is seen again. Each
 * device read wraps a callback-based RsCommandApi call in a TaskCompletionSource, so InitData can
 * await the reads one after another. The results are pushed to bound properties, and the content
 * or loading view is switched around that work.
 */
using WelmeBex.Bluetooth;
using WelmeBex.Localize.Resource;
using WelmeBex.Models;
using WelmeBex.Utils;
using WelmeBex.ViewModels.Base;
using WelmeBex.ViewModels.LanguagesModel;
using Newtonsoft.Json.Linq;
using SQLite;
using System;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;
using Xamarin.Forms;
using DeviceType = WelmeBex.Utils.Constants.DeviceType;

namespace WelmeBex.ViewModels
{
    public class FSIndividualMenuViewModel : TemplateViewModel, IBleListener
    {
        /// <summary>
        /// Divisor that turns a 0–100 battery percentage into the coarse icon level in
        /// BatteryValue.
        /// </summary>
        private const int BATTERY_LEVEL_VALUE = 25;
        private const int PREHEAT_LEVEL_VALUE = 2;
        private bool _didInit = false;
        private IBluetoothLE Bluetooth;
        private bool _backButtonClicked;
        private bool _isBleConnected;
        /// <summary>
        /// Gate for ScanBle: while false, both starting and stopping a scan are skipped, so the
        /// timer chain set off by AutoStopScan and AutoStartScan goes quiet once the screen has
        /// disappeared.
        /// </summary>
        private bool _isActiveScan = true;
        /// <summary>
        /// Invoked from the IsShowContentView setter with the new value, so a listener learns when
        /// loading starts and ends.
        /// </summary>
        public Action<bool> DidLoadContent;
        private int _batteryValue;
        private string _batteryDisplay;
        private int _batteryLevel;
        private int _batteryWarningThreshold;
        private int _thicknessLevel;
        private EditLevelPopupTextViewModel _batteryWarningTextVM;
        private SliderPopupViewModel _batteryWarningPoupVM;
        bool _isEnableRefresh;
        private int _rsCount;
        private int _ctCount;
        private int _arcCount;
        private int _totalCount;
        private double _lastMaintainance;
        private double _nextMaintainance;
        private int _lockStatus;

        private FSIndividualMenuTextViewModel _language = new FSIndividualMenuTextViewModel();

        private bool _isShowContentView = true;

        public override DeviceType DeviceType
        {
            get
            {
                return DeviceType.FS;
            }
        }

        public FSIndividualMenuViewModel() : base()
        {
            // On appearing, the data is reloaded and scanning is turned back on. _isActiveScan
            // must be set before ScanBle(true), or the call would return at once.
            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.FSIndividualMenuAppearing.ToString(), (msg) =>
            {
                UpdateConnectionState(_didInit);
                _isActiveScan = true;
                NewScanGeneration();
                ScanBle(true);
            });

            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.FSIndividualMenuDisAppearing.ToString(), (msg) =>
            {
                // The scan is stopped before the gate is closed, because ScanBle ignores every
                // request once _isActiveScan is false.
                ScanBle(false);
                _isActiveScan = false;
            });
        }

        /// <summary>
        /// Starts or stops the FS scan through the platform IBluetoothLE service, which is fetched
        /// lazily on first use. Every start also arms AutoStopScan, so a scan lasts SCAN_TIME and
        /// then pauses.
        /// </summary>
        async void ScanBle(bool isEnable)
        {
            if (!_isActiveScan)
            {
                return;
            }
            if (this.Bluetooth == null)
            {
                this.Bluetooth = DependencyService.Get<IBluetoothLE>();
            }
            if (isEnable)
            {
                this.Bluetooth.StartLeScan(this, DeviceType.FS);
                AutoStopScan(Constants.SCAN_TIME);
            }
            else
            {
                this.Bluetooth.StopLeScan(this, DeviceType.FS);
            }
        }

        /// <summary>
        /// One half of the scan cycle: after the awaited delay check it stops the scan and
        /// schedules a restart after SCAN_REPEAT. When the check returns false, nothing is stopped
        /// or restarted.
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
        /// Other half of the cycle. The restarted scan arms AutoStopScan again through ScanBle, so
        /// scanning alternates until the gate closes.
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
        /// Removes the same two subscriptions that UnSubscribeToMessages removes, without calling
        /// the base class.
        /// </summary>
        public void UnSubscribe()
        {
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.FSIndividualMenuAppearing.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.FSIndividualMenuDisAppearing.ToString());
        }

        /// <summary>
        /// Scan callback. Only a device whose address matches the selected splicer and which
        /// Bluetooth reports as already paired is acted on; all others are ignored.
        /// </summary>
        public void DetectedBLEDevice(RibbonModel device)
        {
            if (DeviceSelected != null && device.Address == DeviceSelected.Address
                && this.Bluetooth.IsAlreadyPaired(device))
            {
                var nativeApp = DependencyService.Get<INativeApp>();
                nativeApp.WriteLog("ScanLog_BLE", "Scan detected " + device.Address + " is bonded=" + device.IsBonded);
                // A bonded match is reconnected. A paired but unbonded match falls through to the
                // unpair below.
                if (device.IsBonded)
                {
                    DeviceSelected.Connect(false);
                    return;
                }
                // Unpair connected BLE
                ((FsItemModel)DeviceSelected).UnpairTask(device, false);
            }
        }

        public override string BackButtonTitle
        {
            get
            {
                return AppResources.FS_INDIVIDUAL_PURPOSE_MENU_TITLE;
            }
        }

        public override void UnSubscribeToMessages()
        {
            base.UnSubscribeToMessages();
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.FSIndividualMenuAppearing.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.FSIndividualMenuDisAppearing.ToString());
        }


        public override void BackButtonClickHandle()
        {
            // Once this flag is set, every device read and the ARC clear complete at once with a
            // Faile status. Nothing in this class clears it.
            _backButtonClicked = true;
            RsCommandApi.ShareInstance.ClearCommandQueue();
            base.BackButtonClickHandle();
        }

        protected override bool IsShowHeaderTextSection3
        {
            get
            {
                return true;
            }
        }

        public override int GCGenerator
        {
            get
            {
                return 5;
            }
        }

        public override void UpdateUILanguage()
        {
            base.UpdateUILanguage();
            // The maintenance values are raised again so that bound date text can be reformatted
            // for the new language.
            PushPropertyChanged("LastMaintainance");
            PushPropertyChanged("NextMaintainance");
            UpdateLocalize();
        }

        void UpdateLocalize()
        {
            // Dropping the cached popup text makes the next BatteryWarningPoupVM read build it
            // again from the current language strings.
            _batteryWarningTextVM = null;
        }

        /// <summary>
        /// Reloads the screen data in the background. When already initialised, the content view
        /// stays visible while connected and the loading view shows while offline. Before the first
        /// init, loading is always shown.
        /// </summary>
        protected override void UpdateConnectionState(object sender = null)
        {
            base.UpdateConnectionState(sender);
            if (_didInit)
            {
                IsShowContentView = !IsBleConnected;
                Task.Run(async () =>
                {
                    // Only the first load waits 500 ms. Later reloads start at once, because
                    // _didInit is already true.
                    if (!_didInit)
                    {
                        await Task.Delay(500);
                    }
                    if (!IsBleConnected)
                    {
                        // Pending device commands are dropped when disconnected, since they cannot
                        // be sent.
                        RsCommandApi.ShareInstance.ClearCommandQueue();
                    }
                    await InitData();
                    _didInit = true;
                    // Content is shown again after InitData finishes, whether the data came from
                    // the device or from saved settings.
                    IsShowContentView = true;
                });
            }
            else
            {
                IsShowContentView = false;
                Task.Run(async () =>
                {
                    if (!_didInit)
                    {
                        await Task.Delay(500);
                    }
                    if (!IsBleConnected)
                    {
                        RsCommandApi.ShareInstance.ClearCommandQueue();
                    }
                    await InitData();
                    _didInit = true;
                    IsShowContentView = true;
                });
            }
        }

        public override bool IsBleConnected
        {
            get
            {
                return _isBleConnected;
            }
            set
            {
                // Raises notifications only on a real change, and recomputes IsEnableRefresh, so
                // refresh is enabled only while connected and the content view is shown.
                if (_isBleConnected != value)
                {
                    _isBleConnected = value;
                    IsEnableRefresh = IsBleConnected && IsShowContentView;
                    PushPropertyChanged("IsBleConnected");
                    PushPropertyChanged("IsEnableRefresh");
                }
            }
        }

        protected override void CharacteristicChangedHandleFS(TopItemsModel item, int eventID, int eventVlOne, int eventVlTwo, FusionSplicerLog newLog)
        {
            // After the base class handles the event, only arc and connect events refresh this
            // screen's counters; any other event ID leaves them unchanged.
            base.CharacteristicChangedHandleFS(item, eventID, eventVlOne, eventVlTwo, newLog);
            switch (eventID)
            {
                case (int)UserEventIdFS.ArcEvent:
                    UpdateArc();
                    break;
                case (int)UserEventIdFS.ConnectEvent:
                    UpdateConnectCount();
                    break;
            }
        }

        /// <summary>
        /// Reads the counts already held by _ribbonModel without sending a new device request.
        /// </summary>
        private void UpdateArc()
        {
            this.ArcCount = (int)_ribbonModel.ArcCount;
            this.TotalCount = (int)_ribbonModel.TotalCount;
        }

        private void UpdateConnectCount()
        {
            this.RsPairedCount = _ribbonModel.NumberOfPairedRS;
            this.CtPairedCount = _ribbonModel.NumberOfPairedCT;
        }

        /// <summary>
        /// The reads run in sequence: battery, then service data, then lock status, each awaited
        /// before the next is sent. When offline, only saved settings are used.
        /// </summary>
        async private Task InitData()
        {
            if (IsBleConnected)
            {
                await GetBatteryValue();
                await GetFsServiceDataAtOne();
                await GetLockStatus();
            }
            else
            {
                await GetDBSetting();
            }
        }

        /// <summary>
        /// Completes synchronously. It copies saved counts and maintenance dates only when offline,
        /// SaveSetting exists and the screen has not been initialised yet, so saved values never
        /// overwrite data already shown.
        /// </summary>
        private Task<object> GetDBSetting()
        {
            TaskCompletionSource<object> tcs = new TaskCompletionSource<object>();
            if (!IsBleConnected && SaveSetting != null && !_didInit)
            {
                // Locked on SaveSetting so these four fields are read as one consistent set.
                lock (SaveSetting)
                {
                    this.ArcCount = (int)SaveSetting.ArcCount;
                    this.TotalCount = (int)SaveSetting.TotalCount;
                    this.LastMaintainance = SaveSetting.LastAuthorizedMaintainance;
                    this.NextMaintainance = SaveSetting.NextAuthorizedMaintainance;
                }
            }
            tcs.SetResult(new object());
            return tcs.Task;
        }

        public override BaseViewModel LanguageVM
        {
            get { return this._language; }
        }

        public override void HandleEvents()
        {
            base.HandleEvents();

            // The reset goes through a confirmation message. ClearARC runs only from the
            // confirmation's callback, and only if IsEventValid allowed the tap.
            ArcResetClicked = new Command(() =>
            {
                if (IsEventValid())
                {
                    MessagingCenter.Send(new NavigationMessage()
                    {
                        Message = _language.ResetMessage,
                        CallBack = (obj) =>
                        {
                            ClearARC();
                        }
                    }, eNavigationMessage.ShowResetArcCount.ToString());
                }
            });

            BatteryAreaClick = new Command(() =>
            {
                if (IsEventValid())
                {
                    // The popup view model is built or refreshed by the BatteryWarningPoupVM
                    // getter at send time, so it carries the current threshold.
                    MessagingCenter.Send(new NavigationMessage {  Parameter = BatteryWarningPoupVM  }, eNavigationMessage.ShowBatteryWarningPopup.ToString());
                }
            });

            RefreshCommandClick = new Command(() =>
            {
                RefreshCommandClickHandle();
            });

            UnlockClicked = new Command(() =>
            {
                if (IsEventValid())
                {
                    MessagingCenter.Send(new NavigationMessage(), eNavigationMessage.ShowLockScreen.ToString());
                }
            });

            // The log screen opens without the IsEventValid check that the other commands use.
            LogClicked = new Command(() =>
            {
                MessagingCenter.Send(new NavigationMessage(), eNavigationMessage.ShowLogScreen.ToString());
            });
        }

        public override eNavigationMessage ScreenKey
        {
            get
            {
                return eNavigationMessage.FSIndividualMenu;
            }
        }


        public bool IsShowContentView
        {
            get
            {
                return _isShowContentView;
            }
            // Every set recomputes IsEnableRefresh and invokes DidLoadContent, even when the value
            // is unchanged.
            set
            {
                _isShowContentView = value;
                IsEnableRefresh = IsBleConnected && IsShowContentView;
                // On iOS the change notification for IsShowContentView is raised 300 ms later from
                // a background task. IsShowLoadingView is still raised at once, so for that moment
                // the two bindings can disagree.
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
                PushPropertyChanged("IsShowLoadingView");
                DidLoadContent?.Invoke(_isShowContentView);
            }
        }

        /// <summary>
        /// Always the inverse of IsShowContentView. It has no backing field, so it is refreshed
        /// only by the notification raised from that setter.
        /// </summary>
        public bool IsShowLoadingView
        {
            get
            {
                return !IsShowContentView;
            }
        }

        private int BatteryValue
        {
            get
            {
                return _batteryValue;
            }
            // Derives the icon level and the text from the raw percentage. For example, 60 gives
            // Ceiling(60 / 25.0) = Ceiling(2.4) = 3 and "60%"; 100 gives 4, 1 gives 1, and 0 gives
            // 0.
            set
            {
                _batteryValue = value;
                BatteryLevel = (int)Math.Ceiling((double)_batteryValue / (double)BATTERY_LEVEL_VALUE);
                BatteryDisplay = string.Format("{0}{1}", BatteryValue, "%");
                // NotifyBatteryWarning depends on this value, so its notification is raised here
                // as well.
                PushPropertyChanged("NotifyBatteryWarning");
            }
        }

        public string BatteryDisplay
        {
            get { return _batteryDisplay; }
            set
            {
                _batteryDisplay = value;
                PushPropertyChanged("BatteryDisplay");
            }
        }

        public int BatteryLevel
        {
            get { return _batteryLevel; }
            set
            {
                _batteryLevel = value;
                PushPropertyChanged("BatteryLevel");
            }
        }

        /// <summary>
        /// Reads the combined service data in one request. The callback copies counts, maintenance
        /// dates and paired counts from _ribbonModel whatever the result status, unlike the battery
        /// and lock reads, which copy only on Success.
        /// </summary>
        private Task<BLEResult> GetFsServiceDataAtOne()
        {
            TaskCompletionSource<BLEResult> tcs = new TaskCompletionSource<BLEResult>();
            if (IsBleConnected && (!_backButtonClicked))
            {
                RsCommandApi.ShareInstance.ReadFsServiceDataAtOne(_ribbonModel, (res) =>
                {
                    if (_ribbonModel != null)
                    {
                        // The model is locked while its fields are copied into the bound
                        // properties.
                        lock (_ribbonModel)
                        {
                            this.ArcCount = (int)_ribbonModel.ArcCount;
                            this.TotalCount = (int)_ribbonModel.TotalCount;
                            // Each maintenance date is turned from year, month and day into the
                            // millisecond value that the bound date text uses.
                            LastMaintainance = Utils.Utils.ConvertDateToMiliseconds((int)_ribbonModel.PrevMaintainenceYear, _ribbonModel.PrevMaintainenceMonth, _ribbonModel.PrevMaintainenceDay);
                            NextMaintainance = Utils.Utils.ConvertDateToMiliseconds((int)_ribbonModel.NextMaintainenceYear, _ribbonModel.NextMaintainenceMonth, _ribbonModel.NextMaintainenceDay);
                            CtPairedCount = _ribbonModel.NumberOfPairedCT;
                            RsPairedCount = _ribbonModel.NumberOfPairedRS;
                        }
                    }
                    tcs.SetResult(res);
                });
            }
            else
            {
                // When disconnected or leaving the screen, the task completes at once with Faile,
                // so awaiting InitData does not wait on a request that was never sent.
                tcs.SetResult(new BLEResult { Status = BLEResponseStatus.Faile });
            }
            return tcs.Task;
        }

        private Task<BLEResult> GetLockStatus()
        {
            TaskCompletionSource<BLEResult> tcs = new TaskCompletionSource<BLEResult>();
            if (IsBleConnected && (!_backButtonClicked))
            {
                RsCommandApi.ShareInstance.ReadLockStatus(_ribbonModel, (res) =>
                {
                    if (_ribbonModel != null)
                    {
                        lock (_ribbonModel)
                        {
                            // So we do not see an issue with initial status
                            // of unlocked until we get the reponse back on
                            // the lock status
                            if (res.Status == BLEResponseStatus.Success)
                            {
                                this.LockStatus = _ribbonModel.IsLocked;
                            }
                        }
                    }
                    tcs.SetResult(res);
                });
            }
            else
            {
                tcs.SetResult(new BLEResult { Status = BLEResponseStatus.Faile });
            }
            return tcs.Task;
        }

        private Task<BLEResult> GetBatteryValue()
        {
            TaskCompletionSource<BLEResult> tcs = new TaskCompletionSource<BLEResult>();
            if (IsBleConnected && (!_backButtonClicked))
            {
                RsCommandApi.ShareInstance.ReadBatteryLevel(_ribbonModel, (res) =>
                {
                    if (_ribbonModel != null)
                    {
                        lock (_ribbonModel)
                        {
                            if (res.Status == BLEResponseStatus.Success)
                            {
                                // The battery level is applied only on a successful read. Setting
                                // BatteryValue also updates the level, the display text and the
                                // warning flag.
                                BatteryValue = _ribbonModel.BatteryLevel;
                                UpdateRsInfo();
                            }
                        }
                    }
                    tcs.SetResult(res);
                });
            }
            else
            {
                tcs.SetResult(new BLEResult { Status = BLEResponseStatus.Faile });
            }

            return tcs.Task;
        }

        /// <summary>
        /// Sent only after the user confirms the reset. On Success, ArcCount is reloaded from the
        /// model, without the null check or lock used by the read methods.
        /// </summary>
        Task<BLEResult> ClearARC()
        {
            TaskCompletionSource<BLEResult> tcs = new TaskCompletionSource<BLEResult>();
            if (IsBleConnected && (!_backButtonClicked))
            {
                RsCommandApi.ShareInstance.ClearARC(_ribbonModel, (res) =>
                {
                    if (res.Status == BLEResponseStatus.Success)
                    {
                        this.ArcCount = (int)_ribbonModel.ArcCount;
                    }
                    tcs.SetResult(res);
                });
            }
            else
            {
                tcs.SetResult(new BLEResult { Status = BLEResponseStatus.Faile });
            }

            return tcs.Task;
        }

        public int BatteryWarningThreshold
        {
            get { return _batteryWarningThreshold; }
            set
            {
                _batteryWarningThreshold = value;
                PushPropertyChanged("NotifyBatteryWarning");
            }
        }

        /// <summary>
        /// True when the battery is strictly below the threshold: 20 with a threshold of 25 warns,
        /// and 25 with a threshold of 25 does not.
        /// </summary>
        public bool NotifyBatteryWarning
        {
            get { return BatteryValue < BatteryWarningThreshold; }
        }


        public int ThicknessLevel
        {
            get { return _thicknessLevel; }
            set
            {
                _thicknessLevel = value;
                PushPropertyChanged("ThicknessLevel");
            }
        }

        public ICommand ArcResetClicked
        {
            get;
            set;
        }

        public ICommand UnlockClicked
        {
            get;
            set;
        }

        public ICommand LogClicked
        {
            get;
            set;
        }

        public ICommand BatteryAreaClick
        {
            get;
            set;
        }

        /// <summary>
        /// Lazily builds the popup strings from the current language. UpdateLocalize nulls the
        /// field so that they are rebuilt.
        /// </summary>
        EditLevelPopupTextViewModel _BatteryWarningTextVM
        {
            get
            {
                if (_batteryWarningTextVM == null)
                {
                    _batteryWarningTextVM = new EditLevelPopupTextViewModel(_language.Battery, _language.Cancel, _language.OK);
                }
                return _batteryWarningTextVM;
            }
        }

        /// <summary>
        /// The slider is created once with the command ID bounds and UpdateBatteryWarningThreshold
        /// as its result callback. Each read then resets its value to the current threshold and
        /// reapplies the text, so a cancelled edit does not leave a stale value.
        /// </summary>
        public SliderPopupViewModel BatteryWarningPoupVM
        {
            get
            {
                if(_batteryWarningPoupVM == null)
                {
                    _batteryWarningPoupVM = new SliderPopupViewModel(_BatteryWarningTextVM, this.ScreenKey, WriteSettingCommandID.BATTERY_WARNING_THRESHOLD_MAX, WriteSettingCommandID.BATTERY_WARNING_THRESHOLD_MIN, UpdateBatteryWarningThreshold, "%");
                }
                _batteryWarningPoupVM.SliderValue = BatteryWarningThreshold;
                _batteryWarningPoupVM.UpdateLocalize(_BatteryWarningTextVM);
                return _batteryWarningPoupVM;
            }
        }

        /// <summary>
        /// Popup result handler. Nothing is sent unless the user pressed OK while connected, and
        /// the local threshold changes only after the device confirms the write.
        /// </summary>
        private void UpdateBatteryWarningThreshold(bool isOk, int newValue)
        {
            if (isOk && IsBleConnected)
            {
                RsCommandApi.ShareInstance.WriteBatteryWarningThreshold(_ribbonModel, newValue, (bleRes) =>
                {
                    if (bleRes.Status == BLEResponseStatus.Success)
                    {
                        BatteryWarningThreshold = newValue;
                        UpdateRsInfo();
                    }
                });
            }
        }

        public ICommand RefreshCommandClick
        {
            get;
            set;
        }

        /// <summary>
        /// Runs the same reload path as appearing. _didInit decides whether content stays visible
        /// during the reload.
        /// </summary>
        private void RefreshCommandClickHandle()
        {
            UpdateConnectionState(_didInit);
        }

        /// <summary>
        /// The screen keeps no location prompt state, so both location callbacks are empty.
        /// </summary>
        public void ShowRequireLocation()
        {
        }

        public void HideRequireLocation()
        {
        }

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

        /// <summary>
        /// Paired counts come from _ribbonModel, either from the combined service read or from
        /// connect events.
        /// </summary>
        public int RsPairedCount
        {
            get
            {
                return _rsCount;
            }
            set
            {
                _rsCount = value;
                PushPropertyChanged("RsPairedCount");
            }
        }

        public int CtPairedCount
        {
            get
            {
                return _ctCount;
            }
            set
            {
                _ctCount = value;
                PushPropertyChanged("CtPairedCount");
            }
        }

        public int ArcCount
        {
            get
            {
                return _arcCount;
            }
            set
            {
                _arcCount = value;
                PushPropertyChanged("ArcCount");
            }
        }

        public int TotalCount
        {
            get
            {
                return _totalCount;
            }
            set
            {
                _totalCount = value;
                PushPropertyChanged("TotalCount");
            }
        }

        public double LastMaintainance
        {
            get
            {
                return _lastMaintainance;
            }
            set
            {
                _lastMaintainance = value;
                PushPropertyChanged("LastMaintainance");
            }
        }

        public double NextMaintainance
        {
            get
            {
                return _nextMaintainance;
            }
            set
            {
                _nextMaintainance = value;
                PushPropertyChanged("NextMaintainance");
            }
        }

        public int LockStatus
        {
            get { return _lockStatus; }
            set
            {
                _lockStatus = value;
                PushPropertyChanged("LockStatus");
            }
        }
    }
}
