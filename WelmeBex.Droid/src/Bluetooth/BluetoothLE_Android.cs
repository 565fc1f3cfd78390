/*
 * Implements the app's IBluetoothLE service on Android and registers it with the Xamarin.Forms
 * DependencyService. It scans for LE advertisements, bonds and unbonds devices, connects over
 * GATT, and carries characteristic reads, writes and notifications. Scan results go from the
 * Android scan callbacks into ScanResultHandle, which decodes the advertisement and passes a
 * RibbonModel to the IBleListener objects registered for the scanned type. Pair either connects at
 * once or starts bonding, and the bond-state receiver then calls ConnectToDevice; each connection
 * gets a GattCallback that discovers services, reads every readable characteristic, subscribes to
 * selected notifications and reports Discovered after the last descriptor write. The outer class
 * keeps per-address dictionaries of GATT objects, callbacks, devices and connect listeners, and
 * shares its connection-state dictionary with each GattCallback so GetConnectionState can answer
 * from the state the callbacks last recorded.
 */
using System;
using Android.Bluetooth;
using WelmeBex.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Java.Util;
using Android.App;
using Android.Bluetooth.LE;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WelmeBex.Utils;
using static WelmeBex.Droid.Utils.NativeApp_Android;
using WelmeBex.Droid.Utils;
using Xamarin.Forms;
using Application = Android.App.Application;

[assembly: Dependency(typeof(WelmeBex.Droid.Bluetooth.BluetoothLE_Android))]

namespace WelmeBex.Droid.Bluetooth
{
    public class BluetoothLE_Android : Java.Lang.Object, IBluetoothLE, BluetoothAdapter.ILeScanCallback
    {
        /// <summary>
        /// Scan listeners keyed by DeviceType.ToString(). DeviceDetectedCallback reads only the
        /// list for the type in _deviceType, so a listener hears only scans of the type it was
        /// added for.
        /// </summary>
        private Dictionary<string, List<IBleListener>> _bleListeners = new Dictionary<string, List<IBleListener>>();

        private BluetoothAdapter _bluetoothAdapter;
        private BluetoothLeScanner _leScanner;
        private ScanSettings _scannerSetting;

        /// <summary>
        /// AddGattIntoCache fills _gatts and _gattCallbacks together and RemoveGattFromCache
        /// empties them together. Several methods check only _gatts and then index _gattCallbacks,
        /// so the two must keep the same keys.
        /// </summary>
        private Dictionary<string, BluetoothGatt> _gatts = new Dictionary<string, BluetoothGatt>();
        private Dictionary<string, GattCallback> _gattCallbacks = new Dictionary<string, GattCallback>();
        /// <summary>
        /// The same dictionary instance is handed to every GattCallback, which writes the latest
        /// ProfileState for its address. GetConnectionState reads this before asking the system, so
        /// a recorded state wins over the live one.
        /// </summary>
        private Dictionary<string, ProfileState> _connectionStates = new Dictionary<string, ProfileState>();
        /// <summary>
        /// Filled by Pair, which keeps an existing entry, and by UpdateDeviceInfo, which replaces
        /// it. HandleBondState ignores bond broadcasts for addresses that are not in here.
        /// </summary>
        private Dictionary<string, RibbonModel> _devices = new Dictionary<string, RibbonModel>();
        /// <summary>
        /// Connect listeners per address, added by AddListener. Pair and HandleBondState pass the
        /// list to ConnectToDevice, and the UnPair paths index it directly, so the address must
        /// already have an entry.
        /// </summary>
        private Dictionary<string, List<IConnectListener>> _listeners = new Dictionary<string, List<IConnectListener>>();

        /// <summary>
        /// Created and registered with the application context once, by the first RegisterHandle
        /// call.
        /// </summary>
        private BleReceiver _receiver;

        /// <summary>
        /// RS scans keep only advertisements whose parsed machine type is one of these exact
        /// strings.
        /// </summary>
        public static readonly List<string> MachineTypes = new List<string>() { "RS02", "RS03", "RS03-80" };

        private BluetoothAdapter BLAdapter
        {
            get
            {
                // When no adapter is available or Bluetooth is off, the Bluetooth settings
                // screen is opened for the user.
                if (_bluetoothAdapter == null || !_bluetoothAdapter.IsEnabled)
                {
                    // The adapter is read again from DefaultAdapter on each access while the
                    // cached one is null or disabled, so Bluetooth turned on later is picked up.
                    // On Android DefaultAdapter returns null when the device has no Bluetooth, and
                    // that null is passed to the caller.
                    _bluetoothAdapter = BluetoothAdapter.DefaultAdapter;
                    if (_bluetoothAdapter != null && !_bluetoothAdapter.IsEnabled)
                    {
                        System.Console.WriteLine("Bluetooth is not enable");
                        NativeApp_Android.OpenBluetoothSetting();
                    }
                }
                return _bluetoothAdapter;
            }
        }

