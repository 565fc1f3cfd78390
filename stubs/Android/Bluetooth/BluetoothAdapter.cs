// Stand-in for Mono.Android's Android.Bluetooth adapter side: BluetoothAdapter (always on, its
// bonded devices, the legacy LE scan), BluetoothManager (the "bluetooth" system service) and the
// enums the app names. The fake tools in range (Android.Bluetooth.Fake) stand behind them.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Android.Bluetooth.Fake;
using Android.Bluetooth.LE;
using Android.Content;

namespace Android.Bluetooth
{
    public enum GattStatus
    {
        Success = 0,
    }

    public enum ProfileState
    {
        Disconnected = 0,
        Connecting = 1,
        Connected = 2,
        Disconnecting = 3,
    }

    public enum ProfileType
    {
        Gatt = 7,
    }

    [System.Flags]
    public enum GattProperty
    {
        Read = 2,
        Write = 8,
        Notify = 16,
        Indicate = 32,
    }

    public enum BluetoothTransports
    {
        Auto = 0,
        Le = 2,
    }

    public enum Bond
    {
        None = 10,
        Bonding = 11,
        Bonded = 12,
    }

    public sealed class BluetoothAdapter : Java.Lang.Object
    {
        static readonly BluetoothAdapter s_default = new BluetoothAdapter();
        readonly Dictionary<ILeScanCallback, ScanCallback> _leScans = new Dictionary<ILeScanCallback, ScanCallback>();

        BluetoothAdapter()
        {
        }

        public static BluetoothAdapter DefaultAdapter => s_default;

        /// <summary>The radio of the stand-in is always on.</summary>
        public bool IsEnabled => true;

        public bool Enable() => true;

        public BluetoothLeScanner BluetoothLeScanner { get; } = new BluetoothLeScanner();

        /// <summary>The devices the phone holds a bond with.</summary>
        public ICollection<BluetoothDevice> BondedDevices => FakeRadio.PhoneBonds.Select(a => new BluetoothDevice(a)).ToList();

        /// <summary>As Android: six upper-case hex pairs joined by colons.</summary>
        public static bool CheckBluetoothAddress(string address) =>
            address != null && System.Text.RegularExpressions.Regex.IsMatch(address, "^[0-9A-F]{2}(:[0-9A-F]{2}){5}$");

        /// <summary>As Android, an address that fails CheckBluetoothAddress throws.</summary>
        public BluetoothDevice GetRemoteDevice(string address) => CheckBluetoothAddress(address)
            ? new BluetoothDevice(address)
            : throw new Java.Lang.IllegalArgumentException(address + " is not a valid Bluetooth address");

        /// <summary>The legacy scan; as on Android, it runs on the LE scanner and calls back on the main thread.</summary>
        public bool StartLeScan(ILeScanCallback callback)
        {
            lock (_leScans)
            {
                if (!_leScans.TryGetValue(callback, out var scan))
                {
                    _leScans[callback] = scan = new LeScanCallback(callback);
                }
                BluetoothLeScanner.StartScan(new List<ScanFilter>(), null, scan);
            }
            return true;
        }

        public void StopLeScan(ILeScanCallback callback)
        {
            lock (_leScans)
            {
                if (_leScans.TryGetValue(callback, out var scan))
                {
                    _leScans.Remove(callback);
                    BluetoothLeScanner.StopScan(scan);
                }
            }
        }

        public interface ILeScanCallback : Android.Runtime.IJavaObject
        {
            void OnLeScan(BluetoothDevice device, int rssi, byte[] scanRecord);
        }

        sealed class LeScanCallback : ScanCallback
        {
            readonly ILeScanCallback _callback;

            public LeScanCallback(ILeScanCallback callback)
            {
                _callback = callback;
            }

            public override void OnScanResult(ScanCallbackType callbackType, ScanResult result) => _callback.OnLeScan(result.Device, result.Rssi, result.ScanRecord.GetBytes());
        }
    }

    public sealed class BluetoothManager : Java.Lang.Object
    {
#pragma warning disable CA2255 // registers the "bluetooth" system service when the stand-in loads
        [ModuleInitializer]
        internal static void Register() => Context.SystemServiceFactories[Context.BluetoothService] = context => new BluetoothManager();

        /// <summary>Connected while a GATT client of the phone holds a link with the tool.</summary>
        public ProfileState GetConnectionState(BluetoothDevice device, ProfileType profile) =>
            FakeRadio.Find(device.Address)?.Link != null ? ProfileState.Connected : ProfileState.Disconnected;
    }
}
