/*
 * Drives a screen that lists RS-type ribbon-stripper devices and restores the selected ones to
 * their initial shipping status over Bluetooth LE. Devices is filled from the database after a
 * short delay and from scan results passed to DetectedBLEDevice, and each change re-sorts it by
 * ItemOrder. Navigation messages start a scan cycle when the scene appears and stop it when the
 * scene disappears. The cycle scans for SCAN_TIME, pauses for SCAN_REPEAT and starts again, with
 * the awaited IsScanDelayCurrent check deciding whether each delayed step still runs. Restoring
 * works through the selected items one at a time via callbacks, then rereads settings from each
 * device that succeeded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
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
    /// <summary>
    /// Registers itself as the scan listener and as the connect listener of every list item, so
    /// scan results and connection changes both come back to this class.
    /// </summary>
    public class RestoreSettingViewModel : TemplateViewModel, IBleListener, TopItemsModel.IBleConnectListener
    {
        public override string BackButtonTitle
        {
            get{ return AppResources.RS_RESTORE_SETTING;}
        }
        private RestoreSettingTextViewModel _language = new RestoreSettingTextViewModel();

        /// <summary>
        /// Resolved once per instance. All scanning, listener removal and connection queries on
        /// this screen go through it.
        /// </summary>
        IBluetoothLE Bluetooth = DependencyService.Get<IBluetoothLE>();
        private ObservableCollection<TopItemsModel> _devices = new ObservableCollection<TopItemsModel>();
        private UpdateInformation _updateInformation;
        private DeviceType _deviceType;
        /// <summary>
        /// Gates ScanBle. While it is false, after the scene disappears, neither start nor stop
        /// calls reach Bluetooth.
        /// </summary>
        private bool _isActiveScan = true;
        /// <summary>
        /// Holds the items that were selected when restore started. RestoreDevice reads it by
        /// position.
        /// </summary>
        private List<TopItemsModel> _listSelected = new List<TopItemsModel>();
        Update _lastUpdateInfo;
        private bool _isRestoring;
        public RestoreSettingViewModel() : base()
        {
            // The call is not awaited. It waits 500 ms itself, so the constructor returns before
            // any database devices appear.
            LoadDeviceFromDB();
            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.RestoreSettingSceneAppearing.ToString(), (msg) =>
            {
                // The flag has to be set before ScanBle runs, because ScanBle returns at once
                // while the flag is false.
                _isActiveScan = true;
                NewScanGeneration();
                ScanBle(true);
            });
            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.RestoreSettingSceneDisappearing.ToString(), (msg) =>
            {
                // Stop is sent before the flag is cleared, because ScanBle ignores every call once
                // _isActiveScan is false.
                ScanBle(false);  
                 _isActiveScan = false;
                ClearOperationStatus();
            });
        }
        /// <summary>
        /// Setting Devices to null at the end makes UpdateDeviceState and ClearOperationStatus
        /// return without doing anything afterwards.
        /// </summary>
        public void UnSubscribe()
        {
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.RestoreSettingSceneAppearing.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.RestoreSettingSceneDisappearing.ToString());

            if(Devices != null)
            {
                for (int idx = 0; idx < Devices.Count; idx++)
                {
                    Bluetooth.RemoveListener(Devices[idx].Address, (RsItemModel)Devices[idx]);
                }
                Devices = null;
            }
        }
        public override int GCGenerator
        {
            get
            {
                return 5;
            }
        }

        public void SetDeviceType(DeviceType deviceType)
        {
            _deviceType = deviceType;
        }
        public void SetLastUpdateInfo(Update lastUpdate)
        {
            _lastUpdateInfo = lastUpdate;
        }

        public override void UnSubscribeToMessages()
        {
            base.UnSubscribeToMessages();
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.RestoreSettingSceneAppearing.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.RestoreSettingSceneDisappearing.ToString());
        }
        #region
        /// <summary>
        /// A start first prunes stale entries, then scans and schedules the automatic stop. The
        /// chain AutoStopScan, AutoStartScan, ScanBle(true) repeats until a delay check fails or
        /// _isActiveScan becomes false.
        /// </summary>
        private async void ScanBle(bool isEnable)
        {
            if(!_isActiveScan){
                return;
            }
            if (isEnable)
            {
                UpdateDeviceState();
                Bluetooth.StartLeScan(this, DeviceType.RS);
                AutoStopScan(Constants.SCAN_TIME);
            }
            else
            {
                Bluetooth.StopLeScan(this, DeviceType.RS);
            }
        }

        /// <summary>
        /// Visits only items in CanConnect that are not connecting. Once an item's AddTime is older
        /// than ADVERTISE_TIMEOUT seconds, it is removed if the database does not know it, and
        /// otherwise demoted to ExistOnDB.
        /// </summary>
        private void UpdateDeviceState()
        {
            if (Devices == null)
            {
                return;
            }
            lock (Devices)
            {
                // Iterates backwards so that RemoveAt does not shift items that have not been
                // visited yet.
                for (int index = Devices.Count() - 1; index >= 0; index--)
                {
                    if (Devices[index].Index == ItemOrder.CanConnect && !Devices[index].IsConnecting)
                    {
                        // Math.Abs also treats an AddTime in the future, for example after a clock
                        // change, as aged by its distance from now.
                        if (Math.Abs((DateTime.Now - Devices[index].AddTime).TotalSeconds) > Constants.ADVERTISE_TIMEOUT)
                        {
                            if (!Devices[index].IsExistOnDB() && Devices[index].Index == ItemOrder.CanConnect)
                            {
                                Bluetooth.RemoveListener(Devices[index].Address, (RsItemModel)Devices[index]);
                                Devices.RemoveAt(index);
                            }
                            else
                            {
                                Devices[index].Index = ItemOrder.ExistOnDB;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// If the delay check fails after ms, both the stop and the restart are skipped, which ends
        /// this chain.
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
        /// Restarts scanning only if the delay is still current. ScanBle itself also checks
        /// _isActiveScan.
        /// </summary>
        public async void AutoStartScan(int ms)
        {
            if (!await IsScanDelayCurrent(ms))
            {
                return;
            }
            ScanBle(true);
        }
        #endregion
        /// <summary>
        /// Merges stored devices into Devices. An address that is already listed only gets its
        /// database record refreshed. Any other device becomes a new ExistOnDB item, takes cached
        /// ribbon info from Bluetooth, and reconnects on the main thread if Bluetooth reports it
        /// connected.
        /// </summary>
        private async Task LoadDeviceFromDB()
        {
            await Task.Delay(500);
            // _deviceType is read only after the delay, so a SetDeviceType call made right after
            // construction is still applied to this query.
            var devicesDB = ValviRa.Database.GetRibbonStrippers(_deviceType);
            if (devicesDB != null && devicesDB.Count > 0)
            {
                foreach (var device in devicesDB)
                {
                    var model = new RsItemModel(device);
                    bool isFoundinList = false;
                    foreach (var attachDevice in Devices)
                    {
                        if (attachDevice.Address == model.Address)
                        {
                            isFoundinList = true;
                            (attachDevice as RsItemModel).SetRibbonDB(device);
                            break;
                        }
                    }
                    if (!isFoundinList)
                    {
                        model.Index = ItemOrder.ExistOnDB;
                        model.ConnectListener = this;
                        model.UpdateInformation = _updateInformation;
                        var deviceRibbonInfo = Bluetooth.GetDeviceInfo(model.Address);
                        if (deviceRibbonInfo != null)
                        {
                            model.SetRibbonModel(deviceRibbonInfo);
                        }
                        if (Bluetooth.IsConnected(model.Address))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                model.Connect(false);
                            });
                        }
                        // add now to list
                        model.AddTime = System.DateTime.Now;
                        // New database items start without a visible operation result, even if
                        // they are later selected.
                        model.ShowOperationStatusOnSelected = false;
                        Devices.Add(model);
                    }
                }
                // Sorting runs once after the whole merge, not once per item.
                SortItemList();
            }
        }
        /// <summary>
        /// ItemSelected toggles selection only for Connected items. Taps on any other item are
        /// ignored, so only connected devices can be restored.
        /// </summary>
        public override void HandleEvents()
        {
            base.HandleEvents();
            RestoreClick = new Command(() => RestoreClickHandle());
            ItemSelected = new Command((obj) =>
            {
                var model = (RsItemModel)obj;
                if (model.Index == ItemOrder.Connected)
                {
                    model.Selected = !model.Selected;
                }
            });
        }
        #region IBleListener implementation
        /// <summary>
        /// Finds the listed item by address or creates a new one. Already-paired devices connect if
        /// the item is bonded and are unpaired otherwise, and either way the list order is left
        /// unchanged. An unbonded item is added if it is new and is then marked CanConnect.
        /// </summary>
        public void DetectedBLEDevice(WelmeBex.Bluetooth.RibbonModel device)
        {
            RsItemModel model = null;
            foreach (var filter in Devices)
            {
                if (filter.Address == device.Address)
                {
                    model = filter as RsItemModel;
                    break;
                }
            }
            if (model == null)
            {
                model = new RsItemModel(device);
                model.ConnectListener = this;
            }
            else
            {
                // Refreshing AddTime on every advertisement keeps the entry from being pruned by
                // UpdateDeviceState.
                model.AddTime = DateTime.Now;
                model.SetRibbonModel(device);
            }
            if (Bluetooth.IsAlreadyPaired(device))
            {
                DependencyService.Get<WelmeBex.Utils.INativeApp>().WriteLog("Trace_BLE", "Scan detected " + model.Address + " is bonded=" + model.IsBonded);

                if (model.IsBonded)
                {
                    model.Connect(false);
                 }
                else
                {
                    model.UnpairTask(device, false);
                }
                return;
            }
            if (!model.IsBonded)
            {
                // default(ItemOrder) marks an item that this view model has not yet placed in
                // Devices.
                if (model.Index == default(ItemOrder))
                {
                    model.UpdateInformation = _updateInformation;
                    model.AddTime = System.DateTime.Now;
                    Devices.Add(model);
                    SortItemList();
                }
                // Resorts only when the state actually changes, so repeated advertisements from a
                // CanConnect device do not rebuild the list.
                if (model.Index != ItemOrder.CanConnect)
                {
                    model.Index = ItemOrder.CanConnect;
                    SortItemList();
                }
            }
        }

        /// <summary>
        /// No-op: this screen does not react to location prompts.
        /// </summary>
        public void ShowRequireLocation()
        {
        }

        public void HideRequireLocation()
        {
        }
        #endregion

        #region Bindable Properties

        public override string HeaderTextSection1
        {
            get{ return _language.Title;}
        }
        public override BaseViewModel LanguageVM
        {
            get{return _language;}
        }
        public override eNavigationMessage ScreenKey
        {
            get{ return eNavigationMessage.RestoreSettingScene;}
        }
        /// <summary>
        /// The setter replaces the whole collection and raises a change, so the bound list sees
        /// each newly sorted collection.
        /// </summary>
        public ObservableCollection<TopItemsModel> Devices
        {
            get{ return _devices;}
            set{ 
                _devices = value;
                PushPropertyChanged("Devices");
            }
        }
        public bool IsRestoring
        {
            get{ return _isRestoring;}
            set{
                _isRestoring = value;
                PushPropertyChanged("IsRestoring");
            }
        }
        public ICommand RestoreClick { get; set; }
        public ICommand ItemSelected { get; set; }
        #endregion

        #region IBleConnectListener
        /// <summary>
        /// Scanning stops before an item starts connecting.
        /// </summary>
        public void BeforeConnection()
        {
            ScanBle(false);
        }

        /// <summary>
        /// An item that is not yet listed is added only when it connects or is unpaired. Every call
        /// resorts the list, so state changes of existing items also reorder it.
        /// </summary>
        public void ConnectionStateChange(bool isConnected, TopItemsModel model, bool isUnpair = false)
        {
            if ((isConnected || isUnpair) && model.Index == default(ItemOrder))
            {
                if (model is RsItemModel)
                {
                    (model as RsItemModel).UpdateInformation = _updateInformation;
                }
                model.AddTime = System.DateTime.Now;
                Devices.Add(model);
            }
            SortItemList();
        }
        #endregion
        #region Private methods
        /// <summary>
        /// OrderBy is stable, so items with the same Index keep their relative order. A new
        /// collection is built and assigned instead of reordering in place, which raises a single
        /// Devices change.
        /// </summary>
        private void SortItemList()
        {
            var items = Devices.OrderBy(x => x.Index);
            var list = new ObservableCollection<TopItemsModel>();
            foreach (var item in items)
            {
                list.Add(item);
            }
            Devices = list;
        }

        /// <summary>
        /// Ignored while a restore is running. Otherwise it takes a fresh snapshot of the selected
        /// items and starts at index 0 if there is at least one.
        /// </summary>
        private async Task RestoreClickHandle()
        {
            if(!IsRestoring && Devices != null){
                _listSelected.Clear();
                foreach(var item in Devices){
                    if(item.Selected){
                        _listSelected.Add(item);
                    }
                }
                if(_listSelected.Count > 0){
                    int deviceIndx = 0;
                    RestoreDevice(deviceIndx);
                }
            }
        }
        /// <summary>
        /// Advances through the snapshot recursively. The next index runs only after the current
        /// command's callback, or at once if the item has no ribbon model. With 3 selected items it
        /// handles 0, 1 and 2, and the call for 3 clears IsRestoring.
        /// </summary>
        private void RestoreDevice(int deviceIndx){
            if(_listSelected == null || deviceIndx >= _listSelected.Count){
                IsRestoring = false;
                return;
            }   
            IsRestoring = true;
            var item = _listSelected[deviceIndx];
            var ribbon = item is RsItemModel ? (item as RsItemModel).GetRibbonModel() : null;
            if(ribbon != null){
                RsCommandApi.ShareInstance.RestoreToInitialShippingStatus(ribbon, (BLEResult res) => {
                    _listSelected[deviceIndx].ShowOperationStatusOnSelected = true;
                    // A null result leaves ShowOperationStatus unchanged, but the chain still
                    // moves on.
                    if(res != null){
                        _listSelected[deviceIndx].ShowOperationStatus = true;
                        _listSelected[deviceIndx].OperationSuccess = res.Status == BLEResponseStatus.Success;
                        if(res.Status == BLEResponseStatus.Success){
                            // Settings are reread only after a successful restore.
                            UpdateDeviceInfo(item as RsItemModel);
                        }
                    }
                    int index = deviceIndx + 1;
                    RestoreDevice(index);
                });
            }else{
                int index = deviceIndx + 1;
                RestoreDevice(index);
            }
        }
        /// <summary>
        /// Reads volume, nickname, serial number and mode in that order, awaiting each one so that
        /// only one read is outstanding. It then refreshes and saves the item and pushes the ribbon
        /// to the Bluetooth service. Because it is async void, the next RestoreDevice step does not
        /// wait for it.
        /// </summary>
        private async void UpdateDeviceInfo(RsItemModel device){
            var ribbon = device.GetRibbonModel();
            if(ribbon != null){
                await GetBuzzerVolume(ribbon);
                await GetNickName(ribbon);
                await GetSerialNumber(ribbon);
                await GetMode(ribbon);
                device.UpdateData(false);
                device.SaveDeviceInfo();
                DependencyService.Get<IBluetoothLE>().UpdateDeviceInfo(device.Address, ribbon);
            }
        }

        /// <summary>
        /// Turns the callback API into a Task through TaskCompletionSource. The task completes only
        /// when the callback fires.
        /// </summary>
        private Task<BLEResult> GetBuzzerVolume(RibbonModel ribbon)
        {
            var tcs = new TaskCompletionSource<BLEResult>();
            RsCommandApi.ShareInstance.ReadBuzzerVolume(ribbon, (BLEResult res) =>
            {
                tcs.SetResult(res);
            });
            return tcs.Task;
        }
        /// <summary>
        /// Same callback-to-Task wrapper as GetBuzzerVolume, for the nickname read.
        /// </summary>
        private Task<BLEResult> GetNickName(RibbonModel ribbon)
        {
            var tcs = new TaskCompletionSource<BLEResult>();
            RsCommandApi.ShareInstance.ReadDeviceNickName(ribbon, (BLEResult res) =>
            {
                tcs.SetResult(res);
            });
            return tcs.Task;
        }
        /// <summary>
        /// Same wrapper, for the serial number read.
        /// </summary>
        private Task<BLEResult> GetSerialNumber(RibbonModel ribbon)
        {
            var tcs = new TaskCompletionSource<BLEResult>();
            RsCommandApi.ShareInstance.ReadSerialNumber(ribbon, (BLEResult res) =>
            {
                tcs.SetResult(res);
            });
            return tcs.Task;
        }
        /// <summary>
        /// Same wrapper, for the mode read.
        /// </summary>
        private Task<BLEResult> GetMode(RibbonModel ribbon)
        {
            var tcs = new TaskCompletionSource<BLEResult>();
            RsCommandApi.ShareInstance.ReadMode(ribbon, (BLEResult res) =>
            {
                tcs.SetResult(res);
            });
            return tcs.Task;
        }
        /// <summary>
        /// Runs when the scene disappears, so restore results are hidden when the user comes back.
        /// </summary>
        private void ClearOperationStatus()
        {
            if(Devices != null){
                for(int i = 0; i < Devices.Count; i++){
                    Devices[i].ShowOperationStatusOnSelected = false;
                    Devices[i].ShowOperationStatus = false;
                }
            }
        }
        #endregion
    }
}
