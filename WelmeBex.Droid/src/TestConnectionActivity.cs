/*
 * A test screen that finds one Bluetooth LE device by the address typed into a text box, bonds
 * with it and opens a GATT connection. OnCreate builds the layout, starts a scan and starts a
 * background ticker. The scan uses the scanner API on API 21 and up and the older adapter callback
 * below that. Every scan hit for the typed address goes through Detected, which stores the device,
 * enables Connect and stamps _timeDetected. Pressing Connect runs Pair, which connects at once if
 * the device is already bonded, or else requests a bond; BleReceiver then calls Connect when the
 * bond completes. GattCallback updates the buttons on the UI thread.
 */
using System;
using Android.App;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Android.Views;
using System.Collections.Generic;
using System.Threading;
using WelmeBex.Droid.Utils;

namespace WelmeBex.Droid
{
    [Activity(Label = "TestConnectionActivity")]
    public class TestConnectionActivity : Activity, BluetoothAdapter.ILeScanCallback, View.IOnClickListener
    {
        private BluetoothAdapter _bluetoothAdapter;

        private BluetoothLeScanner _leScanner;

        private ScanSettings _scannerSetting;

        private List<ScanFilter> _filter;

        private Button _btnConnect, _btnDisconnect;

        private EditText _txtAddress;


        private BluetoothDevice _device;

        private bool _isConnected;

        private BluetoothGatt _gatt;

        /// <summary>
        /// Starts at creation time, so until the first scan hit the ticker measures from when the
        /// activity was built.
        /// </summary>
        private DateTime _timeDetected = DateTime.Now;

        private BleReceiver _receiver;

        /// <summary>
        /// Marked volatile because the ticker thread reads it in its loop while OnDestroy sets it
        /// on the UI thread.
        /// </summary>
        private volatile bool _destroyed;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var layout = new LinearLayout(this);
            // -1 and -2 are MATCH_PARENT and WRAP_CONTENT, so each child spans the full width and
            // takes its own height.
            layout.LayoutParameters = new ViewGroup.LayoutParams(-1, -1);
            layout.Orientation = Orientation.Vertical;

            _txtAddress = new EditText(this);
            _txtAddress.LayoutParameters = new LinearLayout.LayoutParams(-1, -2);
            _txtAddress.Text = "00:0B:57:26:2C:FA";

            _btnConnect = new Button(this);
            _btnConnect.LayoutParameters = new LinearLayout.LayoutParams(-1, -2);
            _btnConnect.Text = "Connect";
            // Connect stays disabled until Detected sees the typed address in a scan result.
            _btnConnect.Enabled = false;
            // OnClick tells the buttons apart only by comparing with this id; any other clicked
            // view is treated as Disconnect.
            _btnConnect.Id = 1;

            _btnDisconnect = new Button(this);
            _btnDisconnect.LayoutParameters = new LinearLayout.LayoutParams(-1, -2);
            _btnDisconnect.Text = "Disconnect";
            _btnDisconnect.Id = 2;

            _btnConnect.SetOnClickListener(this);
            _btnDisconnect.SetOnClickListener(this);

            layout.AddView(_txtAddress);
            layout.AddView(_btnConnect);
            layout.AddView(_btnDisconnect);


            SetContentView(layout);

            StartLeScan();

            TimeTicker();

            // The receiver listens only for bond-state changes and is unregistered in OnDestroy.
            _receiver = new BleReceiver(this);
            var filter = new IntentFilter(BluetoothDevice.ActionBondStateChanged);
            RegisterReceiver(_receiver, filter);
        }

        protected override void OnDestroy()
        {
            // Set first so the ticker leaves its loop at its next check, which can be up to five
            // seconds later.
            _destroyed = true;
            UnregisterReceiver(_receiver);
            if (_gatt != null)
            {
                _gatt.Close();
                _gatt = null;
            }
            if (_bluetoothAdapter != null && _bluetoothAdapter.IsEnabled)
            {
                if (_leScanner != null)
                {
                    // The scan is stopped with the same cached callback object it was started
                    // with; LollipopScanCallback1 creates that object only once.
                    _leScanner.StopScan(LollipopScanCallback1);
                }
                else if ((int)Android.OS.Build.VERSION.SdkInt < (int)BuildVersionCodes.Lollipop)
                {
                    // Below API 21 _leScanner is never created, so the older adapter scan is
                    // stopped instead.
                    _bluetoothAdapter.StopLeScan(this);
                }
            }
            base.OnDestroy();
        }

