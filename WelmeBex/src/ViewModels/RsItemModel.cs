/*
 * Wraps one ribbon stripper as a list item and keeps its connection state, on-screen fields and
 * database row in step. Connect starts pairing and a 30-second watchdog. Bluetooth state changes
 * come back through ConnectStateChange, which reorders the item, refreshes its fields and saves it
 * once the device is discovered. On discovery it also subscribes to device events, and these fan
 * out through DidCharacteristicChanged. Deleting a connected device takes two steps: the confirm
 * callback unpairs and sets _flagDelete, and the later UnPair state removes the row.
 */
using WelmeBex.Bluetooth;
using WelmeBex.Models;
using WelmeBex.Utils;
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace WelmeBex.ViewModels
{
    public class RsItemModel : TopItemsModel, WelmeBex.Bluetooth.IConnectListener
    {
        protected UpdateInformation _updateInformation;
        /// <summary>
        /// Set when a delete was confirmed while connected, so the UnPair state case, not the
        /// confirm callback, deletes the row and removes the item.
        /// </summary>
        private bool _flagDelete = false;
        /// <summary>
        /// Guards against a second watchdog: only one TimeOutTask runs at a time, and it clears
        /// this flag when it ends.
        /// </summary>
        private bool flagTimeOutStart = false;
        /// <summary>
        /// Cancelled when the device reaches Discovered, which stops the watchdog loop in
        /// TimeOutTask.
        /// </summary>
        private CancellationTokenSource _entityControlCTS;
        /// <summary>
        /// Counted in one-second steps by TimeOutTask, so the watchdog lasts about 30 seconds.
        /// </summary>
        const int TIME_OUT = 30;
        private bool _isMute;
        private bool _isEcoModeOn;

        public override bool IsExistOnDB()
        {
            return _deviceDB != null;
        }

        /// <summary>
        /// While true, a ConnectFail triggers another Connect. The watchdog clears it on timeout,
        /// and Discovered clears it on success.
        /// </summary>
        private bool reconnectFlag = true;
        public RsItemModel(RibbonModel device)
        {
            SetRibbonModel(device);
        }

        public RsItemModel(RibbonStrippers device)
        {
            SetRibbonDB(device);
        }

        /// <summary>
        /// Setting new update information recomputes IsValidVersion straight away against the
        /// current Version.
        /// </summary>
        public UpdateInformation UpdateInformation
        {
            get { return _updateInformation; }
            set
            {
                _updateInformation = value;
                SetVersionStatus();
            }
        }

        /// <summary>
        /// Reuses the cached row if there is one, otherwise looks one up by Address, and creates a
        /// new row only when neither exists. Then it copies the live device settings into the row
        /// and inserts or updates it to match.
        /// </summary>
        public override void SaveDeviceInfo()
        {
            var isNew = false;
            if (_deviceDB == null)
            {
                _deviceDB = ValviRa.Database.GetRibbonStripper(this.Address);
            }

            if (_deviceDB == null)
            {
                _deviceDB = new RibbonStrippers();
                isNew = true;
            }

            _deviceDB.Address = _deviceInfo.Address;
            _deviceDB.SerialNo = _deviceInfo.SerialNumber;
            _deviceDB.BuzzerFlags = _deviceInfo.BuzzerFlags;
            _deviceDB.BuzzerVolume = _deviceInfo.BuzzerVolume;
            _deviceDB.HeatLevel = _deviceInfo.HeatTempuratureLevel;
            _deviceDB.ModelName = _deviceInfo.ModelName;
            _deviceDB.NickName = _deviceInfo.DeviceNickName;
            _deviceDB.PowerOffTime = _deviceInfo.PowerOffTime;
            _deviceDB.PreheatMode = _deviceInfo.EcoMode;
            _deviceDB.PreheatTemperatureLevel = _deviceInfo.PreHeatTempuratureLevel;
            _deviceDB.RegularCompletionTime = _deviceInfo.RegularCompleteTime;
            _deviceDB.MacAddress = _deviceInfo.MacAddress;
            _deviceDB.HeatTimeExtension = _deviceInfo.HeatTimeExtension;
            // Tags the row as an RS device so it is stored as a ribbon stripper type.
            _deviceDB.Type = (Constants.DeviceType.RS).ToString();

            if (isNew)
            {
                ValviRa.Database.AddRibbonStripper(_deviceDB);
            }
            else
            {
                ValviRa.Database.UpdateRibbonStripper(_deviceDB);
            }
        }

        /// <summary>
        /// Does nothing for an item with no stored row or one that is busy connecting.
        /// </summary>
        public override void OnDeleteDevice()
        {

            if (DeviceDB != null  && !IsConnecting)
            {

                // On iOS a connected device gets a separate confirm text, because the user is then
                // sent to the system Bluetooth settings.
                var message = (Utils.Utils.IsIOS && (ConnectionState == BLEState.Connected || ConnectionState == BLEState.Discovered)) ? Localize.Resource.AppResources.BLUETOOTH_IOS_DELETE_CONFIRM : Localize.Resource.AppResources.TOP_SCREEN_CONFIRM_DELETE_DEVICE;
                MessagingCenter.Send(new NavigationMessage
                {
                    CallBack = (obj) =>
                    {
                        _flagDelete = false;

                        // A connected device must be unpaired first. Deletion then waits for the
                        // UnPair state in ConnectStateChange, which checks _flagDelete.
                        if (ConnectionState == BLEState.Connected
                            ||
                            ConnectionState == BLEState.Discovered
                            )
                        {
                            IsVisibleVersion = false;
                            IsConnecting = true;
                            this.Bluetooth.UnPair(_deviceInfo, true);
                            _flagDelete = true;
                            DidItemProperyChanaged?.Invoke();
                            OpeniOSBluetoothSettings();
                        }

                        // Only reached with the flag clear when the device was not connected, so
                        // the row is removed at once.
                        if (!_flagDelete)
                        {
                            ValviRa.Database.DeleteRibbonStripper(_deviceDB);
                            RemoveDevice?.Invoke(this);
                        }

                    },
                    Message = message
                }, eNavigationMessage.ConfirmPopup.ToString());

            }

        }


        /// <summary>
        /// Chooses one of three paths: if an attempt is already running it only logs; if the device
        /// is connected it disconnects; otherwise it starts pairing.
        /// </summary>
        public override void Connect(bool isUserClick = false)
        {
            if (IsConnecting)
            {
                DependencyService.Get<INativeApp>().WriteLog("AppLog", "Connecting.........");
            }
            else
            {
                if (ConnectionState == BLEState.Connected || ConnectionState == BLEState.Discovered)
                {
                    // A user tap on a connected item asks for confirmation and then unpairs. An
                    // automatic call only closes the link.
                    if (isUserClick)
                    {
                        var message = Utils.Utils.IsIOS ? Localize.Resource.AppResources.BLUETOOTH_IOS_DISCONNECT_CONFIRM : Localize.Resource.AppResources.TOP_SCREEN_CONFIRM_DISCONNECT_DEVICE;
                        MessagingCenter.Send(new NavigationMessage
                        {
                            CallBack = (obj) =>
                            {
                                IsVisibleVersion = false;
                                IsConnecting = true;
                                this.Bluetooth.UnPair(_deviceInfo, true);
                                DidItemProperyChanaged?.Invoke();
                                OpeniOSBluetoothSettings();
                            },
                            Message = message
                        }, eNavigationMessage.ConfirmPopup.ToString());
                    }
                    else
                    {
                        DependencyService.Get<INativeApp>().WriteLog("AppLog_BLE", "Detected RS advertise when connecting => disconnect");
                        IsConnecting = true;
                        this.Bluetooth.CloseConnection(_deviceInfo.Address);
                        DidItemProperyChanaged?.Invoke();
                    }
                }
                else
                {
                    // Passes this item to Pair as the listener. A retry from ConnectFail comes
                    // back through here, but because flagTimeOutStart is still set it reuses the
                    // watchdog already running. For example, a pair at t=0 starts the timer and a
                    // failure at t=5 retries under the same timer, which expires at t=30.
                    IsVisibleVersion = false;
                    IsConnecting = true;
                    this.reconnectFlag = true;
                    this.Bluetooth.Pair(_deviceInfo, this);
                    if (!flagTimeOutStart)
                    {
                        flagTimeOutStart = true;
                        TimeOutTask();
                    }
                    DidItemProperyChanaged?.Invoke();
                }
            }
        }

        private void OpeniOSBluetoothSettings()
        {
            if (Utils.Utils.IsIOS)
            {
                MessagingCenter.Send(new NavigationMessage(), eNavigationMessage.iOSOpenBluetoothSetting.ToString());
            }
        }


        /// <summary>
        /// Runs off the UI thread. It checks for cancellation once a second, up to TIME_OUT times,
        /// so a cancel takes effect within about one second.
        /// </summary>
        private void TimeOutTask()
        {

            _entityControlCTS = new CancellationTokenSource();
            Task.Run(async () =>
            {

                DependencyService.Get<INativeApp>().WriteLog("AppLog_BLE", "TimeOutTask");
                for (int i = 0; i < TIME_OUT; i++)
                {

                    if (_entityControlCTS.IsCancellationRequested)
                    {
                        break;
                    }

                    await Task.Delay(1000);
                }
                // A cancel here means the device reached Discovered in time, so the only work left
                // is to free the flag for the next attempt.
                if (_entityControlCTS.IsCancellationRequested)
                {
                    this.flagTimeOutStart = false;
                    DependencyService.Get<INativeApp>().WriteLog("AppLog_BLE", "TimeOutTask cancel");
                }
                else
                {
                    // The timeout unpairs only while retries are still allowed. Clearing
                    // reconnectFlag first stops the ConnectFail handler from starting another
                    // attempt.
                    if (this.reconnectFlag) {
                        this.reconnectFlag = false;
                        DependencyService.Get<INativeApp>().WriteLog("AppLog_BLE", "TimeOutTask unpair");
                        await UnpairTask(_deviceInfo, true);
                    }
                    this.flagTimeOutStart = false;
                    DependencyService.Get<INativeApp>().WriteLog("AppLog_BLE", "TimeOutTask end");
                }
            }
            , _entityControlCTS.Token);
        }

        /// <summary>
        /// Records the device and state first, so that each branch and the final notifications see
        /// the latest values.
        /// </summary>
        public void ConnectStateChange(RibbonModel device, BLEState result)
        {
            _deviceInfo = device;
            ConnectionState = result;
            DependencyService.Get<INativeApp>().WriteLog("AppLog_BLE", "ConnectStateChange " + result);
            switch (result)
            {

                case BLEState.Connected:
                    Index = Constants.ItemOrder.Connected;
                    if (ConnectListener != null)
                    {
                        ConnectListener.ConnectionStateChange(true, this);
                    }
                    break;
                // Discovered counts as a finished connection: retries and the watchdog stop, the
                // fields are filled in, the row is saved and the event handlers are attached.
                case BLEState.Discovered:
                    this.reconnectFlag = false;
                    if (this._entityControlCTS != null) {
                        this._entityControlCTS.Cancel();
                    }
                    Index = Constants.ItemOrder.Connected;
                    UpdateData(false);
                    IsConnecting = false;
                    SaveDeviceInfo();
                    RegisterNotifyingEvent(BLEState.Discovered, device);
                    
                    break;

                // Clears the fields. An item with a stored row keeps its ExistOnDB position, and
                // other items move to CanConnect. If retries are still allowed, it tries to
                // connect again.
                case BLEState.ConnectFail:
                    Selected = false;

                    UpdateData(true);
                    IsConnecting = false;

                    // Only items without a stored row drop back to the CanConnect group.
                    if (Index != Constants.ItemOrder.ExistOnDB)
                        Index = Constants.ItemOrder.CanConnect;

                    if (ConnectListener != null)
                    {
                        ConnectListener.ConnectionStateChange(false, this);
                    }

                    if (this.reconnectFlag) {
                        DependencyService.Get<INativeApp>().WriteLog("AppLog_BLE", "Auto reconnect");
                        this.Connect();
                    }
                    break;

                case BLEState.PairFail:
                    Selected = false;
                    UpdateData(true);
                    IsConnecting = false;

                    if (Index != Constants.ItemOrder.ExistOnDB)
                        Index = Constants.ItemOrder.CanConnect;

                    if (ConnectListener != null)
                    {
                        ConnectListener.ConnectionStateChange(false, this);
                    }
                    break;
                // After an unexpected disconnect it also unpairs, so the device is fully released.
                case BLEState.Disconnected:
                    Selected = false;
                    UpdateData(true);
                    IsConnecting = false;
                    if (Index != Constants.ItemOrder.ExistOnDB)
                        Index = Constants.ItemOrder.CanConnect;

                    if (ConnectListener != null)
                    {
                        ConnectListener.ConnectionStateChange(false, this);
                    }

                    UnpairTask(device, true);

                    break;
                // Unlike the other failure states, this one always moves to CanConnect and passes
                // true to the listener to signal an unpair.
                case BLEState.UnPair:
                    Selected = false;

                    UpdateData(true);
                    IsConnecting = false;
                    Index = Constants.ItemOrder.CanConnect;
                    if (ConnectListener != null)
                    {
                        ConnectListener.ConnectionStateChange(false, this, true);
                    }

                    // Completes a delete that was deferred in OnDeleteDevice because the device
                    // was connected at the time.
                    if (_flagDelete)
                    {
                        _flagDelete = false;
                        ValviRa.Database.DeleteRibbonStripper(_deviceDB);
                        RemoveDevice?.Invoke(this);
                    }
                    break;

                default:
                    break;

            }

            // Fires for every state, including ones not handled by the switch.
            DidconenctionStateChanged?.Invoke();
            DidItemProperyChanaged?.Invoke();

        }

        /// <summary>
        /// Subscribes only for Discovered and ignores every other state. Error and
        /// bonding-termination events are forwarded as event 0 with value 0.
        /// </summary>
        public void RegisterNotifyingEvent(BLEState state, RibbonModel dv)
        {

            if (state == BLEState.Discovered)
            {
                RsCommandApi.ShareInstance.RegisterErrorEventHanlde(dv, (res) =>
                {
                    CharacteristicChangedCallback(0,0);
                });

                RsCommandApi.ShareInstance.RegisterUserOperationEventHanlde(dv, (eventID, eventVl) =>
                {
                    RibbonStripperLogs newLog = null;
                    // Event IDs not listed here are still forwarded below, just without any local
                    // handling.
                    switch (eventID)
                    {
                        case (int)UserEventID.HeaterComplete:
                            newLog = HeaterCompleteEventHandle(eventVl);
                            break;
                        case (int)UserEventID.EcoChanged:
                            EcoChangedHandle(eventVl);
                            break;

                        case (int)UserEventID.HeatLevelChanged:
                            HeatLevelChangedHandle(eventVl);
                            break;


                    }

                    // newLog is non-null only for HeaterComplete, so listeners get the saved log
                    // entry alongside the raw event.
                    CharacteristicChangedCallback(eventID, eventVl, newLog);
                });

                RsCommandApi.ShareInstance.RegisterBondingTerminationEventHanlde(dv, (res) =>
                {
                    CharacteristicChangedCallback(0, 0);
                });

            }
        }

        private void CharacteristicChangedCallback(int eventId, int vl, RibbonStripperLogs newLog = null) {
            DidCharacteristicChanged?.Invoke(this, eventId, vl, newLog);
        }

        /// <summary>
        /// Falls back to 0 for the heat level when there is no live device and for the stripper id
        /// when there is no stored row, so the log is always written.
        /// </summary>
        private RibbonStripperLogs HeaterCompleteEventHandle(int completionTime)
        {

            var newLog = new RibbonStripperLogs();
            newLog.LogDate = System.DateTime.Now.ToLocalTime();
            newLog.HeatLevel = (uint)(_deviceInfo == null ? 0 : _deviceInfo.HeatTempuratureLevel);
            newLog.RegularCompletionTime = (uint)completionTime;
            newLog.RibbonStripperId = (uint)(_deviceDB == null ? 0 : _deviceDB.Id);

            ValviRa.Database.AddRibbonStripperLogs(newLog);

            return newLog;
        }

        private void EcoChangedHandle(int mode)
        {
            if (_deviceInfo != null)
            {
                // Updates the live model and then refreshes the on-screen fields, so IsEcoModeOn
                // reflects the new mode.
                _deviceInfo.EcoMode = (ushort)mode;
            }
            UpdateData(false);
        }

        private void HeatLevelChangedHandle(int level)
        {
            // Changes only the live model, with no screen refresh; the new level reaches the
            // database on the next SaveDeviceInfo.
            if (_deviceInfo != null)
            {
                _deviceInfo.HeatTempuratureLevel = (ushort)level;
            }
        }


        /// <summary>
        /// With isReset false it copies the live device values into the bound properties. With true
        /// it clears version, battery, eco, buzzer and threshold but keeps nickname, serial and
        /// model name.
        /// </summary>
        public override void UpdateData(bool isReset)
        {
            DependencyService.Get<INativeApp>().WriteLog("AppLog_BLE", "UpdateData " + this._deviceInfo.SoftwareRevision);
            if (!isReset)
            {
                this.Version = this._deviceInfo.SoftwareRevision;
                SetVersionStatus();
                this.NickName = this._deviceInfo.DeviceNickName;
                this.SerialNo = this._deviceInfo.SerialNumber;
                this.ModelName = this._deviceInfo.ModelName;
                this.BatteryLevel = this._deviceInfo.BatteryLevel;
                // Eco is on only when the stored mode equals the ECO setting value; any other mode
                // shows as off.
                this.IsEcoModeOn = this._deviceInfo.EcoMode == WriteSettingCommandID.ECO;
                this.IsBuzzerFlagOff = !this._deviceInfo.BuzzerEnable;
                this.BatteryWarningThreshold = _deviceInfo.BatteryWarningThershold;
            }
            else
            {
                this.Version = "";
                this.BatteryLevel = 0;
                this.IsEcoModeOn = false;
                this.IsBuzzerFlagOff = false;
                this.BatteryWarningThreshold = 0;
            }
            DidItemProperyChanaged?.Invoke();

        }

        /// <summary>
        /// IsValidVersion is true whenever there is nothing to compare against. Otherwise it is an
        /// exact string match, so Version "1.2" against update "1.3" gives false. The version is
        /// shown in both cases.
        /// </summary>
        private void SetVersionStatus()
        {
            if (_updateInformation != null && _updateInformation.Update != null && Version != null)
            {
                IsValidVersion = Version.Equals(_updateInformation.Update.version);
            }
            else
                IsValidVersion = true;
            IsVisibleVersion = true;
        }

        /// <summary>
        /// True means the buzzer is disabled on the device, the inverse of BuzzerEnable.
        /// </summary>
        public bool IsBuzzerFlagOff
        {
            get { return _isMute; }
            set
            {
                _isMute = value;
                PushPropertyChanged("IsBuzzerFlagOff");
            }
        }

        public bool IsEcoModeOn
        {
            get { return _isEcoModeOn; }
            set
            {
                _isEcoModeOn = value;
                PushPropertyChanged("IsEcoModeOn");
            }
        }
    }
}
