// Stand-in for Mono.Android's Android.Bluetooth GATT client: BluetoothGatt, its callback, services,
// characteristics and descriptors. Each operation reaches the fake tool and calls the app's
// BluetoothGattCallback back later on the radio's background thread, as Android does.
using System.Collections.Generic;
using System.Linq;
using Android.Bluetooth.Fake;
using Java.Util;

namespace Android.Bluetooth
{
    public abstract class BluetoothGattCallback : Java.Lang.Object
    {
        public virtual void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState)
        {
        }

        public virtual void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status)
        {
        }

        public virtual void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status)
        {
        }

        public virtual void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status)
        {
        }

        public virtual void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
        {
        }

        public virtual void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, GattStatus status)
        {
        }
    }

    public sealed class BluetoothGatt : Java.Lang.Object, IFakeLink
    {
        /// <summary>How long a connect to a tool that is off or out of range takes to fail (status 133), in milliseconds.</summary>
        public static int ConnectTimeout = 5000;

        readonly string _address;
        readonly BluetoothGattCallback _callback;
        readonly List<BluetoothGattService> _services = new List<BluetoothGattService>();
        readonly HashSet<string> _notifying = new HashSet<string>();
        readonly HashSet<string> _subscribed = new HashSet<string>();
        FakeTool _tool;
        int _attempt;
        bool _closed;

        internal BluetoothGatt(string address, BluetoothGattCallback callback)
        {
            _address = address;
            _callback = callback;
        }

        /// <summary>
        /// Android's Services gives a fresh list on each call, while this stub hands out its own
        /// list, which DiscoverServices clears and refills in place.
        /// </summary>
        public IList<BluetoothGattService> Services => _services;

        public bool Connect()
        {
            int attempt;
            lock (FakeRadio.Sync)
            {
                if (_closed || _tool != null)
                {
                    return !_closed;
                }
                attempt = ++_attempt;
            }
            FakeRadio.Post(() =>
            {
                var tool = FakeRadio.Find(_address);
                lock (FakeRadio.Sync)
                {
                    if (attempt != _attempt || _closed)
                    {
                        return;
                    }
                    if (tool != null && tool.PoweredOn && tool.Link == null)
                    {
                        _tool = tool;
                        tool.Link = this;
                        _subscribed.Clear();
                    }
                }
                if (_tool != null)
                {
                    _callback.OnConnectionStateChange(this, GattStatus.Success, ProfileState.Connected);
                }
                else
                {
                    FakeRadio.Post(() =>
                    {
                        if (attempt == _attempt && !_closed)
                        {
                            _callback.OnConnectionStateChange(this, (GattStatus)133, ProfileState.Disconnected);
                        }
                    }, ConnectTimeout);
                }
            });
            return true;
        }

        public void Disconnect()
        {
            lock (FakeRadio.Sync)
            {
                _attempt++;
                if (!Unlink())
                {
                    return;
                }
            }
            FakeRadio.Post(() =>
            {
                if (!_closed)
                {
                    _callback.OnConnectionStateChange(this, GattStatus.Success, ProfileState.Disconnected);
                }
            });
        }

        /// <summary>Releases the client: the link goes down and no callback follows.</summary>
        public void Close()
        {
            lock (FakeRadio.Sync)
            {
                _closed = true;
                _attempt++;
                Unlink();
            }
        }

        bool Unlink()
        {
            var tool = _tool;
            _tool = null;
            if (tool != null && tool.Link == this)
            {
                tool.Link = null;
            }
            return tool != null;
        }

        public bool DiscoverServices() => Run(tool =>
        {
            _services.Clear();
            foreach (var group in tool.Gatt.GroupBy(c => c.Service))
            {
                _services.Add(new BluetoothGattService(group.Key, group));
            }
            _callback.OnServicesDiscovered(this, GattStatus.Success);
        });

        public BluetoothGattService GetService(UUID uuid) => _services.FirstOrDefault(s => s.Uuid.Equals(uuid));

        /// <summary>
        /// Android also returns false while an earlier read, write or descriptor write still awaits
        /// its callback. This stub keeps no such busy state, so several operations can be queued at
        /// once, and their callbacks follow in posting order.
        /// </summary>
        public bool ReadCharacteristic(BluetoothGattCharacteristic characteristic) =>
            (characteristic.Properties & GattProperty.Read) != 0 && Run(tool =>
            {
                characteristic.SetValue(characteristic.Fake.Read());
                _callback.OnCharacteristicRead(this, characteristic, GattStatus.Success);
            });

        /// <summary>
        /// Android also accepts a characteristic whose only write property is
        /// write-without-response. This stub needs the Write property, so such a characteristic
        /// gives false here.
        /// </summary>
        public bool WriteCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            var value = characteristic.GetValue();
            return (characteristic.Properties & GattProperty.Write) != 0 && value != null && Run(tool =>
            {
                var status = (GattStatus)characteristic.Fake.Write(value);
                _callback.OnCharacteristicWrite(this, characteristic, status);
            });
        }

        /// <summary>Lets notifications of the characteristic reach the callback (the tool sends them once its CCCD is written).</summary>
        public bool SetCharacteristicNotification(BluetoothGattCharacteristic characteristic, bool enable)
        {
            lock (_notifying)
            {
                if (enable) { _notifying.Add(characteristic.Uuid.ToString()); } else { _notifying.Remove(characteristic.Uuid.ToString()); }
            }
            return true;
        }

        /// <summary>
        /// On Android the value is sent to the remote device. Here it never reaches the tool. A
        /// first byte other than zero marks the characteristic as subscribed on this client only,
        /// and the notification and indication values count alike.
        /// </summary>
        public bool WriteDescriptor(BluetoothGattDescriptor descriptor)
        {
            var value = descriptor.GetValue();
            return value != null && Run(tool =>
            {
                string uuid = descriptor.Characteristic.Uuid.ToString();
                lock (_notifying)
                {
                    if (value.Length > 0 && value[0] != 0) { _subscribed.Add(uuid); } else { _subscribed.Remove(uuid); }
                }
                _callback.OnDescriptorWrite(this, descriptor, GattStatus.Success);
            });
        }

        /// <summary>Runs the operation on the radio's thread while the link stands; false when there is no link.</summary>
        bool Run(System.Action<FakeTool> operation)
        {
            if (_tool == null)
            {
                return false;
            }
            FakeRadio.Post(() =>
            {
                var tool = _tool;
                if (tool != null && !_closed)
                {
                    operation(tool);
                }
            });
            return true;
        }

        void IFakeLink.Deliver(string characteristic, byte[] value)
        {
            FakeRadio.Post(() =>
            {
                bool wanted;
                lock (_notifying)
                {
                    wanted = _subscribed.Contains(characteristic) && _notifying.Contains(characteristic);
                }
                var target = _services.SelectMany(s => s.Characteristics).FirstOrDefault(c => c.Uuid.ToString() == characteristic);
                if (wanted && _tool != null && !_closed && target != null)
                {
                    target.SetValue(value);
                    _callback.OnCharacteristicChanged(this, target);
                }
            });
        }

        void IFakeLink.Drop(int status)
        {
            lock (FakeRadio.Sync)
            {
                _attempt++;
                _tool = null;
            }
            FakeRadio.Post(() =>
            {
                if (!_closed)
                {
                    _callback.OnConnectionStateChange(this, (GattStatus)status, ProfileState.Disconnected);
                }
            });
        }
    }

    public sealed class BluetoothGattService : Java.Lang.Object
    {
        internal BluetoothGattService(string uuid, IEnumerable<FakeCharacteristic> characteristics)
        {
            Uuid = UUID.FromString(uuid);
            Characteristics = characteristics.Select(c => new BluetoothGattCharacteristic(c)).ToList();
        }

        public UUID Uuid { get; }

        public IList<BluetoothGattCharacteristic> Characteristics { get; }

        public BluetoothGattCharacteristic GetCharacteristic(UUID uuid) => Characteristics.FirstOrDefault(c => c.Uuid.Equals(uuid));
    }

    public sealed class BluetoothGattCharacteristic : Java.Lang.Object
    {
        byte[] _value;

        internal BluetoothGattCharacteristic(FakeCharacteristic fake)
        {
            Fake = fake;
            Uuid = UUID.FromString(fake.Uuid);
            Properties = (GattProperty)fake.Properties;
            Descriptors = (Properties & GattProperty.Notify) != 0 ? new List<BluetoothGattDescriptor> { new BluetoothGattDescriptor(this) } : new List<BluetoothGattDescriptor>();
        }

        internal FakeCharacteristic Fake { get; }

        public UUID Uuid { get; }

        public GattProperty Properties { get; }

        internal IList<BluetoothGattDescriptor> Descriptors { get; }

        public BluetoothGattDescriptor GetDescriptor(UUID uuid) => Descriptors.FirstOrDefault(d => d.Uuid.Equals(uuid));

        public byte[] GetValue() => _value;

        public bool SetValue(byte[] value)
        {
            _value = value;
            return true;
        }
    }

    /// <summary>The Client Characteristic Configuration descriptor (0x2902) of a notifying characteristic.</summary>
    public sealed class BluetoothGattDescriptor : Java.Lang.Object
    {
        byte[] _value;

        internal BluetoothGattDescriptor(BluetoothGattCharacteristic characteristic)
        {
            Characteristic = characteristic;
        }

        public static IList<byte> EnableNotificationValue => new byte[] { 1, 0 };

        public static IList<byte> EnableIndicationValue => new byte[] { 2, 0 };

        public UUID Uuid { get; } = UUID.FromString("00002902-0000-1000-8000-00805f9b34fb");

        internal BluetoothGattCharacteristic Characteristic { get; }

        public byte[] GetValue() => _value;

        public bool SetValue(byte[] value)
        {
            _value = value;
            return true;
        }
    }
}
