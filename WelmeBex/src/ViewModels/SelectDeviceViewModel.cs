/*
 * Builds the device selection list by merging devices stored in the database with devices found by
 * Bluetooth LE scanning, and keeps the list ordered by each item's Index. Scanning starts when a
 * SelectDeviceAppearing message arrives and stops on SelectDeviceDisappearing. While active, it
 * runs for SCAN_TIME, stops, and starts again after SCAN_REPEAT, with each delayed step first
 * checking IsScanDelayCurrent. The class receives each scan result in DetectedBLEDevice and, as
 * every item's ConnectListener, receives BeforeConnection and ConnectionStateChange. Every reorder
 * replaces Devices with a new collection, and selecting a connected or discovered device leads to
 * the heating conditions screen.
 */
using WelmeBex.Bluetooth;
using WelmeBex.Csv;
using WelmeBex.Localize;
using WelmeBex.Localize.Resource;
using WelmeBex.Models;
using WelmeBex.Utils;
using static WelmeBex.Utils.Constants;
using WelmeBex.ViewModels.Base;
using WelmeBex.ViewModels.LanguagesModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace WelmeBex.ViewModels
{
    /// <summary>
    /// Serves both as the scan listener passed to StartLeScan and as the connect listener assigned
    /// to each item model.
    /// </summary>
    public class SelectDeviceViewModel : ScreenViewModel, IBleListener, TopItemsModel.IBleConnectListener
    {
        #region Variable

        SelectDeviceTextViewModel _language = new SelectDeviceTextViewModel();

        private UpdateInformation _updateInformation;
        ObservableCollection<TopItemsModel> _devices = new ObservableCollection<TopItemsModel>();

        /// <summary>
        /// Chooses between RsItemModel and CtItemModel and is passed to the scan and the database
        /// query; SetDeviceType changes it, otherwise it keeps the enum's default value.
        /// </summary>
        private DeviceType _deviceType;

        /// <summary>
        /// When set, selecting a Discovered device writes its heat settings before navigating; when
        /// null, selection navigates directly.
        /// </summary>
        public HeatConditions HeatCondition { get; set; }
        #endregion

        #region Constructor
        public SelectDeviceViewModel()
        {
            // LoadUpdateInformation runs synchronously first, so _updateInformation is ready for
            // the items that LoadDeviceFromDB creates after its 500 ms wait; that load is not
            // awaited.
            LoadUpdateInformation();
            LoadDeviceFromDB();

            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.SelectDeviceAppearing.ToString(), msg =>
            {
                // The flag must be set before ScanBle, which returns early while _isActiveScan is
                // false; NewScanGeneration is called before scanning restarts.
                _isActiveScan = true;
                NewScanGeneration();
                ScanBle(true);
            });


            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.SelectDeviceDisappearing.ToString(), msg =>
            {
                // The scan is stopped before the flag is cleared, because ScanBle(false) does
                // nothing once _isActiveScan is false.
                ScanBle(false);
                _isActiveScan = false;
            });
    }
    #endregion

    #region Implement Base Class

    public override int GCGenerator { get { return 5; } }

        /// <summary>
        /// Drops both message subscriptions, removes each item's Bluetooth listener, then sets
        /// Devices to null; UpdateDeviceState checks for that null.
        /// </summary>
        public void UnSubscribe()
        {
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.SelectDeviceAppearing.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.SelectDeviceDisappearing.ToString());
            if (this.Devices != null)
            {
                for (int i = 0; i < Devices.Count; i++)
                {
                    Bluetooth.RemoveListener(this.Devices[i].Address, this.Devices[i]);
                }
                this.Devices = null;
            }
        }

        public override string BackButtonTitle
        {
            get { return AppResources.RS; }
        }

        IBluetoothLE Bluetooth = DependencyService.Get<IBluetoothLE>();
        bool _isActiveScan = true;
        /// <summary>
        /// Does nothing while inactive. Starting prunes stale items, starts the scan for
        /// _deviceType, and schedules the automatic stop after SCAN_TIME.
        /// </summary>
        async void ScanBle(bool isEnable)
        {
            if(!_isActiveScan)
            {
                return;
            }

            if (isEnable)
            {
                UpdateDeviceState();
                Bluetooth.StartLeScan(this, _deviceType);
                AutoStopScan(Constants.SCAN_TIME);
            }
            else
            {
                Bluetooth.StopLeScan(this, _deviceType);
            }
        }

        /// <summary>
        /// Walks backward so that RemoveAt does not shift unvisited items. Only CanConnect items
        /// that are not connecting are checked. If one was last seen more than ADVERTISE_TIMEOUT
        /// seconds ago, it is demoted to ExistOnDB when stored in the database; otherwise its
        /// listener is removed and it leaves the list. Math.Abs makes a future AddTime count by its
        /// distance too.
        /// </summary>
        void UpdateDeviceState()
        {
            if (Devices == null)
            {
                return;
            }

            lock (Devices)
            {
                for (int i = Devices.Count() - 1; i >= 0; i--)
                {
                    if (Devices[i].Index == ItemOrder.CanConnect)
                    {
                        if (Devices[i].IsConnecting)
                        {
                            continue;
                        }

                        if (Math.Abs((DateTime.Now - Devices[i].AddTime).TotalSeconds) > Constants.ADVERTISE_TIMEOUT)
                        {

                            if (Devices[i].IsExistOnDB())
                            {

                                Devices[i].Index = ItemOrder.ExistOnDB;
                            }
                            else
                            {

                                Bluetooth.RemoveListener(Devices[i].Address, Devices[i]);
                                Devices.RemoveAt(i);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// AutoStopScan and AutoStartScan form a loop, since ScanBle(true) schedules AutoStopScan
        /// again. The loop ends when a delay is no longer current or _isActiveScan is false,
        /// because ScanBle(true) then returns before scheduling.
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
        public async void AutoStartScan(int ms)
        {
            if (!await IsScanDelayCurrent(ms))
            {
                return;
            }
            ScanBle(true);
        }

        public void SetDeviceType(DeviceType deviceType)
        {
            _deviceType = deviceType;
        }

        /// <summary>
        /// If a scan already added an item with the same address, that item only takes the database
        /// record. Otherwise a new ExistOnDB item is built with its listener, update information
        /// and cached RibbonModel. If Bluetooth reports it connected, it connects on the main
        /// thread without a user click. The list is sorted once at the end, and only when rows were
        /// returned.
        /// </summary>
        private async System.Threading.Tasks.Task LoadDeviceFromDB()
        {
            await System.Threading.Tasks.Task.Delay(500);
            
            List<RibbonStrippers> data = ValviRa.Database.GetRibbonStrippers(_deviceType);
            if (data != null && data.Count > 0)
            {
                foreach (var item in data)
                {
                    TopItemsModel m = null;

                    if(_deviceType == DeviceType.RS)
                    {
                        m = new RsItemModel(item);
                    }
                    else
                    {
                        m = new CtItemModel(item);
                    }
                    

                    bool isExist = false;
                    foreach (TopItemsModel incomingData in Devices)
                    {
                        if(incomingData.Address== m.Address)
                        {
                            isExist = true;
                            incomingData.SetRibbonDB(item);
                            break;

                        }
                    }
                    if (!isExist)
                    {
                        m.Index = ItemOrder.ExistOnDB;
                        m.ConnectListener = this;
                        // The cast follows _deviceType, which matches the subclass created above.
                        if(_deviceType == DeviceType.RS)
                        {
                            (m as RsItemModel).UpdateInformation = _updateInformation;
                        }
                        else
                        {
                            (m as CtItemModel).UpdateInformation = _updateInformation;
                        }

                        RibbonModel ribbon = Bluetooth.GetDeviceInfo(m.Address);

                        if(ribbon!= null)
                        {
                            m.SetRibbonModel(ribbon);
                        }

                        if (Bluetooth.IsConnected(m.Address))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                m.Connect(userClick: false);
                            });

                        }

                        m.AddTime = DateTime.Now;
                        Devices.Add(m);
                    }
                }
                SortItemList();
            }
        }

            /// <summary>
            /// The XML is read only when the file exists; otherwise _updateInformation stays null
            /// and items receive null.
            /// </summary>
            private void LoadUpdateInformation()
            {
                if(DependencyService.Get<IFileIO>().IsFileExisted("Firmware/RS", "UpdateInformation.xml"))
                {
                _updateInformation = (UpdateInformation)XmlParser.ReadXML(typeof(UpdateInformation), "Firmware/RS", "UpdateInformation.xml");
                }
            }
            public override void HandleEvents()
            {
                base.HandleEvents();
                // Only Connected or Discovered devices react. With a HeatCondition, a Discovered
                // device goes through UpdateDevice and a Connected one navigates directly; without
                // one, both navigate directly.
                ItemSelected = new Command((obj) =>
                {
                    if (IsEventValid())
                    {
                        TopItemsModel deviceSelected = obj as TopItemsModel;
                        if (deviceSelected.ConnectionState == BLEState.Connected || deviceSelected.ConnectionState == BLEState.Discovered)
                        {
                            if (HeatCondition != null)
                            {
                                if (deviceSelected.ConnectionState == BLEState.Discovered)
                                {
                                    UpdateDevice(deviceSelected);
                                }
                                else // Connected
                                {
                                    NavigationMessage msg = new NavigationMessage();
                                    msg.Parameter = deviceSelected;
                                    MessagingCenter.Send(msg, eNavigationMessage.ShowHeatingConditionsOptimizationScreen.ToString());
                                }
                            }
                            else
                            {
                                NavigationMessage msg = new NavigationMessage();
                                msg.Parameter = deviceSelected;
                                MessagingCenter.Send(msg, eNavigationMessage.ShowHeatingConditionsOptimizationScreen.ToString());
                            }
                        }
                    }
                });
            }

            /// <summary>
            /// Reads HeatCondition, so it must be set. HeatLevel 3 is written as 2, and
            /// RegularCompletionTime is written only after the level succeeds. Device info is saved
            /// only when both writes succeed, but every outcome ends on the heating conditions
            /// screen with this device.
            /// </summary>
            public void UpdateDevice(TopItemsModel deviceSelected)
            {
                RibbonModel ribbon = deviceSelected.GetRibbonModel();
                int level = (int)HeatCondition.HeatLevel - 1;
            RsCommandApi.ShareInstance.WriteHeatLevel(ribbon, level, (res) =>
                {
                    if (res.Status == BLEResponseStatus.Success)
                    {
                        RsCommandApi.ShareInstance.WriteRegularCompletionTime(ribbon, (int)HeatCondition.RegularCompletionTime, (res1) =>
                        {
                            if (res1.Status == BLEResponseStatus.Success)
                            {
                                deviceSelected.SaveDeviceInfo();
                            }

                            NavigationMessage msg = new NavigationMessage();
                            msg.Parameter = deviceSelected;
                            MessagingCenter.Send(msg, eNavigationMessage.ShowHeatingConditionsOptimizationScreen.ToString());
                        });
                    }
                    else
                    {
                        NavigationMessage msg = new NavigationMessage();
                        msg.Parameter = deviceSelected;
                        MessagingCenter.Send(msg, eNavigationMessage.ShowHeatingConditionsOptimizationScreen.ToString());
                    }
                });
            }

            #endregion

            #region IBleListener

            /// <summary>
            /// A device is matched by address; a new model is created when none matches and is not
            /// yet in Devices. A known one gets a fresh AddTime and the new RibbonModel.
            /// </summary>
            public void DetectedBLEDevice(RibbonModel device)
            {
                TopItemsModel foundDevice = null;
                foreach (var item in Devices)
                {
                    if (item.Address == device.Address)
                    {
                        foundDevice = item;
                        break;
                    }
                }
                if (foundDevice == null)
                {
                    if (_deviceType == DeviceType.RS)
                    {
                        foundDevice = new RsItemModel(device);
                    }
                    else
                    {
                        foundDevice = new CtItemModel(device);
                    }
                    foundDevice.ConnectListener = this;
                }
                else
                {
                    foundDevice.AddTime = DateTime.Now;
                    foundDevice.SetRibbonModel(device);
                }


                // For a device already paired at the OS level, bonded means connect and not bonded
                // means unpair with no delay. A bonded device that isn't paired is left unchanged
                // here.
                if (Bluetooth.IsAlreadyPaired(device))
                {
                    DependencyService.Get<INativeApp>().WriteLog("DatDT_BLE", "Scan detected " + foundDevice.Address + " is bonded=" + foundDevice.IsBonded);
                    // Paired at OS level and bonded in the app: connect. Paired but not bonded
                    // here: unpair it without the delay.
                    if (foundDevice.IsBonded) // Is bonded
                    {
                        foundDevice.Connect(userClick: false);
                    }
                    else // Is not bonded
                    {
                        foundDevice.UnpairTask(device, delay: false);
                    }
                }
                else
                {
                    if (!foundDevice.IsBonded)
                    {
                        // An item with Index None is added to Devices with update information and
                        // a fresh AddTime.
                        if (foundDevice.Index == ItemOrder.None)
                        {
                            if (_deviceType == DeviceType.RS)
                            {
                                (foundDevice as RsItemModel).UpdateInformation = _updateInformation;
                            }
                            else
                            {
                                (foundDevice as CtItemModel).UpdateInformation = _updateInformation;
                            }
                            foundDevice.AddTime = DateTime.Now;
                            Devices.Add(foundDevice);
                            SortItemList();
                        }

                        // A newly added item passes both checks: it is added and sorted, then
                        // promoted to CanConnect and sorted again.
                        if (foundDevice.Index != ItemOrder.CanConnect)
                        {
                            foundDevice.Index = ItemOrder.CanConnect;

                            SortItemList();
                        }
                    }
                }
            }

            #endregion

            #region Properties Binding

            public override BaseViewModel LanguageVM { get { return _language; } }

        public override eNavigationMessage ScreenKey { get { return eNavigationMessage.DeviceSelection; } }
        /// <summary>
        /// The setter raises PropertyChanged on every assignment, which SortItemList relies on when
        /// it replaces the collection.
        /// </summary>
        public ObservableCollection<TopItemsModel> Devices { get { return _devices; } set { _devices = value; PushPropertyChanged("Devices"); } }

        bool _isUpdating;
        public bool IsUpdating { get { return _isUpdating; } set { _isUpdating = value; PushPropertyChanged("IsUpdating"); } }


        public void ShowRequireLocation()
        {
            
        }

        public void HideRequireLocation()
        {
           
        }
        #endregion

        #region Commands

        public ICommand UpdateClick { get; set; }

            public ICommand ItemSelected { get; set; }
            #endregion

            #region TopItemsModel.IBleConnectListener
            /// <summary>
            /// Stops scanning before a connection attempt, through ScanBle, so only while scanning
            /// is active.
            /// </summary>
            public void BeforeConnection()
            {
                ScanBle(false);
            }

            /// <summary>
            /// A model with Index None joins the list only when it connected or was unpaired; the
            /// list is resorted in every case.
            /// </summary>
            public void ConnectionStateChange(bool isConnected, TopItemsModel model, bool isUnpair = false)
            {
                if ((isConnected || isUnpair) && model.Index == ItemOrder.None)
                {
                    if (model is RsItemModel)
                    {
                        (model as RsItemModel).UpdateInformation = _updateInformation;
                    }
                    else if (model is CtItemModel)
                    {
                        (model as CtItemModel).UpdateInformation = _updateInformation;
                    }
                    model.AddTime = DateTime.Now;
                    Devices.Add(model);
                }

                SortItemList();
            }
            #endregion


            /// <summary>
            /// LINQ orderby is a stable sort, so items with equal Index keep their relative order;
            /// the result is copied into a new collection assigned to Devices.
            /// </summary>
            void SortItemList()
            {
                var sortedDevices = from item in Devices
                                    orderby item.Index
                                    select item;
                ObservableCollection<TopItemsModel> newDevices = new ObservableCollection<TopItemsModel>();
                foreach (var item in sortedDevices)
                {
                    newDevices.Add(item);
                }
                Devices = newDevices;
            }

            /// <summary>
            /// Removes each current item's Bluetooth listener after the base class unsubscribes,
            /// iterating Devices as it stands.
            /// </summary>
            public override void UnSubscribeToMessages()
            {
                base.UnSubscribeToMessages();
                for (int i = 0; i < Devices.Count; i++)
                {
                    Bluetooth.RemoveListener(this.Devices[i].Address, this.Devices[i]);
                }
            }
        }
    }
