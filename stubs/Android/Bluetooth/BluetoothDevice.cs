// Stand-in for Mono.Android's Android.Bluetooth.BluetoothDevice: a remote device by address, its
// GATT connection, and bonding (createBond, and the hidden removeBond that the app reaches through
// Java reflection, which also drops the link with the tool, as Android disconnects the device),
// with the bond-state broadcasts Android sends.
using System.Collections.Generic;
using Android.App;
using Android.Bluetooth.Fake;
using Android.Content;
using Android.OS;

namespace Android.Bluetooth
{
    public sealed class BluetoothDevice : Java.Lang.Object, IParcelable
    {
        public const string ActionBondStateChanged = "android.bluetooth.device.action.BOND_STATE_CHANGED";
        public const string ExtraDevice = "android.bluetooth.device.extra.DEVICE";
        public const string ExtraBondState = "android.bluetooth.device.extra.BOND_STATE";
        public const string ExtraPreviousBondState = "android.bluetooth.device.extra.PREVIOUS_BOND_STATE";

        static readonly HashSet<string> s_bonding = new HashSet<string>();

        internal BluetoothDevice(string address)
        {
            Address = address;
        }

        public string Address { get; }

        /// <summary>The tool's advertised local name; null when no tool with this address is in range.</summary>
        public string Name => FakeRadio.Find(Address)?.Name;

        public BluetoothGatt ConnectGatt(Context context, bool autoConnect, BluetoothGattCallback callback) => ConnectGatt(context, autoConnect, callback, BluetoothTransports.Auto);

        public BluetoothGatt ConnectGatt(Context context, bool autoConnect, BluetoothGattCallback callback, BluetoothTransports transport)
        {
            var gatt = new BluetoothGatt(Address, callback);
            gatt.Connect();
            return gatt;
        }

        /// <summary>
        /// Starts bonding; the outcome comes as the BOND_STATE_CHANGED broadcast. The tool refuses
        /// when it is off, set to refuse, or bonded with another phone.
        /// </summary>
        public bool CreateBond()
        {
            lock (s_bonding)
            {
                if (FakeRadio.IsBondedWithPhone(Address) || !s_bonding.Add(Address))
                {
                    return false;
                }
            }
            SendBondState(Bond.Bonding, Bond.None);
            FakeRadio.Post(() =>
            {
                var tool = FakeRadio.Find(Address);
                bool bonded = tool != null && tool.PoweredOn && !tool.RefusePairing && !tool.Bonded;
                if (bonded)
                {
                    tool.Bonded = true;
                    FakeRadio.SetPhoneBond(Address, true);
                }
                lock (s_bonding)
                {
                    s_bonding.Remove(Address);
                }
                SendBondState(bonded ? Bond.Bonded : Bond.None, Bond.Bonding);
            }, 100);
            return true;
        }

        /// <summary>
        /// Android's hidden removeBond: the phone forgets its bond and drops its link with the tool
        /// (status 22, terminated by the local host); the tool keeps its own flag.
        /// </summary>
        internal bool RemoveBond()
        {
            if (!FakeRadio.IsBondedWithPhone(Address))
            {
                return false;
            }
            FakeRadio.SetPhoneBond(Address, false);
            FakeRadio.Find(Address)?.DropLink(22);
            FakeRadio.Post(() => SendBondState(Bond.None, Bond.Bonded));
            return true;
        }

        void SendBondState(Bond state, Bond previous)
        {
            var intent = new Intent(ActionBondStateChanged);
            intent.PutExtra(ExtraDevice, this);
            intent.PutExtra(ExtraBondState, (int)state);
            intent.PutExtra(ExtraPreviousBondState, (int)previous);
            Application.Context.SendBroadcast(intent);
        }

        public override bool Equals(object obj) => obj is BluetoothDevice other && other.Address == Address;

        public override int GetHashCode() => Address.GetHashCode();

        public override string ToString() => Address;
    }
}
