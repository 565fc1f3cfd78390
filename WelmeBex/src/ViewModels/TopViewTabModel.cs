/*
 * Drives one device-type tab of the top screen: it keeps the list of device items, merges rows
 * from the local database with devices found by Bluetooth LE scans, and turns item clicks into
 * navigation messages. ViewAppearing loads database rows, attaches update information and starts a
 * repeating scan cycle that alternates scanning for SCAN_TIME and pausing for SCAN_REPEAT until
 * _isActiveScan is cleared. Scan results arrive through DetectedBLEDevice, and connection changes
 * arrive through ConnectionStateChange, each adding or re-ranking items by their Index. Items are
 * matched by Bluetooth address throughout. Every list change ends in NotifyListItemChanged, which
 * calls DidItemListChange on the main thread.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;

using WelmeBex.ViewModels.Base;
using WelmeBex.Views;
using WelmeBex.Localize.Resource;
using WelmeBex.Utils;
using System.Windows.Input;
using Xamarin.Forms;
using System.Threading.Tasks;
using WelmeBex.Bluetooth;
using System;
using WelmeBex.Csv;
using WelmeBex.Models;
using WelmeBex.ViewModels.LanguagesModel;

namespace WelmeBex.ViewModels
{
    /// <summary>
    /// Serves as the Bluetooth scan listener for its own device type and as the connect listener
    /// set on each of its items.
    /// </summary>
    public class TopViewTabModel : ScreenViewModel, IBleListener, TopItemsModel.IBleConnectListener
    {
        public override BaseViewModel LanguageVM => _language;

        // Screen Key for Screen Navigation
        public override eNavigationMessage ScreenKey
        {
            get { return eNavigationMessage.TopScreen; }
        }
        /// <summary>
        /// Gate for the whole scan cycle: while false, ScanBle returns at once for both start and
        /// stop, so pending timers stop the cycle.
        /// </summary>
        private bool _isActiveScan = true;
        private TopTextViewModel _language = new TopTextViewModel();
        /// <summary>
        /// The Bluetooth service is resolved once per tab, and every tab reaches the same platform
        /// scanner and connection set through it.
        /// </summary>
        private IBluetoothLE Bluetooth = DependencyService.Get<IBluetoothLE>();


        /// <summary>
        /// Called on the main thread after any list or item change; it is not called when no
        /// handler is set.
        /// </summary>
        private System.Action didItemListChange;
        public System.Action DidItemListChange
        {
            get
            {
                return didItemListChange;
            }
            set
            {
                didItemListChange = value;
            }
        }

        /// <summary>
        /// Invoked with this tab by UpdateUILanguage so a view can redraw its texts.
        /// </summary>
        private System.Action<TopViewTabModel> didLanguageChange;
        public System.Action<TopViewTabModel> DidLanguageChange
        {
            get
            {
                return didLanguageChange;
            }
            set
            {
                didLanguageChange = value;
            }
        }

        /// <summary>
        /// Update information read from the ribbon-stripper firmware folder; it stays null until
        /// LoadUpdateInformation finds the file, and items added before then keep null.
        /// </summary>
        private UpdateInformation _updateInformation;

        #region Property
        private string _tabName;
        public string TabName
        {
            get { return _tabName; }
            set
            {
                _tabName = value;
                PushPropertyChanged("TabName");
            }
        }
        private int _tabIndex;
        public int TabIndex
        {
            get { return _tabIndex; }
            set
            {
                _tabIndex = value;
                PushPropertyChanged("TabIndex");
            }
        }

        /// <summary>
        /// Chooses which item model type is built and what the scanner looks for; only RS, FS and
        /// CT have item models.
        /// </summary>
        public Constants.DeviceType Type;

        private bool _isSelected;

        private bool _isUpdateSerialNoMode;
        public bool IsUpdateSerialNoMode
        {
            get { return _isUpdateSerialNoMode; }
            set
            {
                _isUpdateSerialNoMode = value;
                PushPropertyChanged("IsUpdateSerialNoMode");
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                PushPropertyChanged("IsSelected");
            }
        }

        private string _iconPath;
        public string IconPath
        {
            get { return _iconPath; }
            set
            {
                _iconPath = value;
                PushPropertyChanged("IconPath");
            }
        }

        private float _viewOffset;

        public float ViewOffset
        {
            get
            {
                return _viewOffset;
            }
            set
            {
                _viewOffset = value;
                PushPropertyChanged("ViewOffset");
            }
        }

        #endregion

        /// <summary>
        /// Each item command passes through IsEventValid before its handler runs.
        /// </summary>
        public TopViewTabModel(bool isUpdateSerialNoMode = false)
        {
            IsUpdateSerialNoMode = isUpdateSerialNoMode;

            _listItem = new ObservableCollection<TopItemsModel>();

            RsDetailClicked = new Command(() =>
            {
                if (IsEventValid())
                {
                    HandleRsDetailClicked();
                }
            });
            HeatingConditionClicked = new Command((obj) =>
            {
                if (IsEventValid())
                {
                    HanldeHeatingConditionClicked();
                }
            });
            UpdateFirmwareClicked = new Command((obj) =>
            {
                if (IsEventValid())
                {
                    HanldeUpdateFirmwareClicked();
                }
            });
            TurtorialClicked = new Command((obj) =>
            {
                if (IsEventValid())
                {
                    HanldeTurtorialClicked();
                }
            });
            // The parameter's text must be an integer index into ListItem; other text throws a
            // FormatException and an out-of-range number throws from the indexer.
            ItemClicked = new Command((obj) =>
            {
                if (IsEventValid())
                {
                    HandleItemClicked(ListItem[int.Parse(obj.ToString())]);
                }
            });
            ItemLongLicked = new Command((obj) =>
            {
                if (IsEventValid())
                {
                    HandleItemLongLicked(ListItem[int.Parse(obj.ToString())]);
                }
            });
        }

        /// <summary>
        /// LoadDeviceFromDB is not awaited and waits 500 ms first, so LoadUpdateInformation and the
        /// first scan start run before the database rows are merged. Setting _isActiveScan before
        /// ScanBle is needed because ScanBle does nothing while the flag is false.
        /// </summary>
        public void ViewAppearing()
        {
            LoadDeviceFromDB();

            LoadUpdateInformation();

            _isActiveScan = true;
            NewScanGeneration();
            ScanBle(true);
        }

        /// <summary>
        /// The stop must come before the flag is cleared, because ScanBle ignores every call while
        /// _isActiveScan is false.
        /// </summary>
        public void ViewDidDisappearing()
        {
            ScanBle(false);
            _isActiveScan = false;
        }

        public void Unsubcribe()
        {
        }

        /// <summary>
        /// Closes every connection the shared Bluetooth service holds, not only this tab's devices.
        /// </summary>
        public void Gc()
        {
            Bluetooth.CloseAllConnection();
        }

        /// <summary>
        /// Only the ribbon-stripper tab reads update information. It casts every item to
        /// RsItemModel, which holds because this tab builds only that model. Nothing changes when
        /// the file is absent.
        /// </summary>
        private void LoadUpdateInformation()
        {
            if (Type == Constants.DeviceType.RS)
            {
                // Load ver information
                if (DependencyService.Get<IFileIO>().IsFileExisted("Firmware/RS", "UpdateInformation.xml"))
                {
                    _updateInformation = (UpdateInformation)XmlParser.ReadXML(typeof(UpdateInformation), "Firmware/RS", "UpdateInformation.xml");
                    for (int i = 0; i < ListItem.Count; i++)
                        ((RsItemModel)ListItem[i]).UpdateInformation = _updateInformation;

                    NotifyListItemChanged();
                }
            }
        }

        #region Set property 

        /// <summary>
        /// A start first ages out stale items, then scans and schedules the stop after SCAN_TIME.
        /// The stop in turn schedules the next start, so the cycle repeats until _isActiveScan is
        /// cleared.
        /// </summary>
        private async void ScanBle(bool isEnable)
        {
            if (!_isActiveScan) return;

            if (isEnable)
            {
                UpdateDeviceState();

                Bluetooth.StartLeScan(this, Type);

                AutoStopScan(Constants.SCAN_TIME);
            }
            else
            {
                Bluetooth.StopLeScan(this, Type);
            }
        }

        /// <summary>
        /// Ages out scan-only items. An item is affected when it is in the CanConnect rank, is not
        /// connecting, and was last seen more than ADVERTISE_TIMEOUT seconds ago. Such an item is
        /// dropped with its Bluetooth profile when the database has no row for it; otherwise it is
        /// moved to the ExistOnDB rank.
        /// </summary>
        private void UpdateDeviceState()
        {
            if (ListItem == null) return;

            lock (ListItem)
            {
                // Walks backwards so RemoveAt does not shift the items still to be checked.
                for (int i = ListItem.Count() - 1; i >= 0; i--)
                {
                    if (ListItem[i].Index == Constants.ItemOrder.CanConnect && !ListItem[i].IsConnecting)
                    {
                        // Math.Abs also ages out an AddTime in the future. For example, with a
                        // timeout of 10, an item last seen 12 seconds ago qualifies and one seen 8
                        // seconds ago stays.
                        if (Math.Abs((DateTime.Now - ListItem[i].AddTime).TotalSeconds) > Constants.ADVERTISE_TIMEOUT)
                        {
                            // Không tìm thấy là phải xoá
                            if (!ListItem[i].IsExistOnDB())
                            {
                                Bluetooth.RemoveProfile(ListItem[i].Address);

                                ListItem.RemoveAt(i);
                            }
                            else
                            {
                                // Đưa xuống Gray
                                ListItem[i].Index = Constants.ItemOrder.ExistOnDB;
                            }
                        }
                    }
                }
            }


            NotifyListItemChanged();
        }

        /// <summary>
        /// Waits ms through IsScanDelayCurrent and does nothing when that check returns false;
        /// otherwise it stops the scan and schedules the next start after SCAN_REPEAT.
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
        /// Same wait check as AutoStopScan; when it passes, a new scan starts, and ScanBle then
        /// schedules the next stop.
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
        /// Merges this device type's database rows into ListItem by address, in three cases. An
        /// address already in the list is refreshed: from live device info when connected or
        /// discovered, otherwise from the row. An unknown address is added in the ExistOnDB rank,
        /// wired like scanned items and connected or listened to. A null or empty result changes
        /// nothing.
        /// </summary>
        private async Task LoadDeviceFromDB()
        {
            await Task.Delay(500);

            List<RibbonStrippers> rips = ValviRa.Database.GetRibbonStrippers(Type);

            if (rips != null && rips.Count > 0)
            {
                foreach (RibbonStrippers rip in rips)
                {
                    TopItemsModel item = null;

                    // For a Type other than RS, FS or CT, item stays null and the first use of
                    // item.Address throws.
                    if (Type == Constants.DeviceType.RS)
                    {
                        item = new RsItemModel(rip);
                    }
                    else if (Type == Constants.DeviceType.FS)
                    {
                        item = new FsItemModel(rip);
                    }
                    else if (Type == Constants.DeviceType.CT)
                        item = new CtItemModel(rip);


                    bool isExisten = false;

                    foreach (TopItemsModel existItem in ListItem)
                    {
                        DependencyService.Get<INativeApp>().WriteLog("DevA9", "DB " + item.Address + " List " + existItem.Address);
                        if (existItem.Address == item.Address)
                        {
                            isExisten = true;

                            // For a live device the fresh Bluetooth info replaces the row's data;
                            // for an idle device the row is reapplied.
                            if (existItem.ConnectionState == BLEState.Connected || existItem.ConnectionState == BLEState.Discovered)
                            {
                                RibbonModel model = Bluetooth.GetDeviceInfo(item.Address);
                                existItem.SetRibbonModel(model);
                                existItem.UpdateData(false);
                            }
                            else
                            {
                                existItem.SetRibbonDB(rip);
                            }
                            break;
                        }
                    }

                    // Chua co trong List
                    if (!isExisten)
                    {
                        item.Index = Constants.ItemOrder.ExistOnDB;
                        item.ConnectListener = this;

                        if (Type == Constants.DeviceType.RS)
                            ((RsItemModel)item).UpdateInformation = _updateInformation;
                        // Removing before adding keeps the handler attached exactly once, even if
                        // this item was wired before.
                        item.DidItemProperyChanaged -= NotifyListItemChanged;
                        item.DidItemProperyChanaged += NotifyListItemChanged;
                        item.RemoveDevice = (obj) => RemoveDevice(obj);

                        RibbonModel model = Bluetooth.GetDeviceInfo(item.Address);
                        if (model != null) item.SetRibbonModel(model);

                        // An item whose device is already connected connects on the main thread;
                        // any other item is registered to receive that address's Bluetooth events.
                        if (Bluetooth.IsConnected(item.Address))
                        {
                            Device.BeginInvokeOnMainThread(() => { item.Connect(); });
                        }
                        else
                        {
                            Bluetooth.AddListener(item.Address, item);
                        }

                        DependencyService.Get<INativeApp>().WriteLog("DevA10", "DB Add " + item.Address);
                        item.AddTime = DateTime.Now;
                        ListItem.Add(item);
                        NotifyListItemChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Removes only the first item with a matching address and detaches its Bluetooth listener;
        /// the change notice is sent even when nothing matched.
        /// </summary>
        public void RemoveDevice(TopItemsModel item)
        {
            for (int i = 0; i < ListItem.Count; i++)
            {
                if (ListItem[i].Address == item.Address)
                {
                    Bluetooth.RemoveListener(item.Address, item);
                    ListItem.RemoveAt(i);
                    break;
                }
            }
            NotifyListItemChanged();
        }

        /// <summary>
        /// Posts to the main thread, so the handler runs later even when this is called from a scan
        /// or background thread.
        /// </summary>
        private void NotifyListItemChanged()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (DidItemListChange != null)
                {
                    DependencyService.Get<INativeApp>().WriteLog("DevBBLE", "TOPVIEW TAB MODEL DidItemListChange");
                    DidItemListChange();
                }
            });
        }

        /// <summary>
        /// LINQ orderby is stable, so items with equal Index keep their current order. The new
        /// collection replaces ListItem, which raises the ListItem notice before the list-change
        /// callback.
        /// </summary>
        private void SortItemList()
        {
            var sortedList = from entry in ListItem orderby entry.Index select entry;
            ObservableCollection<TopItemsModel> temp = new ObservableCollection<TopItemsModel>();
            foreach (TopItemsModel ent in sortedList)
            {
                temp.Add(ent);
            }
            ListItem = temp;
            NotifyListItemChanged();
        }

        private void NotifyItemPropertyChanged(TopItemsModel item, string propertyName)
        {
            NotifyListItemChanged();
        }

        #endregion

        #region Override function

        private ObservableCollection<TopItemsModel> _listItem;
        public ObservableCollection<TopItemsModel> ListItem
        {
            get { return _listItem; }
            set
            {
                _listItem = value;
                PushPropertyChanged("ListItem");
            }
        }

        public ICommand RsDetailClicked { set; get; }
        private void HandleRsDetailClicked()
        {
            MessagingCenter.Send(new NavigationMessage { }, eNavigationMessage.ShowRSIndividualPurposeMenu.ToString());
        }

        public ICommand HeatingConditionClicked { set; get; }
        private void HanldeHeatingConditionClicked()
        {
            MessagingCenter.Send(new NavigationMessage { }, eNavigationMessage.ShowCreateHeatingCondition.ToString());
        }

        public ICommand UpdateFirmwareClicked { set; get; }
        private void HanldeUpdateFirmwareClicked()
        {
            MessagingCenter.Send(new NavigationMessage { Parameter = this }, eNavigationMessage.ShowUpdateFirmware.ToString());
        }

        public ICommand TurtorialClicked { set; get; }
        private void HanldeTurtorialClicked()
        {
            MessagingCenter.Send(new NavigationMessage { }, eNavigationMessage.ShowRSTutorial.ToString());
        }

        public Command ItemClicked { set; get; }
        /// <summary>
        /// A missing database row connects directly with no menu. In update mode the serial-number
        /// screen opens, and Flag is true only for a Discovered device. Otherwise the device menu
        /// opens, and Flag is true for ExistOnDB or Connected items and for items still connecting.
        /// Both routes pass a callback that connects the item.
        /// </summary>
        private void HandleItemClicked(TopItemsModel obj)
        {
            // Dang la database fake
            if (obj.DeviceDB == null)
            {
                obj.Connect();
                return;
            }

            if (IsUpdateSerialNoMode)
            {
                bool isDiscovered = obj.ConnectionState == BLEState.Discovered ? true : false;

                MessagingCenter.Send(new NavigationMessage { Parameter = obj, CallBack = (arg) => { obj.Connect(); }, Flag = isDiscovered }, eNavigationMessage.ShowUpdateSerialNo.ToString());
            }
            else
            {
                bool isConnected = obj.Index == Constants.ItemOrder.ExistOnDB || obj.Index == Constants.ItemOrder.Connected
                    || obj.IsConnecting;
                MessagingCenter.Send(new NavigationMessage { Parameter = obj, CallBack = (arg) => { obj.Connect(); }, Flag = isConnected }, eNavigationMessage.ShowRSIndividualMenu.ToString());
            }

        }

        public Command ItemLongLicked { set; get; }
        /// <summary>
        /// Nickname editing is offered only outside update mode and only for a Discovered device;
        /// the dialog starts with the current nickname, and the update result is ignored.
        /// </summary>
        private void HandleItemLongLicked(TopItemsModel obj)
        {
            if (!IsUpdateSerialNoMode && obj.ConnectionState == BLEState.Discovered)
            {
                InputPopupViewModel nicknameDialog = InputPopupViewModel.CreateEditNicknameVM(eNavigationMessage.TopScreen, (bool isOk, string nickname) =>
                {
                    if (isOk)
                    {
                        ExecuteUpdateNickname(nickname, obj, (bool res) => { });
                    }
                });
                nicknameDialog.InputText = obj != null ? obj.NickName : string.Empty;
                MessagingCenter.Send(new NavigationMessage { Parameter = nicknameDialog }, eNavigationMessage.EditDeviceNickname.ToString());
            }
        }
        #endregion

        #region Delegate
        /// <summary>
        /// Scan callback. It finds an item by address, or builds one for this tab's type, and
        /// otherwise refreshes the existing item's data and last-seen time. Then it branches on
        /// pairing. Paired and bonded items connect. Paired but unbonded items are unpaired and are
        /// not listed. Unpaired, unbonded items are listed if new and raised to the CanConnect
        /// rank. An unpaired item that is bonded is left as is.
        /// </summary>
        public void DetectedBLEDevice(RibbonModel device)
        {
            TopItemsModel item = null;
            foreach (var col in ListItem)
            {
                if (col.Address == device.Address)
                {
                    item = col;
                    break;
                }
            }
            if (item == null)
            {
                // A Type outside the three cases leaves item null, and the next line throws.
                switch (Type)
                {
                    case Constants.DeviceType.RS:
                        item = new RsItemModel(device);
                        break;
                    case Constants.DeviceType.FS:
                        item = new FsItemModel(device);
                        break;
                    case Constants.DeviceType.CT:
                        item = new CtItemModel(device);
                        break;
                }
                item.ConnectListener = this;
            }
            else
            {
                item.SetRibbonModel(device);
                item.AddTime = DateTime.Now;
				DependencyService.Get<INativeApp>().WriteLog("DevA_BLE", "Scan detected " + item.Address);
			}

            bool isPair = Bluetooth.IsAlreadyPaired(device);
			DependencyService.Get<INativeApp>().WriteLog("DevA_BLE", "Scan detected " + item.Address + " is bonded="+item.IsBonded + " is pair" + isPair);
			if (isPair)
            {
                if (item.IsBonded)
                {
                    item.Connect();
                }
                else
                {
                    item.UnpairTask(device);
                }
            } else
            {
                if (!item.IsBonded)
                {
                    // A newly found item (Index None) is added to the list, with the same wiring
                    // that LoadDeviceFromDB applies.
                    if (item.Index == Constants.ItemOrder.None)
                    {
                        if (Type == Constants.DeviceType.RS)
                            ((RsItemModel)item).UpdateInformation = _updateInformation;
                        item.DidItemProperyChanaged -= NotifyListItemChanged;
                        item.DidItemProperyChanaged += NotifyListItemChanged;
                        item.RemoveDevice = (obj) => RemoveDevice(obj);

                        Bluetooth.AddListener(item.Address, item);
                        item.AddTime = DateTime.Now;
                        ListItem.Add(item);
                        NotifyListItemChanged();
                    }
                    // Re-sorts only when the rank changes, so repeated advertisements from a known
                    // device do not rebuild the list.
                    if (item.Index != Constants.ItemOrder.CanConnect)
                    {
                        item.Index = Constants.ItemOrder.CanConnect;
                        SortItemList();
                    }
                }
            }
           
        }

        /// <summary>
        /// Called by the scanner; the message's callback opens the device's location settings.
        /// </summary>
        public void ShowRequireLocation()
        {
            MessagingCenter.Send(new NavigationMessage { CallBack = (obj) => { DependencyService.Get<INativeApp>().OpenLocationService(); } }, eNavigationMessage.RequireLocation.ToString());
        }

        public void HideRequireLocation()
        {
            MessagingCenter.Send(new NavigationMessage(), eNavigationMessage.UnRequireLocation.ToString());
        }

        /// <summary>
        /// Called before an item connects: it stops scanning and clears the gate, so pending timers
        /// do not restart the scan during the connection; the next ViewAppearing starts it again.
        /// </summary>
        public void BeforeConnection()
        {
            ScanBle(false);
            _isActiveScan = false;
        }

        /// <summary>
        /// A model not yet in the list is added only when it is connected or being unpaired and its
        /// Index is already Connected. It is wired like the other items so its changes refresh the
        /// list. The list is re-sorted on every call, including when nothing was added.
        /// </summary>
        public void ConnectionStateChange(bool isConnected, TopItemsModel model, bool isUnpair = false)
        {
            bool isExist = false;

            for (int i = 0; i < ListItem.Count; i++)
            {
                if (ListItem[i].Address.Equals(model.Address))
                {
                    isExist = true;
                    break;
                }
            }

            if ((isConnected || isUnpair) && model.Index == Constants.ItemOrder.Connected && !isExist)
            {
                if (model is RsItemModel)
                {
                    ((RsItemModel)model).UpdateInformation = _updateInformation;
                }
                model.DidItemProperyChanaged -= NotifyListItemChanged;
                model.DidItemProperyChanaged += NotifyListItemChanged;
                model.RemoveDevice = (obj) => RemoveDevice(obj);

                DependencyService.Get<INativeApp>().WriteLog("DevA10", "Check connection Add " + model.Address);
                model.AddTime = DateTime.Now;
                ListItem.Add(model);
                NotifyListItemChanged();
            }
            SortItemList();
        }
        #endregion

        /// <summary>
        /// Lets the view refresh both the tab texts and the item rows after a language switch;
        /// callbacks that are not set are skipped.
        /// </summary>
        public override void UpdateUILanguage()
        {
            base.UpdateUILanguage();
            if (DidLanguageChange != null)
                DidLanguageChange(this);

            if (DidItemListChange != null)
                DidItemListChange();
        }
    }
}