        /// <summary>
        /// Every five seconds, while not connected, it disables Connect if the last detection is
        /// more than five seconds old. Example: device last seen at 12 s, ticker wakes at 15 s (3
        /// s, stays enabled), then at 20 s (8 s, disabled). The button change goes through
        /// RunOnUiThread because views may only be touched on the UI thread.
        /// </summary>
        private void TimeTicker()
        {
            new Thread(new ThreadStart(() =>
            {
                while (!_destroyed)
                {
                    Thread.Sleep(5000);
                    if (!_isConnected)
                    {
                        if (Math.Abs(DateTime.Now.Subtract(_timeDetected).TotalSeconds) > 5)
                        {
                            RunOnUiThread(() =>
                            {
                                _btnConnect.Enabled = false;
                            });
                        }
                    }
                }
            })).Start();
        }


        /// <summary>
        /// Reacts only to bond-state broadcasts. The bonding-to-bonded change calls Connect on the
        /// activity; unpairing and a failed bond are only logged.
        /// </summary>
        private class BleReceiver : BroadcastReceiver
        {
            private TestConnectionActivity context;

            public BleReceiver(TestConnectionActivity context)
            {
                this.context = context;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                string action = intent.Action;
                if (BluetoothDevice.ActionBondStateChanged.Equals(action))
                {
                    BluetoothDevice device = (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);
                    // The third extra for this intent is the device's previous bond state, so you can compare it to its new state.
                    int bondState = intent.GetIntExtra(BluetoothDevice.ExtraBondState, int.MinValue);
                    // int.MinValue is the fallback when an extra is missing; it matches no Bond
                    // value, so none of the branches below run.
                    int previousBondState = intent.GetIntExtra(BluetoothDevice.ExtraPreviousBondState, int.MinValue);

                    // Only a fresh bond triggers Connect here. A device that was already bonded is
                    // connected by Pair itself.
                    if (bondState == (int)Bond.Bonded && previousBondState == (int)Bond.Bonding)
                    {
                        Log.Debug("Tester_BLE_TEST", "Pair.........................");
                        this.context.Connect();
                    }
                    else if (bondState == (int)Bond.None && previousBondState == (int)Bond.Bonded)
                    {
                        Log.Debug("Tester_BLE_TEST", "Unpair.........................");
                    }
                    else if (bondState == (int)Bond.None && previousBondState == (int)Bond.Bonding)
                    {
                        Log.Debug("Tester_BLE_TEST", "Fail........................");
                    }
                }
            }
        }

        public void StartLeScan()
        {
            System.Console.WriteLine("StartLeScan.....");
            Log.Debug("Tester_BLE_TEST", "StartLeScan");
            // Reading BLAdapter is what fills _bluetoothAdapter, which the LeScanner getter uses
            // directly, so this check must come before LeScanner. With no adapter, or Bluetooth
            // off, nothing is scanned and Connect never becomes enabled.
            if (BLAdapter == null || !BLAdapter.IsEnabled)
            {
                return;
            }

            if ((int)Android.OS.Build.VERSION.SdkInt >= (int)BuildVersionCodes.Lollipop)
            {
                // _filter is an empty list, so every advertising device is reported and the
                // address match happens in the callbacks.
                LeScanner.StartScan(_filter, _scannerSetting, LollipopScanCallback1);
            }
            else
            {
                BLAdapter.StartLeScan(this);
            }
        }

        public void OnLeScan(BluetoothDevice device, int rssi, byte[] scanRecord)
        {
            // The match is an exact, case-sensitive string comparison with the text box, as in
            // LollipopScanCallback.
            if (device.Address.Equals(_txtAddress.Text))
            {
                Detected(device);
            }
        }

        public class LollipopScanCallback : ScanCallback
        {
            private TestConnectionActivity context;

            public LollipopScanCallback(TestConnectionActivity context)
            {
                this.context = context;
            }

            /// <summary>
            /// Runs for each scan result and forwards only the device whose address equals the
            /// typed text.
            /// </summary>
            public override void OnScanResult([GeneratedEnum] ScanCallbackType callbackType, ScanResult result)
            {
                if (result.Device.Address.Equals(context._txtAddress.Text))
                {
                    context.Detected(result.Device);
                }
            }
        }

        /// <summary>
        /// Keeps the device whose address is the one typed in the text box, and enables Connect.
        /// </summary>
        private void Detected(BluetoothDevice device)
        {
            if(device.Address.Equals(_txtAddress.Text))
            {
                Log.Debug("Tester_BLE_TEST", "..........................OnScanResult deviceDetected " + device.Address);
                // Each hit replaces _device and refreshes the timestamp that the ticker compares
                // against.
                _device = device;
                _btnConnect.Enabled = true;
                _timeDetected = DateTime.Now;
            }
        }

