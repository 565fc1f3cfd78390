// Stand-in for a handheld tool's Bluetooth LE side: the part that RS, CT and FS share. It
// advertises, holds its own bond flag, serves its GATT table from its own state, and answers the
// text command channel. Each tool type adds its service, its commands and its events.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Android.Bluetooth.Fake
{
    /// <summary>One characteristic of a tool: where it is, what it allows, and how it answers.</summary>
    internal class FakeCharacteristic
    {
        public string Service;
        public string Uuid;
        public int Properties;
        public Func<byte[]> Read;
        public Func<byte[], int> Write;
    }

    /// <summary>What a tool sees of the phone that is connected to it.</summary>
    internal interface IFakeLink
    {
        void Deliver(string characteristic, byte[] value);
        void Drop(int status);
    }

    /// <summary>
    /// A tool in range. Its fields are its state; tests read them and set them, and the public
    /// methods of each type make the tool do things.
    /// </summary>
    public abstract class FakeTool
    {
        protected const int Read = 2, Write = 8, Notify = 16;
        protected const int Success = 0, InvalidLength = 13, Failure = 257;
        protected const string Ack = "\u0006", Nak = "\u0015";
        const string CommandService = "0000d505-1623-455e-9c02-07c04640b377";
        const string CommonService = "000014af-0169-4677-ad3f-049934943c8d";
        const string OtaService = "82337f5f-7ddb-4025-9250-3887260bd4fe";

        internal readonly List<FakeCharacteristic> Gatt = new List<FakeCharacteristic>();
        internal IFakeLink Link;
        readonly List<byte> received = new List<byte>();
        MemoryStream ota;
        byte[] otaReceived;
        int inspectionPolls;

        public string Model;
        public string Serial;
        public readonly string Address;
        public string NickName = "";
        public string Manufacturer = "Fake tools";
        public string FirmwareRevision = "1.0.0";
        public string SoftwareRevision = "1.0.0";
        public int Battery = 80;
        public int BatteryWarning = 20;
        public int AmbientTemperature = 25;
        public int PowerOffTime = 5;
        public bool PoweredOn = true;
        /// <summary>The tool's own bond flag, advertised in its scan record.</summary>
        public bool Bonded;
        /// <summary>When set, the tool refuses to bond.</summary>
        public bool RefusePairing;
        /// <summary>Number of "in progress" answers an inspection gives before its result.</summary>
        public int InspectionPolls = 2;
        public string InspectionResult = "0";
        /// <summary>The version the tool reports after it loads a flashed host image.</summary>
        public string NextFirmwareVersion;
        /// <summary>The firmware update control byte (0 start, 3 confirm, 0x77 load) that the tool refuses, or -1.</summary>
        public int RefusedUpdateControl = -1;
        /// <summary>The host image last loaded by a firmware update.</summary>
        public byte[] FlashedHost;
        /// <summary>Every text command received, without its CR LF.</summary>
        public readonly List<string> Commands = new List<string>();

        protected FakeTool(string model, string serial)
        {
            Model = model;
            Serial = serial.Trim();
            ulong hash = 14695981039346656037;
            foreach (char c in model + serial)
            {
                hash = (hash ^ c) * 1099511628211;
            }
            Address = "02:" + string.Join(":", Enumerable.Range(0, 5).Select(i => ((byte)(hash >> (8 * i))).ToString("X2")));
            Add("00001800-0000-1000-8000-00805f9b34fb", "00002a00-0000-1000-8000-00805f9b34fb", Read, () => Text(Model));
            Add("00001800-0000-1000-8000-00805f9b34fb", "00002a01-0000-1000-8000-00805f9b34fb", Read, () => new byte[2]);
            Add("0000180a-0000-1000-8000-00805f9b34fb", "00002a29-0000-1000-8000-00805f9b34fb", Read, () => Text(Manufacturer));
            Add("0000180a-0000-1000-8000-00805f9b34fb", "00002a24-0000-1000-8000-00805f9b34fb", Read, () => Text(Model));
            Add("0000180a-0000-1000-8000-00805f9b34fb", "00002a25-0000-1000-8000-00805f9b34fb", Read, () => Text(Serial));
            Add("0000180a-0000-1000-8000-00805f9b34fb", "00002a26-0000-1000-8000-00805f9b34fb", Read, () => Text(FirmwareRevision));
            Add("0000180a-0000-1000-8000-00805f9b34fb", "00002a28-0000-1000-8000-00805f9b34fb", Read, () => Text(SoftwareRevision));
            Add("0000180f-0000-1000-8000-00805f9b34fb", "00002a19-0000-1000-8000-00805f9b34fb", Read, () => new[] { (byte)Battery });
            Add(CommonService, "100014af-0169-4677-ad3f-049934943c8d", Write, null, DeleteBond);
            Add(CommonService, "200014af-0169-4677-ad3f-049934943c8d", Read | Write, () => Text(NickName), WriteNickName);
            Add(CommonService, "300014af-0169-4677-ad3f-049934943c8d", Notify, null);
            Add(CommonService, "400014af-0169-4677-ad3f-049934943c8d", Notify, null);
            Add(CommonService, "500014af-0169-4677-ad3f-049934943c8d", Read,
                () => BitConverter.GetBytes((short)AmbientTemperature).Concat(BitConverter.GetBytes((ushort)PowerOffTime)).ToArray());
            Add(CommandService, "1000d505-1623-455e-9c02-07c04640b377", Write, null, WriteCommand);
            Add(CommandService, "2000d505-1623-455e-9c02-07c04640b377", Notify, null);
        }

        /// <summary>The service UUID the tool advertises.</summary>
        public abstract string ServiceUuid { get; }

        /// <summary>The advertised local name: type, "-", serial padded to 8 characters.</summary>
        public virtual string Name
        {
            get { return Model + "-" + Serial.PadRight(8); }
        }

        /// <summary>Whether a phone is connected to the tool.</summary>
        public bool IsConnected
        {
            get { return Link != null; }
        }

        /// <summary>
        /// The scan record: flags, the local name, the appearance, the 128-bit service UUID
        /// (least significant byte first), and the maker's data with the bond flag and the MAC.
        /// </summary>
        internal byte[] ScanRecord()
        {
            var name = Encoding.ASCII.GetBytes(Name);
            var record = new List<byte> { 2, 1, 6, (byte)(name.Length + 1), 9 };
            record.AddRange(name);
            record.AddRange(new byte[] { 3, 0x19, 0, 0, 17, 7 });
            string hex = ServiceUuid.Replace("-", "");
            record.AddRange(Enumerable.Range(0, 16).Select(i => Convert.ToByte(hex.Substring(30 - 2 * i, 2), 16)));
            record.AddRange(new byte[] { 10, 0xFF, 0xFF, 0xFF, (byte)(Bonded ? 1 : 0) });
            record.AddRange(Address.Split(':').Select(b => Convert.ToByte(b, 16)));
            record.AddRange(new byte[Math.Max(0, 62 - record.Count)]);
            return record.ToArray();
        }

        protected void Add(string service, string uuid, int properties, Func<byte[]> read, Func<byte[], int> write = null)
        {
            Gatt.Add(new FakeCharacteristic { Service = service, Uuid = uuid, Properties = properties, Read = read, Write = write });
        }

        /// <summary>Adds the host firmware update service: control bytes 00 init, 03 done, 77 load.</summary>
        protected void AddFirmwareUpdate()
        {
            Add(OtaService, "75d368d7-0368-436b-bbd8-75bceb932db5", Write, null, WriteUpdateControl);
            Add(OtaService, "b2835d99-316a-47e8-b80d-f50ded20c54a", Write, null, data =>
            {
                if (ota == null || data.Length > 32)
                {
                    return Failure;
                }
                ota.Write(data, 0, data.Length);
                return Success;
            });
        }

        protected static byte[] Text(string text)
        {
            return Encoding.UTF8.GetBytes(text ?? "");
        }

        /// <summary>Sends a notification to the connected phone, if any.</summary>
        protected void SendNotification(string uuid, byte[] value)
        {
            var link = Link;
            if (link != null)
            {
                link.Deliver(uuid, value);
            }
        }

        /// <summary>Switches the tool off: it drops its link and stops advertising.</summary>
        public void PowerOff()
        {
            PoweredOn = false;
            DropLink(8);
        }

        public void PowerOn()
        {
            PoweredOn = true;
        }

        internal void DropLink(int status)
        {
            var link = Link;
            Link = null;
            if (link != null)
            {
                link.Drop(status);
            }
        }

        int DeleteBond(byte[] data)
        {
            Bonded = false;
            FakeRadio.Post(() => DropLink(19), 50);
            return Success;
        }

        int WriteNickName(byte[] data)
        {
            if (data.Length > 8)
            {
                return InvalidLength;
            }
            NickName = Encoding.UTF8.GetString(data);
            return Success;
        }

        int WriteUpdateControl(byte[] data)
        {
            if (data.Length != 1)
            {
                return InvalidLength;
            }
            if (data[0] == RefusedUpdateControl)
            {
                return Failure;
            }
            if (data[0] == 0)
            {
                ota = new MemoryStream();
                return Success;
            }
            if (data[0] == 3 && ota != null)
            {
                otaReceived = ota.ToArray();
                ota = null;
                return Success;
            }
            if (data[0] == 0x77 && otaReceived != null)
            {
                FlashedHost = otaReceived;
                otaReceived = null;
                // The tool restarts with the new host: the link drops, and it advertises again.
                FakeRadio.Post(() =>
                {
                    SoftwareRevision = NextFirmwareVersion ?? SoftwareRevision;
                    DropLink(8);
                }, 300);
                return Success;
            }
            return Failure;
        }

        int WriteCommand(byte[] data)
        {
            received.AddRange(data);
            int end;
            while ((end = IndexOfLineEnd()) >= 0)
            {
                string line = Encoding.UTF8.GetString(received.Take(end).ToArray());
                received.RemoveRange(0, end + 2);
                Commands.Add(line);
                string[] parts = line.Length > 0 ? line.Substring(1).Split('|') : new[] { "" };
                string reply = line.Length > 0 ? OnCommand(line.Substring(0, 1) + parts[0], parts.Skip(1).ToArray()) : null;
                SendNotification("2000d505-1623-455e-9c02-07c04640b377", Encoding.ASCII.GetBytes((reply ?? Nak) + "\r\n"));
            }
            return Success;
        }

        int IndexOfLineEnd()
        {
            for (int i = 0; i + 1 < received.Count; i++)
            {
                if (received[i] == '\r' && received[i + 1] == '\n')
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Answers one text command (header and id, e.g. "#WV", then its parameters): Ack, a
        /// value, or null for NAK. This part knows the commands that every tool shares.
        /// </summary>
        protected virtual string OnCommand(string command, string[] args)
        {
            switch (command)
            {
                case "#SR":
                    if (args.Length != 1 || Encoding.UTF8.GetByteCount(args[0]) != 6)
                    {
                        return null;
                    }
                    Serial = args[0];
                    return Ack;
                case "#WV":
                    return Set(args, 0, 99, v => BatteryWarning = v);
                case "&CHI":
                case "&COI":
                case "&AS":
                    inspectionPolls = InspectionPolls;
                    return Ack;
                case "%CHI":
                case "%COI":
                case "%AS":
                    return inspectionPolls-- > 0 ? "1" : InspectionResult;
            }
            return null;
        }

        /// <summary>Stores the one integer parameter when it lies in [min, max]; Ack, or null for NAK.</summary>
        protected static string Set(string[] args, int min, int max, Action<int> store)
        {
            int value;
            if (args.Length != 1 || !int.TryParse(args[0], out value) || value < min || value > max)
            {
                return null;
            }
            store(value);
            return Ack;
        }
    }
}
