/*
 * Keeps one CT device's list-item state in step with its Bluetooth link, its stored record and its
 * blade notifications. Connect starts pairing and a 30-second timer; failed attempts keep
 * re-pairing until Discovered stops them or the timer clears reconnectFlag and unpairs.
 * ConnectStateChange is the single entry for link-state changes: it refreshes the bound
 * properties, saves the device, registers notification handlers and raises the item events.
 * Notification handlers refresh the erosion warning and count, store a cut log with a location,
 * and forward every event through DidCharacteristicChangedCT. Deleting a connected device is
 * deferred until the UnPair state arrives.
 */
using WelmeBex.Bluetooth;
using WelmeBex.Database;
using WelmeBex.Localize.Resource;
using WelmeBex.Models;
using WelmeBex.Utils;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace WelmeBex.ViewModels
{
    public class CtItemModel : TopItemsModel, IConnectListener
    {
        /// <summary>
        /// Backing field for UpdateInformation; SetVersionStatus compares the shown Version with
        /// its Update.version.
        /// </summary>
        protected UpdateInformation _updateInformation;
        /// <summary>
        /// Set when deletion must wait for the device to unpair; the UnPair branch of
        /// ConnectStateChange does the deferred database delete and clears it.
        /// </summary>
        private bool _flagDelete = false;

        /// <summary>
        /// True while a TimeOutTask loop is running, so repeated Connect calls from auto-reconnect
        /// reuse one timer instead of starting another.
        /// </summary>
        private bool flagTimeOutStart = false;
        /// <summary>
        /// Replaced on each TimeOutTask start; the Discovered state cancels it to stop the timer
        /// early.
        /// </summary>
        CancellationTokenSource _entityControlCTS;
        /// <summary>
        /// Number of one-second waits in TimeOutTask, giving a connect window of about 30 seconds.
        /// </summary>
        private const int TIME_OUT = 30;

        public override bool IsExistOnDB()
        {
            return _deviceDB != null;
        }

        /// <summary>
        /// While true, a ConnectFail state triggers another Connect. Connect sets it, and
        /// Discovered or a timer that runs out clears it.
        /// </summary>
        bool reconnectFlag = true;

        public CtItemModel(RibbonModel device)
        {
            SetRibbonModel(device);
        }

        public CtItemModel(RibbonStrippers device)
        {
            SetRibbonDB(device);
        }

        public UpdateInformation UpdateInformation
        {
            get
            {
                return _updateInformation;
            }
            set
            {
                _updateInformation = value;
                // Recomputes IsValidVersion at once, so a late update check still marks the
                // version already shown.
                SetVersionStatus();
            }
        }

        #region save information
        /// <summary>
        /// Looks up the record by Address when none is held yet, inserts a new one if the lookup
        /// finds nothing, and otherwise updates it after copying the current device fields.
        /// </summary>
        public override void SaveDeviceInfo()
        {
            bool isAdd = false;
            if (_deviceDB == null)
            {
                _deviceDB = ValviRa.Database.GetRibbonStripper(this.Address);
            }
            if (_deviceDB == null)
            {
                _deviceDB = new RibbonStrippers();
                isAdd = true;
            }
            _deviceDB.Address = _deviceInfo.Address;
            _deviceDB.SerialNo = _deviceInfo.SerialNumber;
            _deviceDB.ModelName = _deviceInfo.ModelName;
            _deviceDB.NickName = _deviceInfo.DeviceNickName;
            _deviceDB.MacAddress = _deviceInfo.MacAddress;
            // Stored as the enum name, so the record's Type reads "CT".
            _deviceDB.Type = Constants.DeviceType.CT.ToString();
            if (isAdd)
            {
                ValviRa.Database.AddRibbonStripper(_deviceDB);
            }
            else
            {
                ValviRa.Database.UpdateRibbonStripper(_deviceDB);
            }
        }

        #endregion


        #region MyRegion

        /// <summary>
        /// Does nothing while a connect is in progress or when the item has no stored record.
        /// </summary>
        public override void OnDeleteDevice()
        {
            if (DeviceDB != null && !IsConnecting)
            {

                var confirmMessage = Utils.Utils.IsIOS && (ConnectionState == BLEState.Connected || ConnectionState == BLEState.Discovered) ? AppResources.BLUETOOTH_IOS_DELETE_CONFIRM : AppResources.TOP_SCREEN_CONFIRM_DELETE_DEVICE;
                MessagingCenter.Send<NavigationMessage>(new NavigationMessage
                {

                    CallBack = (obj) =>
                    {
                        // A connected or discovered device is unpaired first and the delete is
                        // only marked here; the UnPair branch of ConnectStateChange finishes it. A
                        // device that is not connected is deleted and removed at once.
                        _flagDelete = false;
                        if (
                            ConnectionState == BLEState.Connected ||
                            ConnectionState == BLEState.Discovered)
                        {
                            IsVisibleVersion = false;
                            IsConnecting = true;
                            Bluetooth.UnPair(_deviceInfo, true);
                            _flagDelete = true;

                            if (DidItemProperyChanaged != null)
                            {
                                DidItemProperyChanaged();
                            }


                            OpeniOSBluetoothSettings();
                        }
                        if (!_flagDelete)
                        {
                            ValviRa.Database.DeleteRibbonStripper(this._deviceDB);
                            if (RemoveDevice != null)
                            {
                                RemoveDevice(this);
                            }
                        }
                    },
                    Message = confirmMessage
                }
                                                       , eNavigationMessage.ConfirmPopup.ToString());
            }
        }



        #endregion

        /// <summary>
        /// Takes one of three paths: ignore the call while connecting, disconnect when already
        /// connected, or pair and start the timeout.
        /// </summary>
        public override void Connect(bool isUserClick = false)
        {
            if (IsConnecting)
            {
                DependencyService.Get<INativeApp>().WriteLog("AppLog", "Connecting.........");
                return;
            }
            if (ConnectionState == BLEState.Connected || ConnectionState == BLEState.Discovered)
            {
                // A user tap asks for confirmation before unpairing; an automatic call closes the
                // link without asking.
                if (isUserClick)
                {
                    var confirmMessage = Utils.Utils.IsIOS ? AppResources.BLUETOOTH_IOS_DISCONNECT_CONFIRM : AppResources.TOP_SCREEN_CONFIRM_DISCONNECT_DEVICE;
                    MessagingCenter.Send<NavigationMessage>(new NavigationMessage
                    {

                        CallBack = (obj) =>
                        {
                            IsVisibleVersion = false;
                            IsConnecting = true;
                            Bluetooth.UnPair(_deviceInfo, true);

                            if (DidItemProperyChanaged != null)
                            {
                                DidItemProperyChanaged();
                            }

                            OpeniOSBluetoothSettings();

                        },
                        Message = confirmMessage
                    }
                            , eNavigationMessage.ConfirmPopup.ToString());

                }
                else
                {
                    DependencyService.Get<INativeApp>().WriteLog("AppLog_BLE", "Detected RS advertise when connecting => disconnect");
                    IsConnecting = true;
                    Bluetooth.CloseConnection(_deviceInfo.Address);
                    if (DidItemProperyChanaged != null)
                    {
                        DidItemProperyChanaged();
                    }
                }
                return;
            }
            IsVisibleVersion = false;
            IsConnecting = true;
            // Re-arms auto-reconnect, so ConnectFail results keep calling back here until
            // Discovered or the timeout clears the flag.
            reconnectFlag = true;
            Bluetooth.Pair(_deviceInfo, this);

            // During auto-reconnect the timer is already running, so the 30-second window counts
            // from the first attempt. Example: a first attempt at t=0 that fails at t=5 and t=12
            // still times out near t=30.
            if (!flagTimeOutStart)
            {
                flagTimeOutStart = true;
                TimeOutTask();
            }

            if (DidItemProperyChanaged != null)
            {
                DidItemProperyChanaged();
            }
        }

        private void OpeniOSBluetoothSettings()
        {
            if (Utils.Utils.IsIOS)
            {
                MessagingCenter.Send<NavigationMessage>(new NavigationMessage
                {
                }, eNavigationMessage.iOSOpenBluetoothSetting.ToString());
            }
        }

        #region time out
        /// <summary>
        /// Polls for cancellation once a second for up to TIME_OUT seconds instead of doing one
        /// long delay, so Discovered can stop it within about a second.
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
                if (_entityControlCTS.IsCancellationRequested)
                {
                    flagTimeOutStart = false;
                    DependencyService.Get<INativeApp>().WriteLog("AppLog_BLE", "TimeOutTask cancel");
                }
                else
                {
                    // If the window ran out with retries still active, retries are turned off
                    // before unpairing, so the ConnectFail or Disconnected state that follows does
                    // not start a new attempt.
                    if (reconnectFlag)
                    {
                        reconnectFlag = false;
                        DependencyService.Get<INativeApp>().WriteLog("AppLog_BLE", "TimeOutTask unpair");
                        await UnpairTask(_deviceInfo, true);
                    }
                    flagTimeOutStart = false;
                    DependencyService.Get<INativeApp>().WriteLog("AppLog_BLE", "TimeOutTask end");
                }
            }, _entityControlCTS.Token);
        }

        #endregion

        #region Bluetooth
        /// <summary>
        /// Stores the new device snapshot and state before the switch, so every branch and every
        /// event handler sees the current values.
        /// </summary>
        public void ConnectStateChange(RibbonModel device, BLEState result)
        {
            {
                _deviceInfo = device;
                ConnectionState = result;
                DependencyService.Get<INativeApp>().WriteLog("AppLog_BLE", "ConnectStateChange " + result);
                switch (result)
                {
                    case BLEState.Connected:
                        {
                            // Connected is only the link; the item stays in connecting state until
                            // Discovered.
                            Index = Constants.ItemOrder.Connected;
                            if (ConnectListener != null)
                            {
                                ConnectListener.ConnectionStateChange(true, this, false);
                            }
                        }
                        break;
                    case BLEState.Discovered:
                        // The device is fully ready here: retries and the timer stop, the fields
                        // are refreshed and saved, and notifications are registered before the
                        // first erosion query.
                        reconnectFlag = false;
                        if (_entityControlCTS != null)
                        {
                            _entityControlCTS.Cancel();
                        }
                        Index = Constants.ItemOrder.Connected;
                        UpdateData(false);
                        IsConnecting = false;
                        SaveDeviceInfo();

                        RegisterNotifyingEvent(BLEState.Discovered, device);

                        // The two blade queries run in the background one after the other, so the
                        // count is requested only after the warning check completes.
                        Task.Run(async () =>
                        {
                            await CheckErosionOfBlade(device, device.RotationPositionOfBlade, device.HeightPositionOfBlade);
                            await GetCountErosionOfBlade(device);

                        });


                        break;
                    case BLEState.ConnectFail:
                        {
                            Selected = false;
                            UpdateData(true);
                            IsConnecting = false;
                            // In failure states an item already listed as stored keeps its
                            // ExistOnDB position; any other item moves to CanConnect.
                            if (Index != Constants.ItemOrder.ExistOnDB)
                            {
                                Index = Constants.ItemOrder.CanConnect;
                            }
                            if (ConnectListener != null)
                            {
                                ConnectListener.ConnectionStateChange(false, this, false);
                            }

                            if (reconnectFlag)
                            {
                                DependencyService.Get<INativeApp>().WriteLog("AppLog_BLE", "Auto reconnect");
                                Connect(false);
                            }
                        }
                        break;
                    case BLEState.PairFail:
                        {
                            Selected = false;
                            UpdateData(true);
                            IsConnecting = false;
                            if (Index != Constants.ItemOrder.ExistOnDB)
                            {
                                Index = Constants.ItemOrder.CanConnect;
                            }
                            if (ConnectListener != null)
                            {
                                ConnectListener.ConnectionStateChange(false, this, false);
                            }
                        }
                        break;
                    case BLEState.Disconnected:
                        {
                            Selected = false;
                            UpdateData(true);
                            IsConnecting = false;
                            if (Index != Constants.ItemOrder.ExistOnDB)
                            {
                                Index = Constants.ItemOrder.CanConnect;
                            }
                            if (ConnectListener != null)
                            {
                                ConnectListener.ConnectionStateChange(false, this, false);
                            }

                            UnpairTask(device, true);
                        }
                        break;
                    // Unlike the failure branches, this one always moves the item to CanConnect
                    // and passes true as the last listener argument.
                    case BLEState.UnPair:
                        {
                            Selected = false;
                            UpdateData(true);
                            IsConnecting = false;
                            Index = Constants.ItemOrder.CanConnect;
                            if (ConnectListener != null)
                            {
                                ConnectListener.ConnectionStateChange(false, this, true);
                            }
                            if (_flagDelete)
                            {
                                _flagDelete = false;
                                ValviRa.Database.DeleteRibbonStripper(this._deviceDB);
                                if (RemoveDevice != null)
                                {
                                    RemoveDevice(this);
                                }
                            }
                        }
                        break;
                    case BLEState.Received:
                        break;
                    case BLEState.Disconnecting:
                        break;
                    case BLEState.UnableConnect:
                        break;
                }

                // Both item events are raised for every state, including those the switch ignores.
                if (DidconenctionStateChanged != null)
                {
                    DidconenctionStateChanged();
                }

                if (DidItemProperyChanaged != null)
                {
                    DidItemProperyChanaged();
                }
            }
        }

        #endregion

        #region Bluetooth characteristic

        /// <summary>
        /// Turns the callback command into an awaitable Task by completing a TaskCompletionSource
        /// inside the callback. The task completes with any response, success or not, so awaiting
        /// callers are not blocked by a failed command.
        /// </summary>
        private Task<BLEResult> CheckErosionOfBlade(RibbonModel dv, int rotatePos, int heightPos)
        {
            TaskCompletionSource<BLEResult> tcs =
                new TaskCompletionSource<BLEResult>();

            RsCommandApi.ShareInstance.IsErosionOfBlade(dv, rotatePos, heightPos,
                   (res) =>
                   {
                       if (res.Status == BLEResponseStatus.Success && rotatePos >= 0 || rotatePos < 16)
                       {
                           if (res.Status == BLEResponseStatus.Success)
                           {
                               // A true Result means the blade shows erosion, which un-hides the
                               // warning mark.
                               IsMarkWarningHidden = !(bool)res.Result;
                               UpdateData(false);
                           }

                       }

                       tcs.SetResult(res);
                   });
            return tcs.Task;
        }

        /// <summary>
        /// Same callback-to-Task wrapping; on success the count replaces CountErosion, which starts
        /// at -1 until then.
        /// </summary>
        private Task<BLEResult> GetCountErosionOfBlade(RibbonModel dv)
        {
            TaskCompletionSource<BLEResult> tcs =
                new TaskCompletionSource<BLEResult>();

            RsCommandApi.ShareInstance.GetCountErosionOfBlade(dv,
                   (res) =>
                   {
                       if (res.Status == BLEResponseStatus.Success)
                       {
                           CountErosion = (int)res.Result;
                           UpdateData(false);
                       }

                       tcs.SetResult(res);
                   });
            return tcs.Task;
        }

        /// <summary>
        /// Registers handlers only for the Discovered state; any other state registers nothing.
        /// </summary>
        public void RegisterNotifyingEvent(Bluetooth.BLEState state, Bluetooth.RibbonModel dv)
        {
            if (state == WelmeBex.Bluetooth.BLEState.Discovered)
            {
                // Error and bonding-termination notifications are forwarded with all-zero
                // arguments.
                RsCommandApi.ShareInstance.RegisterErrorEventHanlde(dv, (res) =>
                 {
                     CharacteristicChangedCallback(0, 0, 0, 0);
                 });
                RsCommandApi.ShareInstance.RegisterCuttedEventHanlde(dv, async (eventID, rotationPosition, heightPosition, countNowPostion, eventVl) =>
                  {
                      // Cut and position events recheck blade erosion at the reported position.
                      // Only a cut event also writes a log, after the count has been refreshed.
                      switch (eventID)
                      {
                          case (ushort)CuttedEventIdCT.CuttedEvent:
                              {
                                  await CheckErosionOfBlade(dv, rotationPosition, heightPosition);
                                  await GetCountErosionOfBlade(dv);
                                  CuttedEventHandle(rotationPosition, heightPosition);
                              }
                              break;
                          case (ushort)CuttedEventIdCT.BatteryLevelChangedEvent:
                              {
                                  BatteryChangedHandle(eventVl);
                              }
                              break;
                          case (ushort)CuttedEventIdCT.PostionChangedEvent:
                              {
                                  await CheckErosionOfBlade(dv, rotationPosition, heightPosition);
                                  await GetCountErosionOfBlade(dv);
                              }
                              break;
                          case (ushort)CuttedEventIdCT.ErrorEvent:
                              {
                              }
                              break;

                      }
                      // Every cutted notification is forwarded once the switch finishes, whatever
                      // its eventID.
                      CharacteristicChangedCallback(eventID, rotationPosition, heightPosition, countNowPostion, eventVl);
                  });

                RsCommandApi.ShareInstance.RegisterBondingTerminationEventHanlde(dv, (res) =>
                {
                    CharacteristicChangedCallback(0, 0, 0, 0);
                });
            }
        }



        private void CharacteristicChangedCallback(int eventId, int rotationPosition, int heightPosition, int countNowPostion, int eventVl = 0, CleaverLog newLog = null)
        {
            if (DidCharacteristicChangedCT != null)
            {
                DidCharacteristicChangedCT(this, eventId, rotationPosition, heightPosition, countNowPostion, eventVl, newLog);

            }
        }

        /// <summary>
        /// Builds a cut log with a 1-based rotation position (a reported 0 is stored as 1) and the
        /// height state's enum name, fills in the location if possible, then saves it.
        /// </summary>
        private void CuttedEventHandle(int rotationPosition, int heightPosition)
        {
            CleaverLog log = new CleaverLog
            {
                LogDate = DateTime.Now.ToLocalTime(),
                RotatePosition = (rotationPosition + 1),
                HeightPosition = ((Constants.HeightPositionState)heightPosition).ToString()
            };

            IGeolocator locator = CrossGeolocator.Current;
            locator.DesiredAccuracy = 10;

            // These values stay in the log when location services are off, time out, fail or
            // return no position.
            log.Latitude = 361;
            log.Longitude = 361;
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (locator.IsGeolocationEnabled && locator.IsGeolocationAvailable)
                {
                    try
                    {
                        // Waits at most five seconds for a fix; an exception is only written to
                        // debug output, and the log is still saved below.
                        Position position = await locator.GetPositionAsync(TimeSpan.FromSeconds(5));
                        if (position != null)
                        {
                            log.Latitude = position.Latitude;
                            log.Longitude = position.Longitude;
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine(ex.ToString());
                    }
                }

                ValviRa.Database.AddCleaverLog(log);
                // Sent after the database insert, so listeners receive the stored log object.
                CharacteristicChangedCallback((int)CuttedEventIdCT.LogEvent, 0, 0, 0, 0, log);
            });
        }

        private void BatteryChangedHandle(ushort batteryLevel)
        {
            if (_deviceInfo != null)
            {
                // Stored on the device snapshot because UpdateData copies BatteryLevel from
                // _deviceInfo.
                _deviceInfo.BatteryLevel = batteryLevel;
            }
            UpdateData(false);
        }

        #endregion

        private bool _isBatteryHidden = true;

        public bool IsBatteryHidden
        {
            get
            {
                return _isBatteryHidden;
            }
            set
            {
                _isBatteryHidden = value;
                PushPropertyChanged("IsBatteryHidden");
            }
        }

        /// <summary>
        /// With isReset false, copies the display fields from the current device snapshot; with
        /// isReset true, clears version and battery fields but leaves nickname, serial and model as
        /// they were.
        /// </summary>
        public override void UpdateData(bool isReset)
        {
            DependencyService.Get<INativeApp>().WriteLog("AppLog_BLE", "UpdateData " + _deviceInfo.SoftwareRevision);
            if (!isReset)
            {
                Version = _deviceInfo.SoftwareRevision;
                SetVersionStatus();

                NickName = _deviceInfo.DeviceNickName;
                SerialNo = _deviceInfo.SerialNumber;
                ModelName = _deviceInfo.ModelName;
                BatteryLevel = _deviceInfo.BatteryLevel;
                IsBatteryHidden = _deviceInfo.BatteryLevel != 0;
                BatteryWarningThreshold = _deviceInfo.BatteryWarningThershold;
            }
            else
            {
                Version = "";
                BatteryLevel = 0;
                IsBatteryHidden = true;
                BatteryWarningThreshold = 0;
            }
            if (DidItemProperyChanaged != null)
            {
                DidItemProperyChanaged();
            }

        }

        /// <summary>
        /// IsValidVersion is an exact string match against the available update version, and it is
        /// true when there is no update data or no Version. The version is then shown again after
        /// Connect hid it.
        /// </summary>
        private void SetVersionStatus()
        {
            if (_updateInformation != null && _updateInformation.Update != null && Version != null)
            {
                IsValidVersion = Version.Equals(_updateInformation.Update.version);
            }
            else
            {
                IsValidVersion = true;
            }
            IsVisibleVersion = true;
        }


        private bool _isMarkWarningHidden = true;

        public bool IsMarkWarningHidden
        {
            get
            {
                return _isMarkWarningHidden;
            }
            set
            {
                _isMarkWarningHidden = value;
                PushPropertyChanged("IsMarkWarningHidden");
            }
        }

        /// <summary>
        /// -1 until the first successful count query.
        /// </summary>
        private int _countErosion = -1;

        public int CountErosion
        {
            get
            {
                return _countErosion;
            }
            set
            {
                _countErosion = value;
                PushPropertyChanged("CountErosion");
            }
        }
    }
}