        public void OnClick(View v)
        {
            if(v.Id == _btnConnect.Id)
            {
                Pair();
            }
            else
            {
                Unpair();
            }
        }
        /// <summary>
        /// Compares addresses against the adapter's bonded set and returns false when that set is
        /// null or empty. Pair reaches this only after Detected has enabled Connect and set
        /// _device.
        /// </summary>
        public bool IsAlreadyPaired(BluetoothDevice device)
        {
            if (BLAdapter.BondedDevices != null && BLAdapter.BondedDevices.Count > 0)
            {
                foreach (var x in BLAdapter.BondedDevices)
                {
                    if (x.Address == device.Address)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private void Unpair()
        {
            // When no device was detected, it falls back to the typed address so Disconnect works
            // without a scan hit. CheckBluetoothAddress rejects text that is not a well-formed
            // address, which leaves _device null and ends the method.
            if (_device == null && BluetoothAdapter.CheckBluetoothAddress(_txtAddress.Text))
            {
                _device = BLAdapter.GetRemoteDevice(_txtAddress.Text);
            }
            if(_device == null)
            {
                return;
            }
            // removeBond is looked up and invoked through Java reflection on the device's class.
            var method = _device.Class.GetMethod("removeBond", null);
            method.Invoke(_device, null);
            Log.Debug("Tester_BLE_TEST", "Un pair ");
        }

        public void Pair()
        {
            if (IsAlreadyPaired(_device))
            {
                Log.Debug("Tester_BLE_TEST", "IsAlreadyPaired");
                Connect();
                return;
            }
            // createBond is posted to the main looper. Its outcome arrives later as a bond-state
            // broadcast handled by BleReceiver, not here.
            new Handler(Looper.MainLooper).Post(() =>
            {
                var method = _device.Class.GetMethod("createBond", null);
                method.Invoke(_device, null);
                Log.Debug("Tester_BLE_TEST", "createBond " + _device.Address);
            });
        }

        public void Connect()
        {
            // Once a GATT client exists it is reconnected instead of opening a second one.
            if (_gatt != null)
            {
                Log.Debug("Tester_BLE_TEST", "_gatt.Connect();");
                _gatt.Connect();
                return;
            }

            Log.Debug("Tester_BLE_TEST", "_device.ConnectGatt(this, false, new GattCallback(this));");
            // false is the autoConnect argument, so a direct connection attempt starts now.
            _gatt = _device.ConnectGatt(this, false, new GattCallback(this));
        }

        private class GattCallback : BluetoothGattCallback
        {
            private TestConnectionActivity context;

            public GattCallback(TestConnectionActivity context)
            {
                this.context = context;
            }

            public override void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState)
            {
                base.OnConnectionStateChange(gatt, status, newState);
                Log.Debug("Tester_BLE_TEST", "OnConnectionStateChange " + status + " " + newState);
                // The callback is not delivered on the UI thread, so the flag and button changes
                // are posted there.
                context.RunOnUiThread(() =>
                {
                    // Connected turns the button blue and disables it; Disconnected turns it grey
                    // and enables it again. Other states, such as connecting, leave the screen as
                    // it is.
                    if (newState == ProfileState.Connected)
                    {
                        context._isConnected = true;
                        context._btnConnect.SetBackgroundColor(Color.Blue);
                        context._btnConnect.Enabled = false;
                    }
                    else if (newState == ProfileState.Disconnected)
                    {
                        context._isConnected = false;
                        context._btnConnect.SetBackgroundColor(Color.Gray);
                        context._btnConnect.Enabled = true;
                    }
                });
            }
        }

        private BluetoothAdapter BLAdapter
        {
            get
            {
                // Enable() is called on every read. It asks the system to switch Bluetooth on and
                // returns whether the request was accepted; when it is refused, the default
                // adapter is fetched again.
                if (_bluetoothAdapter == null || !_bluetoothAdapter.Enable())
                {
                    _bluetoothAdapter = BluetoothAdapter.DefaultAdapter;
                    if (_bluetoothAdapter != null && !_bluetoothAdapter.Enable())
                    {
                        System.Console.WriteLine("Bluetooth is not enable");
                        // If Enable() is refused again, the Bluetooth settings screen is opened.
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
                // On API 21 and up, the scanner, a low-latency scan setting and the empty filter
                // list are created together on first read. Below API 21 this returns null.
                if (_leScanner == null && (int)Android.OS.Build.VERSION.SdkInt >= (int)BuildVersionCodes.Lollipop)
                {
                    _leScanner = _bluetoothAdapter.BluetoothLeScanner;
                     _scannerSetting = new ScanSettings.Builder().SetScanMode(Android.Bluetooth.LE.ScanMode.LowLatency).Build();
                    _filter = new List<ScanFilter>();
                }
                return _leScanner;
            }
        }


        /// <summary>
        /// Kept in a field so starting and stopping the scan pass the same object; StopScan finds
        /// the running scan by its callback.
        /// </summary>
        private LollipopScanCallback _lollipopScanCallback;
        private LollipopScanCallback LollipopScanCallback1
        {
            get
            {
                if (_lollipopScanCallback == null)
                {
                    _lollipopScanCallback = new LollipopScanCallback(this);
                }
                return _lollipopScanCallback;
            }
        }

    }
}