        private BluetoothLeScanner LeScanner
        {
            get
            {
                // Built once on API 21 and later and left null below it. It reads
                // _bluetoothAdapter directly, so BLAdapter must have been read first; StartLeScan
                // and StopLeScan both do that before using it. The low-latency ScanSettings are
                // built in the same step, so _scannerSetting is set only after this first access.
                if (_leScanner == null && (int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.Lollipop)
                {
                    _leScanner = _bluetoothAdapter.BluetoothLeScanner;
                    ScanSettings.Builder builder = new ScanSettings.Builder();
                    builder.SetScanMode(ScanMode.LowLatency);
                    _scannerSetting = builder.Build();
                }
                return _leScanner;
            }
        }

        private LollipopScanCallback _lollipopScanCallback;
        private LollipopScanCallback LollipopScanCallback
        {
            get
            {
                // Created once and then reused, because StopScan has to get the same callback
                // instance that StartScan was given for the scan to stop.
                if (_lollipopScanCallback == null)
                {
                    _lollipopScanCallback = new LollipopScanCallback(ScanResultHandle);
                }
                return _lollipopScanCallback;
            }
        }

        public bool IsSupportedBLE()
        {
            return Application.Context.PackageManager
                .HasSystemFeature(PackageManager.FeatureBluetoothLe);
        }

        /// <summary>
        /// Results from the pre-Lollipop scan path. The device's advertised name and the raw scan
        /// record go to the same handler that the Lollipop callback uses.
        /// </summary>
        void BluetoothAdapter.ILeScanCallback.OnLeScan(BluetoothDevice device, int rssi, byte[] scanRecord)
        {
            ScanResultHandle(device, device.Name, scanRecord);
        }

        /// <summary>
        /// Set by StartLeScan and read by ScanResultHandle and DeviceDetectedCallback, so only one
        /// type is scanned for at a time. Starting a scan for another type also changes how results
        /// still arriving from an earlier scan are filtered.
        /// </summary>
        private Constants.DeviceType _deviceType;

        /// <summary>
        /// Decodes one advertisement. The local name gives the machine type and serial number, the
        /// type sets where a 29-byte block starts in adData, and the service UUID, bond flag and
        /// MAC address are taken from that block. Any mismatch returns without telling listeners.
        /// </summary>
        private void ScanResultHandle(BluetoothDevice device, string localName, byte[] adData)
        {
            string[] machineTypeAndSerialNo = null;
            // Every branch that does not return overwrites this starting value.
            int index = 22;

            switch (_deviceType)
            {
                case Constants.DeviceType.RS:
                    machineTypeAndSerialNo = BleUtil.ParseMachineTypeAndSerialNo(localName);
                    // The name must split into exactly two parts and the type must be in
                    // MachineTypes. Otherwise the advertisement is dropped.
                    if (machineTypeAndSerialNo.Length != 2 || !MachineTypes.Contains(machineTypeAndSerialNo[0]))
                    {
                        return;
                    }
                    // Offset of the 29-byte block. The machine type "RS03" gives 9 + 4 + 1 + 8 =
                    // 22, and "RS03-80" gives 9 + 7 + 1 + 8 = 25.
                    index = 9 + machineTypeAndSerialNo[0].Length + 1 + 8;
                    break;

                case Constants.DeviceType.FS:
                    // FS names use their own parser, and any machine type string is accepted as
                    // long as there are two parts.
                    machineTypeAndSerialNo = BleUtil.ParseMachineTypeAndSerialNoFS(localName);
                    if (machineTypeAndSerialNo.Length != 2)
                    {
                        return;
                    }
                    // FS adds 16 rather than 8. A four-character type gives 9 + 4 + 1 + 16 = 30.
                    index = 9 + machineTypeAndSerialNo[0].Length + 1 + 8 * 2;
                    break;
                case Constants.DeviceType.CT:
                    machineTypeAndSerialNo = BleUtil.ParseMachineTypeAndSerialNo(localName);
                    if (machineTypeAndSerialNo.Length != 2)
                    {
                        return;
                    }
                    // CT uses the same offset formula as RS but does not check the type against
                    // MachineTypes.
                    index = 9 + machineTypeAndSerialNo[0].Length + 1 + 8;
                    break;
                default:
                    return;
            }

            // The block is 16 + 13 = 29 bytes, so adData must hold index + 29 bytes. With index 22
            // that is at least 51 bytes, and shorter records are ignored without any notice.
            if (machineTypeAndSerialNo.Length >= 1 && (index + 16 + 13) <= adData.Length)
            {
                byte[] manufacturer = new byte[29];
                Array.Copy(adData, index, manufacturer, 0, 29);
                byte[] uuidArr = new byte[16];
                // Within the block, bytes 2 to 17 are the 16-byte service UUID, byte 22 holds the
                // bond flag and bytes 23 to 28 hold the MAC address.
                Array.Copy(manufacturer, 2, uuidArr, 0, 16);
                string uuidStr = BleUtil.ParseServiceUUID(uuidArr);

                //Validate service uuid
                if (_deviceType == Constants.DeviceType.RS)
                {
                    // Each type accepts only its own service UUID, and FS accepts either of two.
                    // The comparison is an exact, case-sensitive string match against the text
                    // ParseServiceUUID returns.
                    if (!uuidStr.ToString().Equals("00003c0a-82a0-4294-b234-acebc6cef5b7"))
                    {
                        return;
                    }
                }
                else if (_deviceType == Constants.DeviceType.FS)
                {
                    if (!uuidStr.ToString().Equals("0000d6e1-924b-45cd-a71b-341d960a24ae")
                        && !uuidStr.ToString().Equals("0000469c-36ec-4019-8a6a-88630322baa6"))
                    {
                        return;
                    }
                }
                else if (_deviceType == Constants.DeviceType.CT)
                {
                    if (!uuidStr.ToString().Equals("000031b3-3f5c-4990-a64d-e2dff34464ac"))
                    {
                        return;
                    }
                }

                //Detect is bonded                
                byte[] flagByte = new byte[1];
                Array.Copy(manufacturer, 22, flagByte, 0, 1);
                // Only bit 0 of byte 22 counts. Flag bytes 0x01 and 0x03 both mean bonded, while
                // 0x02 means not bonded.
                bool isBonded = (flagByte[0] & (byte)1) == (byte)1;

                //Parse MAC address
                byte[] macAddressArr = new byte[6];
                Array.Copy(manufacturer, 23, macAddressArr, 0, 6);
                string macAddress = BleUtil.ByteArrayToString(macAddressArr);

                // Address is the Android device address that every per-address dictionary uses as
                // its key. MacAddress comes from the advertisement bytes instead. ModelName falls
                // back to the Android address if the parsed machine type is null.
                RibbonModel detectedDevice = new RibbonModel()
                {
                    ServiceClassUUID = uuidStr,
                    IsBonded = isBonded,
                    SerialNumber = machineTypeAndSerialNo[1],
                    ModelName = (machineTypeAndSerialNo[0] == null) ? device.Address : machineTypeAndSerialNo[0],
                    Address = device.Address,
                    MacAddress = macAddress
                };

                DeviceDetectedCallback(detectedDevice);
            }
        }

        /// <summary>
        /// The listener list is looked up under the type currently being scanned. A listener
        /// registered only under another type gets nothing from this scan.
        /// </summary>
        private void DeviceDetectedCallback(RibbonModel device)
        {
            if (_bleListeners != null && _bleListeners.ContainsKey(_deviceType.ToString()))
            {
                List<IBleListener> listeners = _bleListeners[_deviceType.ToString()];
                for (int i = 0; i < listeners.Count; i++)
                {
                    listeners[i].DetectedBLEDevice(device);
                }
            }
        }

        /// <summary>
        /// Records the scan type, updates the location prompt on the listener, registers the
        /// listener, and starts the Lollipop scanner or the legacy adapter scan. Results from
        /// either path reach ScanResultHandle, which filters them by type and service UUID.
        /// </summary>
        public void StartLeScan(IBleListener listener, Constants.DeviceType deviceType)
        {
            // This is set before the adapter check, so the active type changes even when the scan
            // does not start.
            _deviceType = deviceType;
            System.Console.WriteLine("StartLeScan.....");
            Android.Util.Log.Debug("Trace_BLE", "StartLeScan");
            if (BLAdapter == null || !BLAdapter.IsEnabled)
            {
                return;
            }

            if (NativeApp_Android.IsCheckLocationRequired())
            {
                listener.HideRequireLocation();
            }
            else
            {
                listener.ShowRequireLocation();
            }

            // Reached only when the adapter is on. On the early return above, the listener is not
            // registered.
            AddBLEListener(listener, deviceType);
            if ((int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.Lollipop)
            {
                List<ScanFilter> scanFilters = new List<ScanFilter>();

                if(_deviceType == Constants.DeviceType.RS)
                {
                    new ScanFilter.Builder().SetServiceUuid(ParcelUuid.FromString("00003c0a-82a0-4294-b234-acebc6cef5b7")).Build();
                }
                else if(_deviceType == Constants.DeviceType.FS)
                {
                    new ScanFilter.Builder().SetServiceUuid(ParcelUuid.FromString("0000d6e1-924b-45cd-a71b-341d960a24ae")).Build();
                }
                else
                {
                    new ScanFilter.Builder().SetServiceUuid(ParcelUuid.FromString("000031b3-3f5c-4990-a64d-e2dff34464ac")).Build();
                }

                // Uses the lazily created callback, the same instance that StopLeScan later passes
                // to StopScan.
                LeScanner.StartScan(scanFilters, _scannerSetting, LollipopScanCallback);
            }
            else
            {
                UUID[] serviceUuids = null;
                if (_deviceType == Constants.DeviceType.RS)
                {
                    serviceUuids = new[] { UUID.FromString("00003c0a-82a0-4294-b234-acebc6cef5b7") };
                }
                else if (_deviceType == Constants.DeviceType.FS)
                {
                    serviceUuids = new[] { UUID.FromString("0000d6e1-924b-45cd-a71b-341d960a24ae") };
                }
                else
                {
                    serviceUuids = new[] { UUID.FromString("000031b3-3f5c-4990-a64d-e2dff34464ac") };
                }

                // Legacy API: this class is itself the ILeScanCallback, so results arrive in
                // OnLeScan.
                this.BLAdapter.StartLeScan(this);
            }
        }

        /// <summary>
        /// Starts one write on the cached GATT of the device, and does nothing when no GATT is
        /// cached for its address. The result callback is registered before the write is issued, so
        /// it is already in place when the write completes. If the service or characteristic is not
        /// found, no write is sent and the registered callback is not invoked.
        /// </summary>
        public void WriteCharacteristics(RibbonModel dv, string serviceID, string characterID, byte[] data, BLECharacteristicInteractionDelegate didWriteCommandCallback)
        {
            if (dv != null && _gatts.ContainsKey(dv.Address))
            {
                BluetoothGatt gatt = _gatts[dv.Address];
                GattCallback callback = _gattCallbacks[dv.Address];
                // For the command service the delegate becomes DidWriteCommandCallback. It is
                // answered by notifications from the command response characteristic in
                // HandleCommandServiceResponse, not by write completion. It is a single field, so
                // a newer command write replaces the earlier delegate.
                if(serviceID.Equals("0000d505-1623-455e-9c02-07c04640b377"))
                {
                    callback.DidWriteCommandCallback = didWriteCommandCallback;
                }
                else
                {
                    // Other writes are keyed by characterID and fired once from
                    // OnCharacteristicWrite. That lookup uses Java's UUID.toString(), which is
                    // lowercase, so characterID must be given in lowercase to match.
                    callback.AddWriteCharacteristicCallback(characterID, didWriteCommandCallback);
                }
                BluetoothGattService service = gatt.GetService(UUID.FromString(serviceID));
                if (service != null)
                {
                    BluetoothGattCharacteristic ch = service.GetCharacteristic(UUID.FromString(characterID));
                    if (ch != null)
                    {
                        ch.SetValue(data);
                        gatt.WriteCharacteristic(ch);
                    }
                }
            }
            
        }

        /// <summary>
        /// Registers a one-shot callback by characteristic UUID string and issues the read. While
        /// the GattCallback is still fetching after connection, OnCharacteristicRead treats every
        /// read as part of the fetch, so this callback stays registered and is not invoked for that
        /// read.
        /// </summary>
        public void ReadCharacteristics(RibbonModel dv, string serviceID, string characterID, BLECharacteristicInteractionDelegate didReadCommandCallback)
        {
            if (dv != null && _gatts.ContainsKey(dv.Address))
            {
                BluetoothGatt gatt = _gatts[dv.Address];
                GattCallback callback = _gattCallbacks[dv.Address];
                callback.AddReadCharacteristicCallback(characterID, didReadCommandCallback);
                BluetoothGattService service = gatt.GetService(UUID.FromString(serviceID));
                if (service != null)
                {
                    BluetoothGattCharacteristic ch = service.GetCharacteristic(UUID.FromString(characterID));
                    if (ch != null)
                    {
                        Log.Debug("CheckPointer", "ReadCharacteristics ");
                        gatt.ReadCharacteristic(ch);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the listener and then stops the whole scan, even if other listeners are still
        /// registered for the type.
        /// </summary>
        public void StopLeScan(IBleListener listener, Constants.DeviceType deviceType)
        {
            System.Console.WriteLine("StopLeScan.....");
            if (BLAdapter == null || !BLAdapter.IsEnabled)
            {
                return;
            }

            RemoveBLEListener(listener, deviceType);
            if ((int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.Lollipop)
            {
                LeScanner.StopScan(this.LollipopScanCallback);
            }
            else
            {
                BLAdapter.StopLeScan(this);
            }
        }

        /// <summary>
        /// Registers the callback by characteristic UUID string, replacing an earlier one for the
        /// same key. Notifications arrive only for characteristics subscribed during the connection
        /// fetch. The command response characteristic is routed to DidWriteCommandCallback, so a
        /// callback registered here for it is not used.
        /// </summary>
        public void AddCharacteristicChangedListener(RibbonModel dv, string characterID, BLECharacteristicInteractionDelegate callback)
        {
            Log.Debug("Trace_BLE", "AddCharacteristicChangedListener");
            if (dv != null && _gatts.ContainsKey(dv.Address))
            {
                GattCallback gattCallback = _gattCallbacks[dv.Address];
                gattCallback.AddNotifyCharacteristicCallback(characterID, callback);
            }
        }

        /// <summary>
        /// Disconnects and closes the cached GATT on the main looper when its state is Connected or
        /// Connecting. It leaves the GATT in the caches, which is why callers that want it gone
        /// follow this with RemoveGattFromCache.
        /// </summary>
        public void DisconnectToDevice(RibbonModel device)
        {
            Log.Debug("Trace_BLE", "DisconnectToDevice + device " + device?.DeviceName);
            if (device == null)
            {
                return;
            }



            string address = device.Address;

            if (_gatts.ContainsKey(address))
            {
                BluetoothGatt gatt = _gatts[address];
                GattCallback gattCallback = _gattCallbacks[address];
                // GetConnectionState prefers the state last recorded by the GattCallback over the
                // system's answer.
                var state = this.GetConnectionState(BLAdapter.GetRemoteDevice(device.Address));

                if (state == ProfileState.Connected || state == ProfileState.Connecting)
                {
                    Handler mainHandler = new Handler(Looper.MainLooper);
                    mainHandler.Post(() =>
                    {
                        gatt.Disconnect();
                        gatt.Close();
                        Log.Debug("Trace_BLE", "gatt.Disconnect() + device " + device.DeviceName);
                        System.Console.WriteLine("________________________________________DisconnectToDevice gatt.Disconnect()");
                    });

                }
            }
        }

        /// <summary>
        /// Closes the GATT, then drops it together with its callback and recorded state. Listeners
        /// and device info for the address are kept.
        /// </summary>
        private void RemoveGattFromCache(string key)
        {
            if (!_gatts.ContainsKey(key))
            {
                return;
            }
            Log.Debug("Trace_BLE", "RemoveGattFromCache ");
            BluetoothGatt gatt = _gatts[key];
            if (gatt != null)
            {
                gatt.Close();
            }
            _gattCallbacks.Remove(key);
            _gatts.Remove(key);
            _connectionStates.Remove(key);
        }

        /// <summary>
        /// The first entry for an address is kept, and a later GATT or callback for the same
        /// address is ignored.
        /// </summary>
        private void AddGattIntoCache(string key, BluetoothGatt gatt, GattCallback callback)
        {
            if (_gatts.ContainsKey(key))
            {
                return;
            }
            _gatts.Add(key, gatt);
            _gattCallbacks.Add(key, callback);
        }

        /// <summary>
        /// Replaces any existing entry, unlike Pair, which keeps the first device recorded for an
        /// address.
        /// </summary>
        public void UpdateDeviceInfo(string key, RibbonModel dv)
        {
            if (_devices.ContainsKey(key))
            {
                _devices.Remove(key);
            }
            _devices.Add(key, dv);
        }

        /// <summary>
        /// Connects only to devices in the adapter's bonded set. It reuses a cached GATT that is
        /// Connected or Connecting and starts a connection otherwise. The listener list passed in
        /// replaces the list on a reused callback and goes into a new one.
        /// </summary>
        public void ConnectToDevice(RibbonModel device, List<IConnectListener> listeners)
        {
            if (device == null)
            {
                return;
            }

            // Only bonded devices can be connected. An unbonded device is reported as UnableConnect and
            // gets no GATT.
            BluetoothDevice belongDevice = null;
            foreach (BluetoothDevice dev in BLAdapter.BondedDevices)
            {
                if (device.Address == dev.Address)
                {
                    belongDevice = dev;
                    break;
                }
            }

            if (belongDevice == null)
            {
                for (int i = 0; i < listeners.Count; i++)
                {
                    listeners[i].ConnectStateChange(device, BLEState.UnableConnect);
                }
                return;
            }

            bool createNewGatt = false;

            GattCallback gattCallback = null;
            if (_gatts.ContainsKey(belongDevice.Address))
            {
                gattCallback = _gattCallbacks[belongDevice.Address];
                // The cached callback now reports to the caller's list, so listeners that are not
                // in it stop getting state changes.
                gattCallback.ConnectListener = listeners;
                ProfileState state = this.GetConnectionState(belongDevice);
                Log.Debug("Trace_BLE", "ConnectToDevice + " + state);
                // A cached GATT that reports Connected or Connecting is reused. Listeners are told
                // Connected and then Discovered straight away, without a new service fetch.
                if (state == ProfileState.Disconnected || state == ProfileState.Disconnecting)
                {
                    createNewGatt = true;
                }
            }
            else
            {
                createNewGatt = true;
            }

            //new gatt 
            if (createNewGatt)
            {
                Log.Debug("Trace_BLE", "ConnectToDevice new connection");
                // The new callback shares _connectionStates, so the states it records are what
                // GetConnectionState returns later.
                gattCallback = new GattCallback(device, listeners, this, _connectionStates);
                Handler mainHandler = new Handler(Looper.MainLooper);
                mainHandler.Post(() =>
                {
                    BluetoothGatt gatt = null;
                    if ((int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.Lollipop)
                    {
                        // On API 21 and later, a GATT already cached for the address is
                        // reconnected with Connect instead of a new ConnectGatt. For a new GATT,
                        // autoConnect false asks for a direct connection and
                        // BluetoothTransports.Le forces the LE transport.
                        if (_gatts.ContainsKey(belongDevice.Address))
                        {
                            gatt = _gatts[belongDevice.Address];
                            gatt.Connect();
                        }
                        else
                        {
                            gatt = belongDevice.ConnectGatt(Application.Context, false, gattCallback, BluetoothTransports.Le);
                        }
                        Log.Debug("Trace_BLE", "ConnectGatt >= Android.OS.BuildVersionCodes.Lollipop");
                    }
                    else
                    {
                        gatt = belongDevice.ConnectGatt(Application.Context, false, gattCallback);
                        Log.Debug("Trace_BLE", "ConnectGatt < Android.OS.BuildVersionCodes.Lollipop");
                    }
                    //Add gatt into global contain
                    AddGattIntoCache(belongDevice.Address, gatt, gattCallback);
                });
            }
            else
            {
                Log.Debug("Trace_BLE", "ConnectToDevice already connected");
                // Replays the two states a fresh connection would produce, without touching the
                // GATT or fetching anything.
                gattCallback.Callback(BLEState.Connected);
                gattCallback.Callback(BLEState.Discovered);
            }
        }

        /// <summary>
        /// Returns the state recorded by a GattCallback if there is one. Otherwise it asks
        /// BluetoothManager for the GATT profile state. A missing entry means no callback has
        /// reported for that address yet.
        /// </summary>
        private ProfileState GetConnectionState(BluetoothDevice dev)
        {
            ProfileState state;
            if (_connectionStates.ContainsKey(dev.Address))
            {
                state = _connectionStates[dev.Address];
            }
            else
            {
                var manager = (BluetoothManager)Application.Context.GetSystemService(Context.BluetoothService);
                state = manager.GetConnectionState(dev, ProfileType.Gatt);
            }
            Log.Debug("Trace_BLE", "GetConnectionState  " + state);
            return state;
        }

        /// <summary>
        /// Removes the listener from the list for that type, if any. Other types are not affected.
        /// </summary>
        public void RemoveBLEListener(IBleListener listener, Constants.DeviceType deviceType)
        {
            Log.Debug("Trace_BLE", "RemoveBLEListener  ");
            if (_bleListeners != null && _bleListeners.ContainsKey(deviceType.ToString()))
            {
                _bleListeners[deviceType.ToString()].Remove(listener);
            }
        }

        /// <summary>
        /// Lists are keyed by the type's string form. A listener already in the list is not added
        /// twice.
        /// </summary>
        public void AddBLEListener(IBleListener listener, Constants.DeviceType deviceType)
        {
            Log.Debug("Trace_BLE", "AddBLEListener  ");
            if (_bleListeners != null && _bleListeners.ContainsKey(deviceType.ToString()))
            {
                if (!_bleListeners[deviceType.ToString()].Contains(listener))
                {
                    _bleListeners[deviceType.ToString()].Add(listener);
                }
            }
            else
            {
                List<IBleListener> tmp = new List<IBleListener>();
                tmp.Add(listener);
                _bleListeners.Add(deviceType.ToString(), tmp);
            }
        }

        /// <summary>
        /// Matches by address string against the adapter's current bonded set, and returns false
        /// for a null device or an empty set.
        /// </summary>
        public bool IsAlreadyPaired(RibbonModel device)
        {
            if (device != null && BLAdapter.BondedDevices != null && BLAdapter.BondedDevices.Count > 0)
            {
                foreach (BluetoothDevice dev in BLAdapter.BondedDevices)
                {
                    if (dev.Address == device.Address)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Records the device and listener and makes sure the bond receiver is registered. It then
        /// connects at once if the device is already bonded, or otherwise starts bonding; in that
        /// case HandleBondState connects when the bond broadcast arrives.
        /// </summary>
        public void Pair(RibbonModel device, IConnectListener listener)
        {
            if (device == null)
            {
                return;
            }
            Log.Debug("Trace_BLE", "Pair   device  " + device.DeviceName);
            // An existing entry is kept, so fields of a newer RibbonModel for the same address are
            // not stored here.
            if (!_devices.ContainsKey(device.Address))
            {
                _devices.Add(device.Address, device);
            }

            AddListener(device.Address, listener);

            RegisterHandle(HandleBondState);

            if (IsAlreadyPaired(device))
            {
                Log.Debug("Trace_BLE", "IsAlreadyPaired");
                ConnectToDevice(_devices[device.Address], _listeners[device.Address]);
            }
            else
            {
                Handler mainHandler = new Handler(Looper.MainLooper);
                mainHandler.Post(() =>
                {
                    BluetoothDevice dv = BLAdapter.GetRemoteDevice(device.Address);
                    // Looks up the no-argument createBond method through Java reflection and
                    // invokes it on the main looper. The outcome is reported only through the
                    // bond-state broadcast.
                    var method = dv.Class.GetMethod("createBond", null);
                    method.Invoke(dv, null);
                    Log.Debug("Trace_BLE", "createBond " + device.DeviceName);

                });
            }
        }

        /// <summary>
        /// Turns a bond change into listener events: a new bond leads to ConnectToDevice, a removed
        /// bond is reported as UnPair, and a failed bonding attempt is reported as PairFail.
        /// Broadcasts for addresses not in _devices are ignored. The success path indexes
        /// _listeners without checking, which relies on Pair having added a listener first.
        /// </summary>
        private void HandleBondState(bool isPair, bool throwError, BluetoothDevice device)
        {
            Log.Debug("Trace_BLE", "HandleBondState + isPair " + isPair.ToString());
            if (_devices.ContainsKey(device.Address))
            {

                if (!throwError)
                {
                    if (isPair)
                    {
                        Log.Debug("Trace_BLE", "Paired => ConnectToDevice");
                        ConnectToDevice(_devices[device.Address], _listeners[device.Address]);
                    }
                    else if (_listeners.ContainsKey(device.Address))
                    {
                        Log.Debug("Trace_BLE", "Unpair");
                        for (int i = 0; i < _listeners[device.Address].Count; i++)
                        {
                            _listeners[device.Address][i].ConnectStateChange(_devices[device.Address], BLEState.UnPair);
                        }
                    }
                }
                else
                {
                    Log.Debug("Trace_BLE", "Pair Error");
                    if (_listeners.ContainsKey(device.Address))
                    {
                        for (int i = 0; i < _listeners[device.Address].Count; i++)
                        {
                            _listeners[device.Address][i].ConnectStateChange(_devices[device.Address], BLEState.PairFail);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the first call registers anything; later calls do nothing while _receiver exists,
        /// so the first handle passed stays in use.
        /// </summary>
        private void RegisterHandle(BleReceiver.BondStateChange handle)
        {
            if (_receiver == null)
            {
                _receiver = new BleReceiver();
                _receiver.BondState = handle;
                IntentFilter filter = new IntentFilter("android.bluetooth.device.action.BOND_STATE_CHANGED");
                Application.Context.RegisterReceiver(_receiver, filter);
            }
        }

        /// <summary>
        /// Unbonds the device. With isWriteDeleteCommand it first tries to send the delete-bond
        /// command over the cached GATT, and otherwise it tears down locally: disconnect, drop the
        /// cached GATT, then remove the bond.
        /// </summary>
        public void UnPair(RibbonModel device, bool isWriteDeleteCommand)
        {
            DependencyService.Get<INativeApp>()
             .WriteLog("Trace_BLE", "UnPair   " + device?.Address + " isWriteDeleteCommand " + isWriteDeleteCommand.ToString());

            if (device == null)
            {
                return;
            }
            if (isWriteDeleteCommand)
            {
                Android.Util.Log.Debug("BluetoothDevice", "Write delete bond");

                // If the command was sent, this method does nothing else: no disconnect or bond
                // removal happens here. Once the write completes, the GattCallback treats the next
                // disconnect as intentional. If no GATT, service or characteristic is found, the
                // local teardown below runs instead.
                if (!WriteDeleteBond(device))
                {
                    DisconnectToDevice(device);
                    RemoveGattFromCache(device.Address);
                    // Goes to the private overload, which removes the bond or reports UnPair
                    // when none exists.
                    UnPair(device);
                }
            }
            else
            {
                DisconnectToDevice(device);
                RemoveGattFromCache(device.Address);
                UnPair(device);
            }

        }

        /// <summary>
        /// Removes the bond if one exists, or reports UnPair at once if none does. The bond
        /// receiver is registered first so the removal broadcast is seen.
        /// </summary>
        private void UnPair(RibbonModel device)
        {
            if (device == null)
            {
                return;
            }
            RegisterHandle(HandleBondState);

            if (IsAlreadyPaired(device))
            {
                Handler mainHandler = new Handler(Looper.MainLooper);
                mainHandler.Post(() =>
                {
                    BluetoothDevice dv = BLAdapter.GetRemoteDevice(device.Address);
                    // removeBond is called through Java reflection like createBond. The resulting
                    // Bonded-to-None broadcast is reported as UnPair by HandleBondState, which
                    // only happens if the address is in _devices.
                    var method = dv.Class.GetMethod("removeBond", null);
                    method.Invoke(dv, null);

                    DependencyService.Get<INativeApp>()
                .WriteLog("Trace_BLE", "UnPair  removeBond " + device.Address);
                });
            }
            else
            {

                // If the device is not bonded, UnPair is reported at once. This needs
                // listeners already registered for the address.
                for (int i = 0; i < _listeners[device.Address].Count; i++)
                {
                    _listeners[device.Address][i].ConnectStateChange(_devices[device.Address], BLEState.UnPair);
                }
            }

        }

        /// <summary>
        /// Writes the delete-bond command to the cached GATT. The value is "1" in UTF-8, which is
        /// the single byte 0x31. It returns true once the write has been issued, not when it
        /// completes. Completion arrives in OnCharacteristicWrite, which sets the callback's
        /// delete-bond flag.
        /// </summary>
        public bool WriteDeleteBond(RibbonModel device)
        {
            if (device != null && _gatts.ContainsKey(device.Address))
            {
                BluetoothGatt gatt = _gatts[device.Address];
                ////write data disconnect from Central
                BluetoothGattService service = gatt.GetService(UUID.FromString("000014af-0169-4677-ad3f-049934943c8d"));
                if (service != null)
                {
                    BluetoothGattCharacteristic ch = service.GetCharacteristic(UUID.FromString("100014af-0169-4677-ad3f-049934943c8d"));
                    if (ch != null)
                    {
                        byte[] value = System.Text.Encoding.UTF8.GetBytes(1.ToString());
                        ch.SetValue(value);
                        gatt.WriteCharacteristic(ch);
                        Android.Util.Log.Debug("Trace_BLE", "WriteDeleteBond");
                        Android.Util.Log.Debug("Firmware", " WriteDeleteBond " + device.DeviceNickName);

                        return true;
                    }

                }
            }
            return false;
        }

        /// <summary>
        /// Returns null for an address that has never been recorded by Pair or UpdateDeviceInfo.
        /// </summary>
        public RibbonModel GetDeviceInfo(string address)
        {
            if (_devices.ContainsKey(address))
            {
                return _devices[address];
            }
            return null;
        }

        /// <summary>
        /// Connecting counts as connected, the same rule DisconnectToDevice uses when it decides
        /// whether to disconnect.
        /// </summary>
        public bool IsConnected(string address)
        {
            var state = GetConnectionState(BLAdapter.GetRemoteDevice(address));
            return state == ProfileState.Connected || state == ProfileState.Connecting;
        }

        /// <summary>
        /// Creates the list for a new address. For a known address it adds the listener only if it
        /// is not already there.
        /// </summary>
        public void AddListener(string address, IConnectListener listener)
        {
            Log.Debug("Trace_BLE", "AddListener ");
            List<IConnectListener> listeners = null;
            if (!_listeners.ContainsKey(address))
            {
                listeners = new List<IConnectListener>();
                listeners.Add(listener);
                _listeners.Add(address, listeners);
            }
            else
            {
                listeners = _listeners[address];
                if (!listeners.Contains(listener))
                {
                    listeners.Add(listener);
                }
            }
        }

        /// <summary>
        /// Disconnects, then drops the cached GATT and the address's connect listeners. The entry
        /// in _devices is kept.
        /// </summary>
        public void RemoveProfile(string address)
        {
            Log.Debug("Trace_BLE", "RemoveProfile ");
            if (_devices.ContainsKey(address))
            {
                DisconnectToDevice(_devices[address]);
            }
            RemoveGattFromCache(address);
            if (_listeners.ContainsKey(address))
            {
                _listeners.Remove(address);
            }
        }

        public void RemoveListener(string address, IConnectListener listener)
        {
            Log.Debug("Trace_BLE", "RemoveListener ");
            if (_listeners.ContainsKey(address))
            {
                _listeners[address].Remove(listener);
            }
        }

        /// <summary>
        /// Each DisconnectToDevice posts a closure that holds its own BluetoothGatt reference, so
        /// clearing the dictionaries right after does not stop those posted disconnects. All scan
        /// listeners are cleared too.
        /// </summary>
        public void CloseAllConnection()
        {
            Log.Debug("Trace_BLE", "CloseAllConnection ");
            //Disconnect from all devices
            foreach (string key in _devices.Keys)
            {
                DisconnectToDevice(_devices[key]);
            }

            _gatts.Clear();
            _gattCallbacks.Clear();
            _devices.Clear();
            _connectionStates.Clear();
            _listeners.Clear();
            _bleListeners.Clear();
        }

        /// <summary>
        /// Only disconnects. The GATT stays cached, and on API 21 and later a later ConnectToDevice
        /// reconnects this same object with Connect.
        /// </summary>
        public void CloseConnection(string address)
        {
            if (_gatts.ContainsKey(address))
            {
                BluetoothGatt gatt = _gatts[address];
                gatt.Disconnect();
            }
        }

        /// <summary>
        /// Receives bond-state broadcasts and maps three transitions onto the BondState delegate:
        /// Bonding to Bonded is a pair, Bonded to None is an unpair, and Bonding to None is a
        /// failure. Other transitions, such as None to Bonding, are ignored.
        /// </summary>
        class BleReceiver : BroadcastReceiver
        {
            public delegate void BondStateChange(bool isPair, bool throwError, BluetoothDevice device);
            public BondStateChange BondState { get; set; }

            public override void OnReceive(Context context, Intent intent)
            {
                string action = intent.Action;

                if ("android.bluetooth.device.action.BOND_STATE_CHANGED".Equals(action))
                {
                    BluetoothDevice device = (BluetoothDevice)intent.GetParcelableExtra("android.bluetooth.device.extra.DEVICE");
                    // A missing extra reads as int.MinValue, which matches no Bond value, so the
                    // broadcast is ignored.
                    int bondState = intent.GetIntExtra("android.bluetooth.device.extra.BOND_STATE", int.MinValue);
                    int priorBondState = intent.GetIntExtra("android.bluetooth.device.extra.PREVIOUS_BOND_STATE", int.MinValue);

                    if (bondState == (int)Bond.Bonded && priorBondState == (int)Bond.Bonding)
                    {//Pair
                        Android.Util.Log.Debug("Trace_BLE", "Pair.........................");
                        if (BondState != null)
                        {
                            BondState(true, false, device);
                            return;
                        }
                    }
                    else if (bondState == (int)Bond.None && priorBondState == (int)Bond.Bonded)
                    {//Un-pair
                        Android.Util.Log.Debug("Trace_BLE", "Unpair.........................");
                        if (BondState != null)
                        {
                            BondState(false, false, device);
                            return;
                        }
                    }
                    else if (bondState == (int)Bond.None && priorBondState == (int)Bond.Bonding)
                    {//Fail
                        Android.Util.Log.Debug("Trace_BLE", "Fail........................");
                        if (BondState != null)
                        {
                            BondState(false, true, device);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles one device's GATT events. After connecting it discovers services and walks every
        /// characteristic one at a time, reading readable ones into the RibbonModel and collecting
        /// listed notify characteristics. It then writes their configuration descriptors in turn
        /// and reports Discovered after the last one. After that walk, reads, writes and
        /// notifications are passed to the delegates registered by UUID string.
        /// </summary>
        private class GattCallback : BluetoothGattCallback
        {
            private RibbonModel device;
            /// <summary>
            /// Cursor of the fetch walk: serviceStep indexes gatt.Services and charStep indexes
            /// that service's characteristics. Both are reset when discovery starts and when the
            /// walk ends.
            /// </summary>
            private int serviceStep = 0;

            private int charStep = 0;
            /// <summary>
            /// Index into _notityCharacteristics of the descriptor write in progress.
            /// OnDescriptorWrite advances it.
            /// </summary>
            private int notifyCharStep = 0;

            /// <summary>
            /// Set after the delete-bond write completes and cleared on each successful connection.
            /// While set, a disconnect closes the GATT and is reported as Disconnected rather than
            /// ConnectFail.
            /// </summary>
            private bool _isDeleteBond = false;
            private const int MAX_RECONNECT = 5;

            Dictionary<string, BLECharacteristicInteractionDelegate> _readCharacteristicCallback = new Dictionary<string, BLECharacteristicInteractionDelegate>();
            Dictionary<string, BLECharacteristicInteractionDelegate> _writeCharacteristicCallback = new Dictionary<string, BLECharacteristicInteractionDelegate>();

            List<BluetoothGattCharacteristic> _notityCharacteristics = new List<BluetoothGattCharacteristic>();
            Dictionary<string, BLECharacteristicInteractionDelegate> _notifyCharacteristicCallback = new Dictionary<string, BLECharacteristicInteractionDelegate>();

            /// <summary>
            /// The outer class's connection-state dictionary, which this callback updates under its
            /// device's address.
            /// </summary>
            private Dictionary<string, ProfileState> states;
            /// <summary>
            /// Answered from command-response notifications, not from write completions.
            /// </summary>
            public BLECharacteristicInteractionDelegate DidWriteCommandCallback;
            /// <summary>
            /// True from the start of the walk in OnServicesDiscovered until the last descriptor
            /// write, or until a disconnect or failure. While it is true, reads feed the walk
            /// rather than the registered callbacks.
            /// </summary>
            private bool _isFetchingData = false;

            public GattCallback(RibbonModel device, List<IConnectListener> listener, IBluetoothLE bleControl, Dictionary<string, ProfileState> states)
            {

                ConnectListener = listener;
                this.device = device;
                BluetoothLeControl = bleControl;
                this.states = states;
            }

            public List<IConnectListener> ConnectListener { get; set; }
            public IBluetoothLE BluetoothLeControl { get; set; }

            /// <summary>
            /// One delegate per key; a new one replaces the old. The same holds for the write and
            /// notify variants below.
            /// </summary>
            public void AddReadCharacteristicCallback(string key, BLECharacteristicInteractionDelegate callback)
            {
                if (_readCharacteristicCallback.ContainsKey(key))
                {
                    _readCharacteristicCallback.Remove(key);
                }
                _readCharacteristicCallback.Add(key, callback);
            }

            public void AddWriteCharacteristicCallback(string key, BLECharacteristicInteractionDelegate callback)
            {
                if (_writeCharacteristicCallback.ContainsKey(key))
                {
                    _writeCharacteristicCallback.Remove(key);
                }
                _writeCharacteristicCallback.Add(key, callback);
            }

            public void AddNotifyCharacteristicCallback(string key, BLECharacteristicInteractionDelegate callback)
            {
                if (_notifyCharacteristicCallback.ContainsKey(key))
                {
                    _notifyCharacteristicCallback.Remove(key);
                }
                _notifyCharacteristicCallback.Add(key, callback);
            }

            /// <summary>
            /// Records every new state, including Connecting and Disconnecting, so
            /// GetConnectionState follows this callback's view.
            /// </summary>
            private void KeepProfileState(ProfileState newState)
            {
                if (states.ContainsKey(device.Address))
                {
                    states[device.Address] = newState;
                }
                else
                {
                    states.Add(device.Address, newState);
                }
            }

            /// <summary>
            /// The state is recorded before anything else. A failed status or a Disconnected state
            /// both end the connection sequence, and other successful states such as Connecting are
            /// only recorded.
            /// </summary>
            public override void OnConnectionStateChange(BluetoothGatt gatt, [GeneratedEnum] GattStatus status, [GeneratedEnum] ProfileState newState)
            {
                Log.Debug("Trace_BLE", "c " + newState + "/" + status + "");


                Log.Debug("Firmware", "OnConnectionStateChange " + newState + "/" + status + "");
                KeepProfileState(newState);
                // Discovery is posted to the main looper, and Connected goes out right after
                // discovery is requested, well before the fetch completes.
                if (status == GattStatus.Success && newState == ProfileState.Connected)
                {
                    _isDeleteBond = false;
                    Log.Debug("Trace_BLE", "OnConnectionStateChange Connected");
                    Log.Debug("Firmware", "OnConnectionStateChange Connected");
                    Handler mainHandler = new Handler(Looper.MainLooper);
                    mainHandler.Post(() =>
                    {
                        Log.Debug("Trace_BLE", "Start discover service");
                        gatt.DiscoverServices();
                        Callback(BLEState.Connected);
                    });

                }
                else if (status != GattStatus.Success || newState == ProfileState.Disconnected)
                {
                    if (!_isDeleteBond)
                    {
                        Callback(BLEState.ConnectFail);
                        Log.Debug("Trace_BLE", "RS off");
                        Log.Debug("Firmware", " RS off ");

                    }
                    else
                    {
                        Log.Debug("Trace_BLE", "RS disconnect");
                        Log.Debug("Firmware", " RS disconnect ");
                        gatt.Close();
                        Callback(BLEState.Disconnected);
                    }
                    // Cleared so that the next OnServicesDiscovered after a reconnect starts the
                    // walk again.
                    _isFetchingData = false;
                }
            }


            /// <summary>
            /// Calls each connect listener in the current ConnectListener list, which
            /// ConnectToDevice may have replaced.
            /// </summary>
            public void Callback(BLEState state)
            {
                for (int i = 0; i < ConnectListener.Count; i++)
                {
                    ConnectListener[i].ConnectStateChange(device, state);
                }
            }

            /// <summary>
            /// Adds the characteristic unless one with the same UUID string is already listed.
            /// Access is locked on the list itself.
            /// </summary>
            private void UpdateNotifyCharacteristics(BluetoothGattCharacteristic characteristic)
            {
                lock (_notityCharacteristics)
                {
                    bool isContain = false;
                    for (int i = 0; i < _notityCharacteristics.Count; i++)
                    {
                        if (_notityCharacteristics[i].Uuid.ToString().Equals(characteristic.Uuid.ToString()))
                        {
                            isContain = true;
                            break;
                        }
                    }
                    if (!isContain)
                    {
                        _notityCharacteristics.Add(characteristic);
                    }
                }
            }

            /// <summary>
            /// Turns on local notification delivery, then writes the enable value into the
            /// characteristic's 0x2902 client characteristic configuration descriptor. If both
            /// Notify and Indicate are set, the indication value wins because it is assigned
            /// second. Without that descriptor only the local setting changes, no descriptor write
            /// happens, and OnDescriptorWrite does not fire to move to the next one.
            /// </summary>
            private void RegisterNotifyCharacteristic(BluetoothGattCharacteristic characteristic, BluetoothGatt gatt)
            {
                if ((characteristic.Properties & GattProperty.Notify) != 0
                    || (characteristic.Properties & GattProperty.Indicate) != 0)
                {
                    gatt.SetCharacteristicNotification(characteristic, true);
                }

                if ((characteristic.Properties & GattProperty.Notify) != 0
                    || (characteristic.Properties & GattProperty.Indicate) != 0)
                {
                    BluetoothGattDescriptor descriptor = characteristic.GetDescriptor(UUID.FromString("00002902-0000-1000-8000-00805f9b34fb"));

                    byte[] value = null;
                    IList<byte> bytes = null;
                    if ((characteristic.Properties & GattProperty.Notify) != 0)
                    {
                        bytes = BluetoothGattDescriptor.EnableNotificationValue;
                    }
                    if ((characteristic.Properties & GattProperty.Indicate) != 0)
                    {
                        bytes = BluetoothGattDescriptor.EnableIndicationValue;
                    }
                    value = new byte[bytes.Count];
                    for (int n = 0; n < value.Length; n++)
                    {
                        value[n] = bytes[n];
                    }

                    if (descriptor != null)
                    {
                        descriptor.SetValue(value);
                        gatt.WriteDescriptor(descriptor);
                    }
                }
            }

            /// <summary>
            /// The status is not checked. The guard makes sure the walk starts only once per
            /// connection, even if discovery is reported again while it is still running.
            /// </summary>
            public override void OnServicesDiscovered(BluetoothGatt gatt, [GeneratedEnum] GattStatus status)
            {
                Log.Debug("Trace_BLE", "OnServicesDiscovered");

                if (!_isFetchingData)
                {
                    charStep = 0;

                    serviceStep = 0;
                    _isFetchingData = true;

                    notifyCharStep = 0;
                    _notityCharacteristics.Clear();

                    Log.Debug("Trace_BLE", "OnServicesDiscovered start fetch");

                    FetchData(gatt);

                }
            }

            /// <summary>
            /// Walks characteristics one at a time. A readable one issues a read and waits, and
            /// OnCharacteristicRead calls back in here for the next one, so only one read is in
            /// flight at a time. Example: services with 2, 0 and 1 characteristics go through
            /// (0,0), (0,1), (0,2) to the next service, (1,0) to the next service, (2,0), (2,1),
            /// and then reach the end.
            /// </summary>
            private void FetchData(BluetoothGatt gatt)
            {
                // End of the walk: reset the cursors and start the descriptor chain from
                // notifyCharStep, which is 0 after discovery.
                if (serviceStep >= gatt.Services.Count)
                {
                    charStep = 0;
                    serviceStep = 0;

                    // With nothing to subscribe to, no descriptor write happens. OnDescriptorWrite
                    // then never runs, so _isFetchingData stays true and Discovered is not reported
                    // from here.
                    if (_notityCharacteristics.Count > 0)
                    {
                        Log.Debug("Trace_BLE", "Continue write " + notifyCharStep + " - " + _notityCharacteristics[notifyCharStep].Uuid);
                        RegisterNotifyCharacteristic(_notityCharacteristics[notifyCharStep], gatt);
                    }

                    return;
                }

                BluetoothGattService service = gatt.Services[serviceStep];
                if (charStep >= service.Characteristics.Count)
                {
                    this.serviceStep++;
                    charStep = 0;
                    FetchData(gatt);
                    return;
                }

                BluetoothGattCharacteristic characteristic = service.Characteristics[charStep];

                Log.Debug("Trace_1_BLE", "Service=" + serviceStep + "/" + (service.Uuid) + " Characteristics=" + charStep + "/" + (characteristic.Uuid));

                if ((characteristic.Properties & GattProperty.Notify) != 0)
                {
                    Log.Debug("Trace_BLE", "***Notify service=" + serviceStep + "/" + (service.Uuid) + " characteristic=" + charStep + "/" + (characteristic.Uuid));
                    string charUuid = characteristic.Uuid.ToString();
                    // Only characteristics with these five UUIDs are subscribed; other notify
                    // characteristics are skipped.
                    if (charUuid.Equals("10003c0a-82a0-4294-b234-acebc6cef5b7")
                        || charUuid.Equals("2000d505-1623-455e-9c02-07c04640b377")
                        || charUuid.Equals("1000d6e1-924b-45cd-a71b-341d960a24ae")
                        || charUuid.Equals("100031b3-3f5c-4990-a64d-e2dff34464ac")
                        || charUuid.Equals("1000469c-36ec-4019-8a6a-88630322baa6")
                       )
                    {
                        UpdateNotifyCharacteristics(characteristic);
                    }
                    Log.Debug("ReadChar", "Notify Characteristic " + charUuid);
                }

                // The cursor advances before the read is issued, because the read's completion
                // calls back into FetchData, which must continue at the next characteristic. A
                // characteristic that is not readable is skipped by calling FetchData again
                // straight away.
                if ((characteristic.Properties & GattProperty.Read) != 0)
                {
                    Log.Debug("ReadChar", "running..........................read character ser " + serviceStep + "   char " + charStep);
                    charStep++;
                    gatt.ReadCharacteristic(characteristic);
                }
                else
                {
                    Log.Debug("ReadChar", "running..........................next character");
                    charStep++;
                    FetchData(gatt);
                }
            }

            /// <summary>
            /// Parses a characteristic value by its lowercase UUID. It updates the matching
            /// RibbonModel field and returns the value for callbacks. Unlisted UUIDs and the Parse*
            /// branches return null.
            /// </summary>
            private object ReadCharacteristic(BluetoothGattCharacteristic characteristic)
            {
                object value = null;
                byte[] response = characteristic.GetValue();
                string uuid = characteristic.Uuid.ToString().ToLower();

                switch (uuid)
                {
                    case "00002a25-0000-1000-8000-00805f9b34fb"://serial
                        device.SerialNumber = response != null ? System.Text.Encoding.Default.GetString(response) : string.Empty;
                        value = device.SerialNumber;
                        break;
                    case "00002a00-0000-1000-8000-00805f9b34fb"://device name
                        string name = response != null ? System.Text.Encoding.Default.GetString(response) : string.Empty;
                        // Names longer than three characters are cut to four: "RS03-80" becomes
                        // "RS03", while "RS" stays "RS".
                        device.DeviceName = !string.IsNullOrEmpty(name) && name.Length > 3 ? name.Substring(0, 4) : name;
                        value = device.DeviceName;
                        break;
                    case "00002a01-0000-1000-8000-00805f9b34fb":
                        // ToUInt16 reads the first two bytes in the machine's byte order.
                        device.Appearance = response != null ? BitConverter.ToUInt16(response, 0) : (ushort)0;
                        value = device.Appearance.ToString();
                        break;
                    case "00002a29-0000-1000-8000-00805f9b34fb":
                        device.ManufacturerName = response != null ? System.Text.Encoding.Default.GetString(response) : string.Empty;
                        value = device.ManufacturerName.ToString();
                        break;
                    case "00002a24-0000-1000-8000-00805f9b34fb":
                        device.ModelNumber = response != null ? System.Text.Encoding.Default.GetString(response) : string.Empty;
                        value = device.ModelNumber.ToString();
                        break;
                    case "00002a26-0000-1000-8000-00805f9b34fb":
                        // A null response gives "1.0.0" here, while the other text fields fall
                        // back to an empty string.
                        device.FirmwareRevision = response != null ? System.Text.Encoding.Default.GetString(response) : "1.0.0";
                        Android.Util.Log.Debug("Trace_BLE", "CHARACTERISTIC_FIRMWARE_REVISION_UUID + " + device.FirmwareRevision);
                        value = device.FirmwareRevision.ToString();
                        break;
                    case "00002a28-0000-1000-8000-00805f9b34fb":
                        device.SoftwareRevision = response != null ? System.Text.Encoding.Default.GetString(response) : string.Empty;
                        Android.Util.Log.Debug("Trace_BLE", "CHARACTERISTIC_SOFTWARE_REVISION_UUID + " + device.SoftwareRevision);
                        value = device.SoftwareRevision.ToString();
                        break;
                    case "00002a19-0000-1000-8000-00805f9b34fb":
                        // Only the first byte is used; a null or empty response gives 0.
                        device.BatteryLevel = (ushort)(response != null && response.Length > 0 ? response[0] : 0);
                        value = device.BatteryLevel.ToString();
                        break;
                    case "200014af-0169-4677-ad3f-049934943c8d":
                        device.DeviceNickName = response != null ? System.Text.Encoding.Default.GetString(response) : string.Empty;
                        value = device.DeviceNickName;
                        break;
                    case "500014af-0169-4677-ad3f-049934943c8d":
                        device.ParseCommonData(response);
                        value = response;
                        break;
                    case "20003c0a-82a0-4294-b234-acebc6cef5b7":
                        device.ParseRSData(response);

                        break;
                    case "db508d2f-548a-4231-9f85-50d6cd6a9836":
                        value = response != null ? BitConverter.ToInt32(response, 0) : 0;
                        break;
                    case "2000b559-d71f-4bae-889c-e85c8e9e3693":
                        value = response;
                        break;
                    case "200031b3-3f5c-4990-a64d-e2dff34464ac":
                        device.ParseCTData(response);
                        break;
                    case "400031b3-3f5c-4990-a64d-e2dff34464ac":
                        value = response;
                        break;

                    case "2000d6e1-924b-45cd-a71b-341d960a24ae":
                        device.ParseFSData(response);
                        break;
                    case "2000469c-36ec-4019-8a6a-88630322baa6":
                        device.ParseFSData(response);
                        break;
                }


                return value;
            }


            /// <summary>
            /// During the walk every read updates the model and moves the walk on, whatever the
            /// status. After the walk, only reads with a registered callback are handled. The
            /// callback is removed before it is invoked, and a failed status still carries the
            /// parsed value.
            /// </summary>
            public override void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [GeneratedEnum] GattStatus status)
            {
                if (_isFetchingData)
                {
                    ReadCharacteristic(characteristic);
                    FetchData(gatt);
                }
                else
                {
                    string uuid = characteristic.Uuid.ToString();
                    if (_readCharacteristicCallback.ContainsKey(uuid))
                    {
                        object value = ReadCharacteristic(characteristic);
                        Log.Debug("CheckPointer", "ReadCharacteristics with result " + value);
                        BLECharacteristicInteractionDelegate callback = _readCharacteristicCallback[uuid];
                        _readCharacteristicCallback.Remove(uuid);
                        BLEResponseStatus bLEResponseStatus = status == GattStatus.Success ? BLEResponseStatus.Success : BLEResponseStatus.Faile;
                        callback.Invoke(new BLEResult() { Result = value, Status = bLEResponseStatus });
                    }
                }

            }

            /// <summary>
            /// A registered write callback is removed and invoked once with the status and whatever
            /// ReadCharacteristic parses from the characteristic's current value. The delete-bond
            /// characteristic is checked only when no callback is registered for it.
            /// </summary>
            public override void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [GeneratedEnum] GattStatus status)
            {
                Log.Debug("Trace_BLE", "OnCharacteristicWrite + " + characteristic.Uuid.ToString() + " status " + status);
                string uuid = characteristic.Uuid.ToString();

                if (_writeCharacteristicCallback.ContainsKey(uuid))
                {
                    object value = ReadCharacteristic(characteristic);
                    BLECharacteristicInteractionDelegate callback = _writeCharacteristicCallback[uuid];
                    _writeCharacteristicCallback.Remove(uuid);

                    BLEResponseStatus bLEResponseStatus = status == GattStatus.Success ? BLEResponseStatus.Success : BLEResponseStatus.Faile;
                    callback.Invoke(new BLEResult() { Result = value, Status = bLEResponseStatus });
                    return;
                }

                if (uuid.Equals("100014af-0169-4677-ad3f-049934943c8d"))
                {
                    Log.Debug("Trace_BLE", "OnCharacteristicWrite delete bond");
                    // After this write, the next disconnect is treated as intentional. The GATT is
                    // closed and Disconnected is reported instead of ConnectFail.
                    _isDeleteBond = true;
                }

            }

            /// <summary>
            /// Notifications from the command response characteristic go to the command handler;
            /// all others go to the callbacks registered by UUID.
            /// </summary>
            public override void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
            {
                if (characteristic.Uuid.Equals(UUID.FromString("2000d505-1623-455e-9c02-07c04640b377")))
                {
                    HandleCommandServiceResponse(characteristic);
                }
                else
                {
                    HandleNotifyingCharactersitic(gatt, characteristic);
                }
            }

            /// <summary>
            /// Passes the raw value with Success status to the callback registered for this UUID.
            /// Notifications with no callback are dropped.
            /// </summary>
            private void HandleNotifyingCharactersitic(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
            {
                if (_notifyCharacteristicCallback.ContainsKey(characteristic.Uuid.ToString()))
                {
                    BLEResponseStatus status = BLEResponseStatus.Success;
                    byte[] value = characteristic.GetValue();

                    var callback = _notifyCharacteristicCallback[characteristic.Uuid.ToString()];
                    callback?.Invoke(new BLEResult() { Result = value, Status = status });
                }
            }

            /// <summary>
            /// Turns a command response into a result. A 3-character reply gives ACK_STRING,
            /// NAK_STRING with Faile, or its first character. A longer reply is cut by its last two
            /// characters, so "ABCDE" gives "ABC". Fewer than 3 characters give Faile with a null
            /// result.
            /// </summary>
            private void HandleCommandServiceResponse(BluetoothGattCharacteristic characteristic)
            {
                if (characteristic.Uuid.Equals(UUID.FromString("2000d505-1623-455e-9c02-07c04640b377")))
                {
                    if (DidWriteCommandCallback != null)
                    {
                        char[] c_arr = Encoding.ASCII.GetChars(characteristic.GetValue());

                        object value = null;
                        BLEResponseStatus status = BLEResponseStatus.Success;

                        if (c_arr.Length == 3)
                        {
                            if (c_arr[0].Equals(BLECommand.ACK))
                            {
                                value = BLECommand.ACK_STRING;
                            }
                            else if (c_arr[0].Equals(BLECommand.NAK))
                            {
                                value = BLECommand.NAK_STRING;
                                status = BLEResponseStatus.Faile;
                            }
                            else
                            {
                                value = Encoding.ASCII.GetString(characteristic.GetValue());
                                value = (value as string).Substring(0, 1);
                            }
                        }
                        else if (c_arr.Length > 3)
                        {
                            value = Encoding.ASCII.GetString(characteristic.GetValue());
                            value = (value as string).Substring(0, c_arr.Length - 2);
                        }
                        else
                        {
                            status = BLEResponseStatus.Faile;
                            value = null;
                        }
                        DidWriteCommandCallback?.Invoke(new BLEResult() { Result = value, Status = status });
                    }
                }
            }

            public override void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, [GeneratedEnum] GattStatus status)
            {
                Android.Util.Log.Debug("Trace_BLE", "OnDescriptorWrite " + notifyCharStep + " done");

                // Descriptor writes count as part of the connection sequence only while fetching.
                // Discovered is reported after the last one, so listeners see it only once every
                // subscription is in place.
                if (_isFetchingData)
                {
                    // Example with two subscriptions: FetchData writes index 0; this callback
                    // raises the index to 1, which is below 2, so index 1 is written; the next
                    // callback raises it to 2 and reports Discovered. The write status is not
                    // checked.
                    notifyCharStep++;
                    if (notifyCharStep < _notityCharacteristics.Count)
                    {
                        Log.Debug("Trace_BLE", "Continue write " + notifyCharStep + " - " + _notityCharacteristics[notifyCharStep].Uuid);
                        BluetoothGattCharacteristic characteristic = _notityCharacteristics[notifyCharStep];
                        RegisterNotifyCharacteristic(characteristic, gatt);
                    }
                    else
                    {
                        Log.Debug("Trace_BLE", "OnDescriptorWrite Finish");
                        _isFetchingData = false;
                        Callback(BLEState.Discovered);
                        notifyCharStep = 0;
                    }
                }
            }
        }

    }
}
