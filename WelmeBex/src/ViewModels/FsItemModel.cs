/*
 * Keeps one FS device item for the device list. It loads and stores the device's settings in the
 * local database, drives Bluetooth pairing, disconnection and unpairing, and turns BLE state
 * reports and device events into bound property updates. Connect pairs through the Bluetooth
 * service with this object as listener and arms a 30-second timeout. The service answers through
 * ConnectStateChange, which on Discovered cancels the timeout, refreshes the properties, saves the
 * record and registers the device event handlers. reconnectFlag, flagTimeOutStart, _flagDelete and
 * _entityControlCTS are shared across these paths and decide retries, timeout reuse and whether an
 * unpair ends in deletion.
 */
using WelmeBex.Bluetooth;
using WelmeBex.Localize.Resource;
using WelmeBex.Models;
using WelmeBex.Utils;
using Newtonsoft.Json;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace WelmeBex.ViewModels
{
    /// <summary>
    /// Implements IConnectListener so the Bluetooth service can report state changes back through
    /// ConnectStateChange after Pair is called with this instance.
    /// </summary>
    public class FsItemModel : TopItemsModel, IConnectListener
    {
        /// <summary>
        /// Changing it through the property re-runs SetVersionStatus, so the firmware comparison
        /// follows the newest update information.
        /// </summary>
        private UpdateInformation _updateInformation;
        private IBluetoothLE _bluetooth;
        /// <summary>
        /// Splice log being built between a FinishedSpliceEvent and the end of the TX buffer read
        /// in WriteRXBuffer; a new object is created on each such event.
        /// </summary>
        private FusionSplicerLog _newLog = null;
        /// <summary>
        /// Set when a delete had to unpair a connected device first; the UnPair case of
        /// ConnectStateChange then does the database delete and the removal and clears it.
        /// </summary>
        private bool _flagDelete = false;

        /// <summary>
        /// True while a TimeOutTask loop runs, so repeated Connect calls (including automatic
        /// retries) reuse the running timeout instead of starting another; the task clears it when
        /// it ends.
        /// </summary>
        private bool flagTimeOutStart;
        /// <summary>
        /// Replaced on each TimeOutTask start; the Discovered case cancels it to end the timeout
        /// loop early.
        /// </summary>
        private CancellationTokenSource _entityControlCTS;
        /// <summary>
        /// Count of one-second waits in TimeOutTask, giving a timeout of about 30 seconds.
        /// </summary>
        private const int TIME_OUT = 30;

        /// <summary>
        /// A stored record is known once _deviceDB is set, either by the record constructor or by
        /// SaveDeviceInfo.
        /// </summary>
        public override bool IsExistOnDB()
        {
            return this._deviceDB != null;
        }

        /// <summary>
        /// True from Connect until Discovered or the timeout fires; while true a ConnectFail starts
        /// Connect again and an expired timeout unpairs the device.
        /// </summary>
        private bool reconnectFlag = true;
        /// <summary>
        /// Builds the item from a live Bluetooth device model.
        /// </summary>
        public FsItemModel(RibbonModel device)
        {
            SetRibbonModel(device);
        }

        /// <summary>
        /// Builds the item from a stored database record, used for devices known before any
        /// connection.
        /// </summary>
        public FsItemModel(RibbonStrippers device)
        {
            SetRibbonDB(device);
        }

        /// <summary>
        /// Resolved from DependencyService on first access and cached for later calls.
        /// </summary>
        public IBluetoothLE Bluetooth
        {
            get
            {
                if (this._bluetooth == null)
                {
                    this._bluetooth = DependencyService.Get<IBluetoothLE>();
                }

                return this._bluetooth;
            }
        }

        public UpdateInformation UpdateInformation
        {
            get { return this._updateInformation; }
            // SetVersionStatus runs after the field is stored so it compares against the new
            // value.
            set
            {
                this._updateInformation = value;
                this.SetVersionStatus();
            }
        }

        /// <summary>
        /// Inserts a fixed sample record of FS type directly into the database.
        /// </summary>
        public static void DummyData()
        {
            var model = new RibbonStrippers()
            {
                Address = "FS123456",
                SerialNo = "FSSERIAL",
                BuzzerFlags = 0,
                BuzzerVolume = 1,
                HeatLevel = 2,
                ModelName = "70S+",
                NickName = "70S+",
                PowerOffTime = 3,
                PreheatMode = 1,
                PreheatTemperatureLevel = 4,
                RegularCompletionTime = 5,
                MacAddress = "FSMACADDRESS",
                HeatTimeExtension = 6,
                Type = Constants.DeviceType.FS.ToString(),
                ArcCount = 100,
                TotalCount = 999,
                LastAuthorizedMaintainance = (uint)DateTime.Now.Millisecond,
                NextAuthorizedMaintainance = (uint)DateTime.Now.AddDays(1).Millisecond
            };

            ValviRa.Database.AddRibbonStripper(model);
        }

        /// <summary>
        /// Upsert of the device record: finds the stored row by Address if none is cached, creates
        /// one if the lookup fails, copies the current device values and then adds or updates;
        /// _deviceInfo must be set before this is called.
        /// </summary>
        public override void SaveDeviceInfo()
        {
            Boolean isAdd = false;

            if (this._deviceDB == null)
            {
                this._deviceDB = ValviRa.Database.GetRibbonStripper(this.Address);
            }

            if (this._deviceDB == null)
            {
                this._deviceDB = new RibbonStrippers();
                // Decides below between AddRibbonStripper for a new row and UpdateRibbonStripper
                // for an existing one.
                isAdd = true;
            }

            this._deviceDB.Address = this._deviceInfo.Address;
            this._deviceDB.SerialNo = this._deviceInfo.SerialNumber;
            this._deviceDB.BuzzerFlags = this._deviceInfo.BuzzerFlags;
            this._deviceDB.BuzzerVolume = this._deviceInfo.BuzzerVolume;
            // The device's heat temperature level is kept in the HeatLevel column.
            this._deviceDB.HeatLevel = this._deviceInfo.HeatTempuratureLevel;
            this._deviceDB.ModelName = this._deviceInfo.ModelName;
            this._deviceDB.NickName = this._deviceInfo.DeviceNickName;
            this._deviceDB.PowerOffTime = this._deviceInfo.PowerOffTime;
            // EcoMode from the device is kept in the PreheatMode column.
            this._deviceDB.PreheatMode = this._deviceInfo.EcoMode;
            this._deviceDB.PreheatTemperatureLevel = this._deviceInfo.PreHeatTempuratureLevel;
            this._deviceDB.RegularCompletionTime = this._deviceInfo.RegularCompleteTime;
            this._deviceDB.MacAddress = this._deviceInfo.MacAddress;
            this._deviceDB.HeatTimeExtension = this._deviceInfo.HeatTimeExtension;
            this._deviceDB.Type = Constants.DeviceType.FS.ToString();
            this._deviceDB.ArcCount = this._deviceInfo.ArcCount;
            this._deviceDB.TotalCount = this._deviceInfo.TotalCount;
            // Maintenance values come from the bound properties filled by UpdateData, not from
            // _deviceInfo, so UpdateData(false) must run first to store current dates; the
            // Discovered case keeps that order.
            this._deviceDB.LastAuthorizedMaintainance = this.LastAuthorizedMaintain;
            this._deviceDB.NextAuthorizedMaintainance = this.NextAuthorizedMaintain;

            if (isAdd)
            {
                ValviRa.Database.AddRibbonStripper(this._deviceDB);

            }
            else
            {
                ValviRa.Database.UpdateRibbonStripper(this._deviceDB);
            }
        }

        /// <summary>
        /// Only acts for a stored device that is not in the middle of connecting; on iOS with a
        /// live connection the confirmation text differs.
        /// </summary>
        public override void OnDeleteDevice()
        {
            if (this.DeviceDB != null && !this.IsConnecting)
            {
                var msg = Utils.Utils.IsIOS && (ConnectionState == BLEState.Connected || ConnectionState == BLEState.Discovered) ? AppResources.BLUETOOTH_IOS_DELETE_CONFIRM : AppResources.TOP_SCREEN_CONFIRM_DELETE_DEVICE;
                // The callback runs once the user confirms; a connected device is unpaired first
                // and its deletion deferred, otherwise the record is deleted and the item removed
                // at once.
                MessagingCenter.Send(new NavigationMessage { CallBack = obj =>
                {
                    this._flagDelete = false;
                    if (this.ConnectionState == BLEState.Connected || this.ConnectionState == BLEState.Discovered)
                    {
                        this.IsVisibleVersion = false;
                        this.IsConnecting = true;
                        this.Bluetooth.UnPair(this._deviceInfo, true);
                        // Skips the immediate delete below; the UnPair state reported later
                        // finishes the deletion.
                        this._flagDelete = true;

                        if (this.DidItemProperyChanaged != null)
                        {
                            DidItemProperyChanaged();
                        }

                        this.OpeniOSBluetoothSettings();
                    }
                    if (!this._flagDelete)
                    {
                        ValviRa.Database.DeleteRibbonStripper(this._deviceDB);
                        if (this.RemoveDevice != null)
                        {
                            // remove device from DB and UI
                            this.RemoveDevice(this);
                        }
                    }
                    return;
                }, Message = msg }, eNavigationMessage.ConfirmPopup.ToString());
            }

        }

        /// <summary>
        /// Three paths: already connecting logs and returns; connected or discovered disconnects
        /// (after confirmation when the user tapped); otherwise starts pairing and the timeout.
        /// </summary>
        public override void Connect(bool isUserClick = false)
        {
            if (this.IsConnecting)
            {
                DependencyService.Get<INativeApp>().WriteLog("JaneR", "Connecting.........");
                return;
            }
            if (this.ConnectionState == BLEState.Connected || this.ConnectionState == BLEState.Discovered)
            {

                if (isUserClick)
                {
                    // iOS uses its own disconnect confirmation text; disconnecting there also asks
                    // the UI to open the Bluetooth settings.
                    var msg = Utils.Utils.IsIOS ? AppResources.BLUETOOTH_IOS_DISCONNECT_CONFIRM : AppResources.TOP_SCREEN_CONFIRM_DISCONNECT_DEVICE;

                    MessagingCenter.Send(new NavigationMessage
                    {
                        CallBack = obj =>
                        {
                            this.IsVisibleVersion = false;
                            this.IsConnecting = true;
                            this.Bluetooth.UnPair(this._deviceInfo, true);
                            if (this.DidItemProperyChanaged != null)
                            {
                                DidItemProperyChanaged();
                            }

                            this.OpeniOSBluetoothSettings();
                            return;
                        },
                        Message = msg
                    }, eNavigationMessage.ConfirmPopup.ToString());
                }
                else
                {
                    // A call not made by the user while connected closes the link without
                    // confirmation; the resulting state arrives through ConnectStateChange.
                    DependencyService.Get<INativeApp>().WriteLog("JaneR_BLE", "Detected RS advertise when connecting => disconnect");
                    this.IsConnecting = true;

                    this.Bluetooth.CloseConnection(this._deviceInfo.Address);
                    if (this.DidItemProperyChanaged != null)
                    {
                        DidItemProperyChanaged();
                    }
                }
                return;

            }
            this.IsVisibleVersion = false;
            this.IsConnecting = true;

            // Re-armed so a ConnectFail triggers a retry and an expired timeout unpairs.
            this.reconnectFlag = true;

            // pair device
            this.Bluetooth.Pair(this._deviceInfo, this);

            // Starts the timeout only if none is running; a retry from ConnectFail therefore stays
            // inside the first 30-second window.
            if (!this.flagTimeOutStart)
            {
                this.flagTimeOutStart = true;
                this.TimeOutTask();
            }

            if (this.DidItemProperyChanaged != null)
            {
                DidItemProperyChanaged();
            }
        }

        /// <summary>
        /// Sends the iOS Bluetooth settings message only on iOS; on other platforms nothing
        /// happens.
        /// </summary>
        private void OpeniOSBluetoothSettings()
        {
            if (Utils.Utils.IsIOS)
            {
                MessagingCenter.Send(new NavigationMessage(), eNavigationMessage.iOSOpenBluetoothSetting.ToString());
            }
        }

        /// <summary>
        /// Waits in one-second steps, checking cancellation before each step. If cancelled it only
        /// clears flagTimeOutStart; otherwise, when reconnectFlag is still true, it clears that
        /// flag and unpairs. Example: Discovered at 12 s cancels the source, the next check breaks
        /// the loop and no unpair happens.
        /// </summary>
        private void TimeOutTask()
        {
            this._entityControlCTS = new CancellationTokenSource();

            // The token passed here only matters before the task starts; after that cancellation
            // is seen solely through the IsCancellationRequested checks.
            Task.Run(async () =>
            {
                DependencyService.Get<INativeApp>().WriteLog("JaneR_BLE", "TimeOutTask");
                for (int secondsElapsed = 0; secondsElapsed < TIME_OUT; secondsElapsed++)
                {
                    if (_entityControlCTS.IsCancellationRequested)
                    {
                        break;
                    }
                    await Task.Delay(1000);
                }

                if (_entityControlCTS.IsCancellationRequested)
                {
                    this.flagTimeOutStart = false;
                    DependencyService.Get<INativeApp>().WriteLog("JaneR_BLE", "TimeOutTask cancel");
                }
                else
                {
                    if (this.reconnectFlag)
                    {
                        DependencyService.Get<INativeApp>().WriteLog("JaneR_BLE", "TimeOutTask unpair");
                        // Cleared before unpairing so a later ConnectFail no longer starts an
                        // automatic reconnect.
                        this.reconnectFlag = false;
                        await this.UnpairTask(this._deviceInfo);
                    }
                    this.flagTimeOutStart = false;
                    DependencyService.Get<INativeApp>().WriteLog("JaneR_BLE", "TimeOutTask end");
                }
            }, _entityControlCTS.Token);

        }


        /// <summary>
        /// Called by the Bluetooth service; it stores the reported device and state before the
        /// switch, so every branch and UpdateData read the reported model. Both change events are
        /// raised afterwards for every state.
        /// </summary>
        public void ConnectStateChange(RibbonModel device, BLEState result)
        {
            this._deviceInfo = device;
            this.ConnectionState = result;

            DependencyService.Get<INativeApp>().WriteLog("JaneR_BLE", "ConnectStateChange " + result);

            switch (result)
            {
                // Connected only reorders the item and notifies the listener; data refresh waits
                // for Discovered.
                case BLEState.Connected:
                    this.Index = Constants.ItemOrder.Connected;
                    if (this.ConnectListener != null)
                    {
                        this.ConnectListener.ConnectionStateChange(true, this, false);
                    }
                    break;
                // Discovered ends retries and the timeout, then refreshes properties before
                // saving, because SaveDeviceInfo reads the maintenance values UpdateData sets.
                case BLEState.Discovered:
                    this.reconnectFlag = false;
                    if(this._entityControlCTS != null)
                    {
                        this._entityControlCTS.Cancel();
                    }
                    this.Index = Constants.ItemOrder.Connected;
                    this.UpdateData(false);
                    this.IsConnecting = false;
                    this.SaveDeviceInfo();
                    this.RegisterNotifyingEvent(BLEState.Discovered, device);
                    break;

                // Failure resets the item; a stored device keeps the ExistOnDB order, others move
                // to CanConnect.
                case BLEState.ConnectFail:
                    this.Selected = false;
                    this.UpdateData(true);
                    this.IsConnecting = false;
                    if (this.Index != Constants.ItemOrder.ExistOnDB)
                    {
                        this.Index = Constants.ItemOrder.CanConnect;
                    }
                    if (this.ConnectListener != null)
                    {
                        this.ConnectListener.ConnectionStateChange(false, this, false);
                    }

                    // Retries while reconnectFlag is still true, that is before Discovered and
                    // before the timeout expires.
                    if (reconnectFlag)
                    {
                        DependencyService.Get<INativeApp>().WriteLog("JaneR_BLE", "Auto reconnect");
                        this.Connect();
                    }
                    break;
                // Same reset as ConnectFail but never retries.
                case BLEState.PairFail:
                    this.Selected = false;
                    this.UpdateData(true);
                    this.IsConnecting = false;
                    if (this.Index != Constants.ItemOrder.ExistOnDB)
                    {
                        this.Index = Constants.ItemOrder.CanConnect;
                    }
                    if (this.ConnectListener != null)
                    {
                        this.ConnectListener.ConnectionStateChange(false, this, false);
                    }
                    break;
                case BLEState.Disconnected:
                    this.Selected = false;
                    this.UpdateData(true);
                    this.IsConnecting = false;
                    if (this.Index != Constants.ItemOrder.ExistOnDB)
                    {
                        this.Index = Constants.ItemOrder.CanConnect;
                    }
                    if (this.ConnectListener != null)
                    {
                        this.ConnectListener.ConnectionStateChange(false, this, false);
                    }

                    // Unpairs after UnpairTask's 500 ms delay; the call is not awaited, so the
                    // change events below are raised first.
                    this.UnpairTask(device);
                    break;

                case BLEState.UnPair:
                    this.Selected = false;
                    this.UpdateData(true);
                    this.IsConnecting = false;
                    // Unlike the failure cases, an unpaired device always moves to CanConnect, and
                    // the listener receives true as its third argument.
                    this.Index = Constants.ItemOrder.CanConnect;
                    if (this.ConnectListener != null)
                    {
                        this.ConnectListener.ConnectionStateChange(false, this, true);
                    }
                    // Finishes a deletion deferred by OnDeleteDevice while the device was
                    // connected.
                    if (this._flagDelete)
                    {
                        this._flagDelete = false;
                        // remove device from DB and UI
                        ValviRa.Database.DeleteRibbonStripper(this._deviceDB);
                        if (this.RemoveDevice != null)
                        {
                            this.RemoveDevice(this);
                        }
                    }
                    break;

            }
            if (this.DidconenctionStateChanged != null)
            {
                DidconenctionStateChanged();
            }
            if (this.DidItemProperyChanaged != null)
            {
                DidItemProperyChanaged();
            }
        }

        /// <summary>
        /// Acts only for Discovered and registers three handlers on the shared RsCommandApi
        /// instance for the given device: write errors, user operations and bonding termination.
        /// </summary>
        public void RegisterNotifyingEvent(BLEState state, RibbonModel dv)
        {
            if (state == BLEState.Discovered)
            {
                // register delegate for write error notification
                RsCommandApi.ShareInstance.
                    RegisterErrorEventHanlde(dv, (BLEResult res) =>
                    {
                    });
                // Register delegate for operation notification
                RsCommandApi.ShareInstance.RegisterUserOperationEventHanldeFS(dv, (int eventID, int eventVlOne, int eventVlTwo) =>
                {
                    // For ArcEvent the first value is the arc count and the second the total
                    // count; for ConnectEvent they are the RS and CT pairing counts.
                    switch (eventID)
                    {
                        case (int)UserEventIdFS.ArcEvent:
                            UpdateArc(eventVlOne, eventVlTwo);
                            this.CharacteristicChangedCallback(eventID, eventVlOne, eventVlTwo);
                            break;
                        case (int)UserEventIdFS.ConnectEvent:
                            UpdateConnectCount(eventVlOne, eventVlTwo);
                            this.CharacteristicChangedCallback(eventID, eventVlOne, eventVlTwo);
                            break;
                        // Prepares a log with FS_MAX_FIBER empty fibers and asks the device to
                        // fill its buffer; listeners are told only after WriteRXBuffer has read
                        // and saved the log.
                        case (int)UserEventIdFS.FinishedSpliceEvent:
                            this._newLog = new FusionSplicerLog();
                            this._newLog.Fibers = new Fiber[RsCommandApi.FS_MAX_FIBER];
                            for (int i = 0; i < RsCommandApi.FS_MAX_FIBER; i++)
                            {
                                this._newLog.Fibers[i] = new Fiber();
                            }
                            WriteRXBuffer(FSRXBufferValue.Buffer);
                            break;
                        // Any other event ID is forwarded unchanged to the listeners.
                        default:
                            this.CharacteristicChangedCallback(eventID, eventVlOne, eventVlTwo);
                            break;
                    }
                });
                RsCommandApi.ShareInstance.RegisterBondingTerminationEventHanlde(dv, (BLEResult res) =>
                {
                });
            }
        }

        /// <summary>
        /// newLog is non-null only for the finished-splice notification raised from WriteRXBuffer.
        /// </summary>
        private void CharacteristicChangedCallback(int eventId, int vlOne, int vlTwo, FusionSplicerLog newLog = null)
        {
            if (this.DidCharacteristicChangedFS != null)
            {
                this.DidCharacteristicChangedFS(this, eventId, vlOne, vlTwo, newLog);
            }
        }

        /// <summary>
        /// Writes the enum value as the four bytes from BitConverter, then on success reads the
        /// device's TX buffer into _newLog, adds a position, stores the log and notifies listeners;
        /// a failed write returns without saving or notifying.
        /// </summary>
        private void WriteRXBuffer(FSRXBufferValue value)
        {
            RsCommandApi.ShareInstance.WriteFSRXBuffer(
                this._deviceInfo,
                BitConverter.GetBytes((int)value),
                (BLEResult res) =>
                {
                    if (res.Status != BLEResponseStatus.Success)
                    {
                        return;
                    }
                    RsCommandApi.ShareInstance.ReadFSTXBuffer(this._deviceInfo, this._newLog, () =>
                    {
                        IGeolocator locator = CrossGeolocator.Current;
                        locator.DesiredAccuracy = 10;
                        // These 361 values stay in the log when location is disabled, unavailable,
                        // not found within 5 seconds or the request throws.
                        this._newLog.Latitude = 361d;
                        this._newLog.Longitude = 361d;
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            // With no fibers the location step and serialization are skipped, but
                            // the log is still saved and announced.
                            if (this._newLog.Fibers != null && this._newLog.Fibers.Length > 0)
                            {
                                if (locator.IsGeolocationEnabled && locator.IsGeolocationAvailable)
                                {
                                    try
                                    {
                                        Position position = await locator.GetPositionAsync(TimeSpan.FromSeconds(5));
                                        if (position != null)
                                        {
                                            this._newLog.Latitude = position.Latitude;
                                            this._newLog.Longitude = position.Longitude;
                                        }
                                    }
                                    catch (Exception)
                                    {

                                    }
                                }

                                // FibersString holds the JSON of the fiber array as it is when the
                                // log is stored.
                                this._newLog.FibersString = JsonConvert.SerializeObject(this._newLog.Fibers);
                            }

                            ValviRa.Database.AddFusionSplicerLog(this._newLog);
                            this.CharacteristicChangedCallback((int)UserEventIdFS.FinishedSpliceEvent, 0, 0, newLog: this._newLog);
                        });
                    });
                });
        }

        /// <summary>
        /// The int event values are cast to uint, so a negative value wraps, for example -1 becomes
        /// 4294967295; UpdateData then copies them to the bound counts.
        /// </summary>
        private void UpdateArc(int eventVlOne, int eventVlTwo)
        {
            if (this._deviceInfo != null)
            {
                this._deviceInfo.ArcCount = (uint)eventVlOne;
                this._deviceInfo.TotalCount = (uint)eventVlTwo;
            }
            this.UpdateData(false);
        }

        /// <summary>
        /// Stores the RS and CT pairing counts reported by a ConnectEvent and refreshes the bound
        /// properties.
        /// </summary>
        private void UpdateConnectCount(int eventVlOne, int eventVlTwo)
        {
            if (this._deviceInfo != null)
            {
                this._deviceInfo.NumberOfPairedRS = eventVlOne;
                this._deviceInfo.NumberOfPairedCT = eventVlTwo;
            }
            this.UpdateData(false);
        }

        /// <summary>
        /// Builds a log with local time, the current heat level (0 without device info) and the
        /// stored record Id (0 when not saved), stores it and returns it.
        /// </summary>
        private RibbonStripperLogs HeaterCompleteEventHandle(int completionTime)
        {

            var model = new RibbonStripperLogs();
            model.LogDate = DateTime.Now.ToLocalTime();
            model.HeatLevel = (uint)(this._deviceInfo != null ? this._deviceInfo.HeatTempuratureLevel : 0);
            model.RegularCompletionTime = (uint)completionTime;
            model.RibbonStripperId = (uint)(this._deviceDB != null ? this._deviceDB.Id : 0);
            ValviRa.Database.AddRibbonStripperLogs(model);
            return model;
        }

        /// <summary>
        /// Keeps the mode as ushort, so values above 65535 are truncated; the bound properties are
        /// refreshed afterwards.
        /// </summary>
        private void EcoChangedHandle(int mode)
        {
            if (this._deviceInfo != null)
            {
                this._deviceInfo.EcoMode = (ushort)mode;
            }
            this.UpdateData(false);
        }
        /// <summary>
        /// Unlike EcoChangedHandle it does not call UpdateData, so bound properties are not
        /// refreshed here.
        /// </summary>
        private void HeatLevelChangedHandle(int level)
        {
            if (this._deviceInfo != null)
            {
                this._deviceInfo.HeatTempuratureLevel = (ushort)level;
            }
        }


        /// <summary>
        /// Waits 500 ms unless delay is false, then unpairs passing false as the second argument.
        /// </summary>
        public async Task UnpairTask(RibbonModel device, bool delay = true)
        {
            if (delay)
            {
                await Task.Delay(500);
            }
            this.Bluetooth.UnPair(device, false);
        }

        /// <summary>
        /// With isReset false copies device values into bound properties; with true it clears only
        /// version and battery, leaving names and counts. _deviceInfo is read for the log line in
        /// both cases, so it must be set.
        /// </summary>
        public override void UpdateData(bool isReset)
        {
            DependencyService.Get<INativeApp>().WriteLog("JaneR_BLE", "UpdateData " + this._deviceInfo.SoftwareRevision);
            if (!isReset)
            {
                this.Version = this._deviceInfo.SoftwareRevision;
                // Runs after Version is assigned so the comparison uses the new firmware version.
                this.SetVersionStatus();
                this.NickName = this._deviceInfo.DeviceNickName;
                this.SerialNo = this._deviceInfo.SerialNumber;
                this.ModelName = this._deviceInfo.ModelName;
                this.BatteryLevel = this._deviceInfo.BatteryLevel;
                this.BatteryWarningThreshold = this._deviceInfo.BatteryWarningThershold;

                this.ARCCount = (int)this._deviceInfo.ArcCount;
                this.TotalCount = (int)this._deviceInfo.TotalCount;
                // Year, month and day from the device are turned into the millisecond value the
                // maintenance properties and database columns hold.
                this.LastAuthorizedMaintain = Utils.Utils.ConvertDateToMiliseconds(
                    (int)this._deviceInfo.PrevMaintainenceYear,
                    this._deviceInfo.PrevMaintainenceMonth,
                    this._deviceInfo.PrevMaintainenceDay);

                this.NextAuthorizedMaintain = Utils.Utils.ConvertDateToMiliseconds(
                    (int)this._deviceInfo.NextMaintainenceYear,
                    this._deviceInfo.NextMaintainenceMonth,
                    this._deviceInfo.NextMaintainenceDay);

                this.CTConnectedCount = this._deviceInfo.NumberOfPairedCT;
                this.RSConnectedCount = this._deviceInfo.NumberOfPairedRS;
            }
            else
            {
                this.Version = "";
                this.BatteryLevel = 0;
                this.BatteryWarningThreshold = 0;
            }
            if (this.DidItemProperyChanaged != null)
            {
                DidItemProperyChanaged();
            }
        }
        /// <summary>
        /// With update info and a known version, IsValidVersion is an exact, case-sensitive string
        /// match and the version is shown; for example "1.2" against "1.2.0" is invalid. Otherwise
        /// the version counts as valid and visibility is left as it is.
        /// </summary>
        private void SetVersionStatus()
        {

            if (this._updateInformation != null && this._updateInformation.Update != null && this.Version != null)
            {
                this.IsValidVersion = this.Version.Equals(this._updateInformation.Update.version);
                this.IsVisibleVersion = true;
                return;
            }
            this.IsValidVersion = true;
        }

        #region property
        private int _rsConnectedCount;
        /// <summary>
        /// Like the other properties below, the setter raises a change notification only when the
        /// value actually differs.
        /// </summary>
        public int RSConnectedCount
        {
            get
            {
                return this._rsConnectedCount;
            }
            set
            {
                if (value != this._rsConnectedCount)
                {
                    this._rsConnectedCount = value;
                    PushPropertyChanged("RSConnectedCount");
                }
            }
        }

        private int _ctConnectedCount;
        public int CTConnectedCount
        {
            get
            {
                return this._ctConnectedCount;
            }
            set
            {
                if (value != this._ctConnectedCount)
                {
                    this._ctConnectedCount = value;
                    PushPropertyChanged("CTConnectedCount");
                }
            }
        }


        private int _arcCount;
        /// <summary>
        /// Filled from the device's unsigned arc count cast to int in UpdateData.
        /// </summary>
        public int ARCCount
        {
            get
            {
                return this._arcCount;
            }
            set
            {
                if (value != this._arcCount)
                {
                    this._arcCount = value;
                    PushPropertyChanged("ARCCount");
                }
            }
        }
        private int _totalCount;
        public int TotalCount
        {
            get
            {
                return this._totalCount;
            }
            set
            {
                if (value != this._totalCount)
                {
                    this._totalCount = value;
                    PushPropertyChanged("TotalCount");
                }
            }
        }


        /// <summary>
        /// Holds the converted date value; SaveDeviceInfo writes it to the
        /// LastAuthorizedMaintainance column.
        /// </summary>
        private double _lastAuthorizedMaintain;
        public double LastAuthorizedMaintain
        {
            get
            {
                return this._lastAuthorizedMaintain;
            }
            set
            {
                if (value != this._lastAuthorizedMaintain)
                {
                    this._lastAuthorizedMaintain = value;
                    PushPropertyChanged("LastAuthorizedMaintain");
                }
            }
        }

        private double _nextAuthorizedMaintain;
        /// <summary>
        /// Holds the converted date value; SaveDeviceInfo writes it to the
        /// NextAuthorizedMaintainance column.
        /// </summary>
        public double NextAuthorizedMaintain
        {
            get
            {
                return this._nextAuthorizedMaintain;
            }
            set
            {
                if (value != this._nextAuthorizedMaintain)
                {
                    this._nextAuthorizedMaintain = value;
                    PushPropertyChanged("NextAuthorizedMaintain");
                }
            }
        }
        #endregion
    }
}
