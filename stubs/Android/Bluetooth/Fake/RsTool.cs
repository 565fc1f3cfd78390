// Stand-in for an RS ribbon stripper (RS02, RS03, RS03-80): its settings, counts, 20-byte status
// packet, text commands and heating events, served through the fake radio.
using System;
using System.Linq;

namespace Android.Bluetooth.Fake
{
    /// <summary>An RS tool. The setting fields hold the values that its status packet and commands give.</summary>
    public class RsTool : FakeTool
    {
        const string Service = "00003c0a-82a0-4294-b234-acebc6cef5b7";
        const string EventUuid = "10003c0a-82a0-4294-b234-acebc6cef5b7";

        public uint StripCount;
        public uint TotalStripCount;
        public uint BladeWarning;
        public int HeaterTemperature = 25;
        public int HeaterStatus;
        public int LidStatus = 1;
        public int BuzzerVolume;
        /// <summary>Eight characters of 0/1; character i is bit 7 - i of the packet's flag byte.</summary>
        public string BuzzerFlags;
        public int EcoMode;
        /// <summary>0 to 3; the app shows 1 to 4.</summary>
        public int HeatLevel;
        public int PreHeatLevel;
        public int HeatTimeExtension;
        /// <summary>The regular completion time of a heating cycle, in seconds.</summary>
        public int CompletionTime;

        public RsTool(string model, string serial) : base(model, serial)
        {
            Add(Service, EventUuid, Notify, null);
            Add(Service, "20003c0a-82a0-4294-b234-acebc6cef5b7", Read, Packet);
            AddFirmwareUpdate();
            RestoreDefaults();
        }

        public override string ServiceUuid
        {
            get { return Service; }
        }

        /// <summary>The settings and nickname as shipped; &amp;INIT brings them back.</summary>
        void RestoreDefaults()
        {
            NickName = "";
            PowerOffTime = 5;
            BatteryWarning = 20;
            BladeWarning = 0;
            BuzzerVolume = 5;
            BuzzerFlags = "01111111";
            EcoMode = 0;
            HeatLevel = 1;
            PreHeatLevel = 0;
            HeatTimeExtension = 0;
            CompletionTime = 30;
        }

        /// <summary>The 20-byte RS status packet, built from the current state.</summary>
        public byte[] Packet()
        {
            byte flags = (byte)Enumerable.Range(0, 8).Sum(i => BuzzerFlags[i] == '1' ? 1 << (7 - i) : 0);
            return BitConverter.GetBytes(StripCount).Concat(BitConverter.GetBytes(BladeWarning))
                .Concat(BitConverter.GetBytes((ushort)HeaterTemperature))
                .Concat(new[] { HeaterStatus, LidStatus, BatteryWarning, BuzzerVolume, flags, EcoMode, HeatLevel, PreHeatLevel, HeatTimeExtension, CompletionTime }.Select(v => (byte)v))
                .ToArray();
        }

        protected override string OnCommand(string command, string[] args)
        {
            string arg = args.Length > 0 ? args[0] : "";
            switch (command)
            {
                case "#OF": return Set(args, 0, 10, v => PowerOffTime = v);
                case "#BV": return Set(args, 0, 10, v => BuzzerVolume = v);
                case "#HL": return Set(args, 0, 3, v => HeatLevel = v);
                case "#HH": return Set(args, 0, 10, v => PreHeatLevel = v);
                case "#EC": return Set(args, 0, 1, v => EcoMode = v);
                case "#HT": return Set(args, 1, 60, v => CompletionTime = v);
                case "#WB": return Set(args, 0, 300000, v => BladeWarning = (uint)v);
                case "#HE": return Set(args, 0, 60, v => HeatTimeExtension = v);
                case "#BF":
                    if (arg.Length != 8 || arg.Any(c => c != '0' && c != '1'))
                    {
                        return null;
                    }
                    BuzzerFlags = arg;
                    return Ack;
                case "#CM":
                    Model = arg;
                    return Ack;
                case "%OF": return PowerOffTime.ToString();
                case "%BF": return BuzzerFlags;
                case "%BV": return BuzzerVolume.ToString();
                case "%HL": return HeatLevel.ToString();
                case "%HH": return PreHeatLevel.ToString();
                case "%EC": return EcoMode.ToString();
                case "%HT": return CompletionTime.ToString();
                case "%SC": return StripCount.ToString();
                case "%ST": return TotalStripCount.ToString();
                case "%WB": return BladeWarning.ToString();
                case "%WV": return BatteryWarning.ToString();
                case "%HE": return HeatTimeExtension.ToString();
                case "&CL":
                    StripCount = 0;
                    return Ack;
                case "&INIT":
                    RestoreDefaults();
                    return Ack;
            }
            return base.OnCommand(command, args);
        }

        /// <summary>A heating cycle ends: the counts go up and the heating-done event (1) is sent.</summary>
        public void CompleteHeating()
        {
            StripCount++;
            TotalStripCount++;
            SendEvent(1, CompletionTime);
        }

        /// <summary>The eco mode is changed on the tool itself: event 2.</summary>
        public void ChangeEco(int mode)
        {
            EcoMode = mode;
            SendEvent(2, mode);
        }

        /// <summary>The heat level (0 to 3) is changed on the tool itself: event 3.</summary>
        public void ChangeHeatLevel(int level)
        {
            HeatLevel = level;
            SendEvent(3, level);
        }

        void SendEvent(int id, int value)
        {
            SendNotification(EventUuid, BitConverter.GetBytes((short)id).Concat(BitConverter.GetBytes((short)value)).ToArray());
        }
    }
}
