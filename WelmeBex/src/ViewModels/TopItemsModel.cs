/*
 * Base for one row in a device list. Each row holds bindable fields that raise change notices
 * through PushPropertyChanged, filled from a live BLE RibbonModel by SetRibbonModel or from a
 * stored RibbonStrippers record by SetRibbonDB; whichever runs last wins for the fields both set.
 * Connect, UpdateData, IsExistOnDB, SaveDeviceInfo and OnDeleteDevice do nothing here and are
 * meant for subclasses to override. Setting Index to Connected selects the item, and Selected
 * together with ShowOperationStatusOnSelected decides ShowOperationStatus, so the order in which
 * these are set changes what is shown. An owning screen hears about connection attempts through
 * the nested IBleConnectListener.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using WelmeBex.Bluetooth;
using WelmeBex.Models;
using WelmeBex.Utils;
using static WelmeBex.Utils.Constants;
using WelmeBex.ViewModels.Base;
using Xamarin.Forms;

namespace WelmeBex.ViewModels
{
    /// <summary>
    /// Base for one device row: it mirrors the live BLE data and the stored record, and shows
    /// connection, selection and operation status.
    /// </summary>
    public abstract class TopItemsModel : BaseViewModel, IConnectListener
    {
        /// <summary>
        /// Implemented by the owning screen; the restore screen stops scanning in BeforeConnection,
        /// and in ConnectionStateChange adds a not-yet-listed item and then re-sorts its list.
        /// </summary>
        public interface IBleConnectListener
        {
            void BeforeConnection();

            /// <summary>
            /// The restore screen adds the model when either flag is true and Index is still the
            /// default value.
            /// </summary>
            void ConnectionStateChange(bool isConnected, TopItemsModel model, bool isUnpair = false);
        }

        /// <summary>
        /// Public delegate fields for owners to assign; the constructor gives values only to
        /// ConnectBLClickCallBack and DeleteDevice, so the others stay null until set from outside.
        /// </summary>
        public System.Action DidItemProperyChanaged;
        public System.Action DidconenctionStateChanged;
        public System.Action<TopItemsModel> RemoveDevice;
        public System.Action<TopItemsModel> ConnectBLClickCallBack;
        public ICommand ConnectSelected { get; set; }
        public System.Action DeleteDevice;
        /// <summary>
        /// A plain field, so changing it raises no change notice.
        /// </summary>
        public bool DelIconIsShowing = false;
        public System.Action<TopItemsModel, int, int, WelmeBex.Models.RibbonStripperLogs> DidCharacteristicChanged;
        public System.Action<TopItemsModel, int, int, int, FusionSplicerLog> DidCharacteristicChangedFS;
        public System.Action<TopItemsModel, int, int, int, int, int, CleaverLog> DidCharacteristicChangedCT;

        /// <summary>
        /// The restore screen stamps this when it adds an item and on each scan hit, then drops or
        /// regroups nearby items whose stamp is older than its advertise timeout.
        /// </summary>
        public DateTime AddTime;
        /// <summary>
        /// Filled lazily by the Bluetooth property.
        /// </summary>
        protected WelmeBex.Bluetooth.IBluetoothLE _bluetoothLE;
        /// <summary>
        /// Null until SetRibbonModel runs; GetRibbonModel then returns null, and the restore screen
        /// skips such items.
        /// </summary>
        protected RibbonModel _deviceInfo;
        protected RibbonStrippers _deviceDB;
        /// <summary>
        /// A new item counts as disconnected until a subclass or owner changes this.
        /// </summary>
        private BLEState _connectionState = BLEState.Disconnected;
        private string _nickName;
        private int _batteryLevel;
        private string _modelName;
        private string _address;
        private string _macAddress;
        private string _serialNo;
        private string _version;
        private bool _versionVisible;
        private bool _isConnecting;
        private bool _isValidVersion;
        /// <summary>
        /// The default ItemOrder value marks an item that is not in a list yet; owners test for it
        /// before adding.
        /// </summary>
        private ItemOrder _index;
        private bool _showOperationStatusOnSelected;
        private bool _isSelected;
        private bool _isBonded;
        private string _serviceClassUUID;
        private bool _operationSuccess;
        private bool _showOperationStatus;
        private UpdateFirmwareProgress _updateFirmwareProgress;
        private int _batteryWarningThreshold;
        /// <summary>
        /// Both connect paths pass true for userClick, while automatic reconnects elsewhere pass
        /// false.
        /// </summary>
        public TopItemsModel() : base()
        {
            // Both the command and the click callback count as a user click for Connect.
            ConnectSelected = new Command(obj => Connect(true));
            ConnectBLClickCallBack = (TopItemsModel obj) =>
            {
                Connect(true);
            };
            DeleteDevice = () =>
            {
                // OnDeleteDevice is empty here, so a delete has an effect only in subclasses that
                // override it.
                if (IsEventValid())
                {
                    OnDeleteDevice();
                }
            };
        }
        /// <summary>
        /// The service is looked up once and then reused; while the field is still null, each read
        /// looks it up again.
        /// </summary>
        public IBluetoothLE Bluetooth
        {
            get
            {
                if (_bluetoothLE == null)
                {
                    _bluetoothLE = DependencyService.Get<IBluetoothLE>();
                }
                return _bluetoothLE;
            }
        }
        /// <summary>
        /// Live data overwrites the shown name, address, serial and bond state, and the model is
        /// kept for later BLE commands.
        /// </summary>
        public void SetRibbonModel(RibbonModel device){
            // The device must not be null, since its properties are read straight away.
            _deviceInfo = device;
            ModelName = device.ModelName;
            Address = device.Address;
            SerialNo = device.SerialNumber;
            NickName = device.DeviceNickName;
            IsBonded = device.IsBonded;
        }
        /// <summary>
        /// The stored record overwrites the same shown fields and also gives the MAC address.
        /// </summary>
        public void SetRibbonDB(RibbonStrippers device){
            // Only the stored record supplies MacAddress; SetRibbonModel leaves it untouched.
            _deviceDB = device;
            Address = _deviceDB.Address;
            MacAddress = _deviceDB.MacAddress;
            ModelName = _deviceDB.ModelName;
            SerialNo = _deviceDB.SerialNo;
            NickName = _deviceDB.NickName;
        }
        public RibbonStrippers DeviceDB{
            get{
                if(_deviceDB == null){
                    // The stored record is loaded by address the first time it is needed, and only
                    // when nothing was set before.
                    _deviceDB = ValviRa.Database.GetRibbonStripper(Address);
                }
                return _deviceDB;
            }
        }
        /// <summary>
        /// Gives back the object last passed to SetRibbonModel, or null if it was never called.
        /// </summary>
        public RibbonModel GetRibbonModel()
        {
            return _deviceInfo;
        }
        public IBleConnectListener ConnectListener { get; set; }
        public virtual void OnDeleteDevice()
        {
        }

		/// <summary>
		/// Empty here; the restore screen calls it with false after it has reread a device's
		/// details.
		/// </summary>
		public virtual void UpdateData(bool isReset)
		{
		}
        /// <summary>
        /// The base answer is false, so an item that does not override it counts as not stored, and
        /// the restore screen removes it once it times out.
        /// </summary>
        public virtual bool IsExistOnDB(){
            return false;
        }

        public virtual void Connect(bool userClick = false)
        {
        }
        /// <summary>
        /// Empty here; the restore screen calls it after UpdateData to store the reread details.
        /// </summary>
        public virtual void SaveDeviceInfo(){}
        public BLEState ConnectionState
        {
            get
            {
                return _connectionState;
            }
            set
            {
                // Raises the notice even when the value has not changed.
                _connectionState = value;
                PushPropertyChanged("ConnectionState");
            }
        }
        /// <summary>
        /// The restore screen's scan handler passes delay false and does not await the returned
        /// task.
        /// </summary>
        public async Task UnpairTask(RibbonModel device, bool delay = true)
        {
            if (delay)
            {
                // The optional 500 ms wait comes before the unpair.
                await Task.Delay(500);
            }
            Bluetooth.UnPair(device, false);
        }
        /// <summary>
        /// Passes straight to the base; every property in this class raises its notice through this
        /// call.
        /// </summary>
        public override void PushPropertyChanged(string propertyName)
        {
            base.PushPropertyChanged(propertyName);
        }

        /// <summary>
        /// This IConnectListener callback does nothing in this class.
        /// </summary>
        public void ConnectStateChange(RibbonModel device, BLEState result)
        {
        }

        #region Bindable properties
        /// <summary>
        /// This setter and the other plain string setters raise a notice on every set, even when
        /// the value is unchanged.
        /// </summary>
        public string NickName
        {
            get
            {
                return _nickName;
            }
            set
            {
                _nickName = value;
                PushPropertyChanged("NickName");
            }
        }
        public int BatteryLevel
        {
            get
            {
                return _batteryLevel;
            }
            set
            {
                _batteryLevel = value;
                PushPropertyChanged("BatteryLevel");
            }
        }
        public string ModelName
        {
            get
            {
                return _modelName;
            }
            set
            {
                _modelName = value;
                PushPropertyChanged("ModelName");
            }
        }
        public string Address
        {
            get
            {
                return _address;
            }
            set
            {
                _address = value;
                PushPropertyChanged("Address");
            }
        }
        public string MacAddress
        {
            get
            {
                return _macAddress;
            }
            set
            {
                _macAddress = value;
                PushPropertyChanged("MacAddress");
            }
        }
        public string SerialNo
        {
            get
            {
                return _serialNo;
            }
            set
            {
                _serialNo = value;
                PushPropertyChanged("SerialNo");
            }
        }
        public string Version
        {
            get
            {
                return _version;
            }
            set
            {
                _version = value;
                PushPropertyChanged("Version");
            }
        }
        public bool IsVisibleVersion
        {
            get
            {
                return _versionVisible;
            }
            set
            {
                // This setter and the other guarded ones raise a notice only when the value
                // actually changes.
                if (_versionVisible != value)
                {
                    _versionVisible = value;
                    PushPropertyChanged("IsVisibleVersion");
                }
            }
        }
        public bool IsConnecting
        {
            get
            {
                return _isConnecting;
            }
            set
            {
                // The restore screen's timeout sweep skips items while this is true.
                if (_isConnecting != value)
                {
                    _isConnecting = value;
                    PushPropertyChanged("IsConnecting");
                }
            }
        }
        public bool IsValidVersion
        {
            get
            {
                return _isValidVersion;
            }
            set
            {
                if (_isValidVersion != value)
                {
                    _isValidVersion = value;
                    PushPropertyChanged("IsValidVersion");
                }
            }
        }

        public ItemOrder Index
        {
            get
            {
                return _index;
            }
            set
            {
                // Because of this guard, setting Connected again on an item that is already
                // connected does not reselect it; a user's deselection lasts until Index moves
                // away from Connected and back.
                if (_index != value)
                {
                    _index = value;
                    PushPropertyChanged("Index");
                    // Becoming connected selects the device, so every connected device is selected
                    // for restore by default.
                    if(_index == ItemOrder.Connected){
                        Selected = true;
                    }
                }
            }
        }
        /// <summary>
        /// The restore callback sets this to true before it writes ShowOperationStatus itself, and
        /// the screen clears it when it disappears.
        /// </summary>
        public bool ShowOperationStatusOnSelected{
            get{
                return _showOperationStatusOnSelected;
            }
            set{
                // Raises no change notice; it only affects ShowOperationStatus the next time
                // Selected is set.
                _showOperationStatusOnSelected = value;
            }
        }
        public bool Selected{
            get{
                return _isSelected;
            }
            set{
                // Example: Selected true with the flag false gives ShowOperationStatus false; once
                // the flag is true, reselecting shows the result again.
                _isSelected = value;
                PushPropertyChanged("Selected");
                // Status shows only when the item is selected and the flag is on, so deselecting
                // hides a restore result.
                ShowOperationStatus = Selected && ShowOperationStatusOnSelected;
            }
        }
        /// <summary>
        /// The restore screen's scan handler connects a paired device when this is true and unpairs
        /// it when it is false.
        /// </summary>
        public bool IsBonded{
            get{
                return _isBonded;
            }
            set{
                _isBonded = value;
                PushPropertyChanged("IsBonded");
            }
        }
        public string ServiceClassUUID{
            get{
                return _serviceClassUUID;
            }
            set{
                _serviceClassUUID = value;
                PushPropertyChanged("ServiceClassUUID");
            }
        }
        /// <summary>
        /// The restore screen sets this from whether the reply status was Success.
        /// </summary>
        public bool OperationSuccess{
            get{
                return _operationSuccess;
            }
            set{
                _operationSuccess = value;
                PushPropertyChanged("OperationSuccess");
            }
        }
        /// <summary>
        /// Written directly by the restore callback, or worked out again each time Selected is set.
        /// </summary>
        public bool ShowOperationStatus{
            get{
                return _showOperationStatus;
            }
            set{
                _showOperationStatus = value;
                PushPropertyChanged("ShowOperationStatus");
            }
        }
        /// <summary>
        /// Raises no change notice, so bindings do not see updates to it.
        /// </summary>
        public UpdateFirmwareProgress UpdateFirmwareState{
            get{
                return _updateFirmwareProgress;
            }
            set{
                _updateFirmwareProgress = value;
            }
        }
        public int BatteryWarningThreshold
        {
            get
            {
                return _batteryWarningThreshold;
            }
            set
            {
                if (value != _batteryWarningThreshold)
                {
                    _batteryWarningThreshold = value;
                    PushPropertyChanged("BatteryWarningThreshold");
                }
            }
        }
        #endregion

    }
}
