// Stand-in for Mono.Android's Android.Bluetooth.LE: the LE scanner, its callback, results, scan
// records, settings and filters. While a scan runs, each fake tool that advertises is reported
// about three times a second, on the main thread, as Android's scanner does.
using System.Collections.Generic;
using System.Linq;
using Android.Bluetooth.Fake;
using Android.OS;

namespace Android.Bluetooth.LE
{
    public enum ScanCallbackType
    {
        AllMatches = 1,
    }

    public enum ScanMode
    {
        LowLatency = 2,
    }

    public abstract class ScanCallback : Java.Lang.Object
    {
        public virtual void OnScanResult(ScanCallbackType callbackType, ScanResult result)
        {
        }
    }

    public sealed class ScanResult : Java.Lang.Object
    {
        internal ScanResult(BluetoothDevice device, ScanRecord record)
        {
            Device = device;
            ScanRecord = record;
        }

        public BluetoothDevice Device { get; }

        public ScanRecord ScanRecord { get; }

        /// <summary>
        /// Fixed at -60 and internal in this stub, unlike Android, whose ScanResult gives a public
        /// Rssi measured for each result.
        /// </summary>
        internal int Rssi => -60;
    }

    public sealed class ScanRecord : Java.Lang.Object
    {
        readonly byte[] _bytes;

        internal ScanRecord(byte[] bytes)
        {
            _bytes = bytes;
        }

        /// <summary>The raw advertisement and scan response, 62 bytes.</summary>
        public byte[] GetBytes() => _bytes;
    }

    public sealed class ScanSettings : Java.Lang.Object
    {
        public sealed class Builder : Java.Lang.Object
        {
            /// <summary>
            /// The scan mode is ignored here; Android's builder keeps it in the settings it builds.
            /// </summary>
            public Builder SetScanMode(ScanMode scanMode) => this;

            public ScanSettings Build() => new ScanSettings();
        }
    }

    public sealed class ScanFilter : Java.Lang.Object
    {
        internal ParcelUuid ServiceUuid { get; private set; }

        public sealed class Builder : Java.Lang.Object
        {
            readonly ScanFilter _filter = new ScanFilter();

            public Builder SetServiceUuid(ParcelUuid serviceUuid)
            {
                _filter.ServiceUuid = serviceUuid;
                return this;
            }

            public ScanFilter Build() => _filter;
        }
    }

    public sealed class BluetoothLeScanner : Java.Lang.Object
    {
        static readonly Dictionary<ScanCallback, IList<ScanFilter>> s_scans = new Dictionary<ScanCallback, IList<ScanFilter>>();
        static bool s_ticking;

        internal BluetoothLeScanner()
        {
        }

        /// <summary>
        /// Starting again with a callback that is already scanning replaces its filters here, while
        /// Android reports SCAN_FAILED_ALREADY_STARTED to that callback; the settings argument is
        /// ignored.
        /// </summary>
        public void StartScan(IList<ScanFilter> filters, ScanSettings settings, ScanCallback callback)
        {
            lock (s_scans)
            {
                s_scans[callback] = filters?.ToList() ?? new List<ScanFilter>();
                if (!s_ticking)
                {
                    s_ticking = true;
                    FakeRadio.Post(Tick, 0);
                }
            }
        }

        public void StopScan(ScanCallback callback)
        {
            lock (s_scans)
            {
                s_scans.Remove(callback);
            }
        }

        internal static void StopAll()
        {
            lock (s_scans)
            {
                s_scans.Clear();
            }
        }

        static void Tick()
        {
            List<KeyValuePair<ScanCallback, IList<ScanFilter>>> scans;
            lock (s_scans)
            {
                scans = s_scans.ToList();
                s_ticking = scans.Count > 0;
            }
            if (scans.Count == 0)
            {
                return;
            }
            foreach (var tool in FakeRadio.Tools.Where(t => t.PoweredOn && t.Link == null))
            {
                var result = new ScanResult(new BluetoothDevice(tool.Address), new ScanRecord(tool.ScanRecord()));
                foreach (var scan in scans.Where(s => s.Value.Count == 0 || s.Value.Any(f => f.ServiceUuid == null || f.ServiceUuid.ToString() == tool.ServiceUuid)))
                {
                    new Handler(Looper.MainLooper).Post(() =>
                    {
                        bool scanning;
                        lock (s_scans)
                        {
                            scanning = s_scans.ContainsKey(scan.Key);
                        }
                        if (scanning)
                        {
                            scan.Key.OnScanResult(ScanCallbackType.AllMatches, result);
                        }
                    });
                }
            }
            FakeRadio.Post(Tick, 300);
        }
    }
}
