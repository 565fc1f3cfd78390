// Stand-in for a CT cleaver (CT50, CT52, CT58, SCT-A50...): its blade counter table, 20-byte
// status packet, counter commands, text commands and cut events, served through the fake radio.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Bluetooth.Fake
{
    /// <summary>A CT tool. Counters[rotation, height] hold bit 15 "limited" and a 15-bit count.</summary>
    public class CtTool : FakeTool
    {
        const string Service = "000031b3-3f5c-4990-a64d-e2dff34464ac";
        const string EventUuid = "100031b3-3f5c-4990-a64d-e2dff34464ac";

        public readonly ushort[,] Counters = new ushort[16, 3];
        /// <summary>Blade rotation position, 0 to 15.</summary>
        public int Rotation;
        /// <summary>Blade height: 0 low, 1 middle, 2 high.</summary>
        public int Height;
        public int DefaultAdd = 1;
        /// <summary>A count at or above this marks the position as limited.</summary>
        public int CleaveLimit = 1000;
        public int MotorState;
        public bool IsPositionChange, IsHeightChange, IsReplacement, IsIncorrectBladePosition;
        byte[] lastReply = new byte[2];

        public CtTool(string model, string serial) : base(model, serial)
        {
            Add(Service, EventUuid, Notify, null);
            Add(Service, "200031b3-3f5c-4990-a64d-e2dff34464ac", Read, Packet);
            Add(Service, "300031b3-3f5c-4990-a64d-e2dff34464ac", Write, null, CounterCommand);
            Add(Service, "400031b3-3f5c-4990-a64d-e2dff34464ac", Read, () => lastReply);
            AddFirmwareUpdate();
        }

        public override string ServiceUuid
        {
            get { return Service; }
        }

        /// <summary>The 20-byte CT status packet, built from the current state.</summary>
        public byte[] Packet()
        {
            var words = new[] { Rotation, Height, Counters[Rotation, Height], Battery, CleaveLimit, BatteryWarning, MotorState, 0 };
            return Words(words).Concat(new[] { IsPositionChange, IsHeightChange, IsReplacement, IsIncorrectBladePosition }.Select(b => (byte)(b ? 1 : 0))).ToArray();
        }

        static byte[] Words(IEnumerable<int> words)
        {
            return words.SelectMany(w => BitConverter.GetBytes((ushort)w)).ToArray();
        }

        /// <summary>A u16 command and its u16 parameters; the reply waits on 400031b3.</summary>
        int CounterCommand(byte[] data)
        {
            var p = Enumerable.Range(0, data.Length / 2).Select(i => (int)BitConverter.ToUInt16(data, 2 * i)).ToArray();
            bool position = p.Length >= 3 && p[1] < 16 && p[2] < 3;
            var reply = new List<int> { 0 };
            switch (p.Length > 0 ? p[0] : 0)
            {
                case 1:
                    reply.Add(position ? Counters[p[1], p[2]] : 0);
                    reply[0] = position ? 0 : 1;
                    break;
                case 2:
                    bool rotation = p.Length >= 2 && p[1] < 16;
                    reply.AddRange(Enumerable.Range(0, 3).Select(h => rotation ? (int)Counters[p[1], h] : 0));
                    reply[0] = rotation ? 0 : 1;
                    break;
                case 3:
                    reply.AddRange(Enumerable.Range(0, 48).Select(i => (int)Counters[i % 16, i / 16]));
                    break;
                case 5:
                    reply.Add(DefaultAdd);
                    break;
                case 6:
                    if (p.Length >= 2) { DefaultAdd = p[1]; } else { reply[0] = 1; }
                    break;
                case 7:
                    position = position && p.Length >= 4;
                    if (position) { Counters[p[1], p[2]] = (ushort)p[3]; }
                    reply[0] = position ? 0 : 1;
                    reply.Add(position ? p[3] : 0);
                    break;
                case 10:
                    Array.Clear(Counters, 0, Counters.Length);
                    break;
                case 11:
                    if (position) { Counters[p[1], p[2]] |= 0x8000; } else { reply[0] = 1; }
                    break;
                default:
                    reply[0] = 1;
                    break;
            }
            lastReply = Words(reply);
            return Success;
        }

        protected override string OnCommand(string command, string[] args)
        {
            switch (command)
            {
                case "&MR":
                case "&MS":
                    Rotation = (Rotation + 1) % 16;
                    FakeRadio.Post(() => SendEvent(3, 0), 100);
                    return Ack;
                case "&BH":
                    return Ack;
                case "#MD":
                    if (args.Length != 1) { return null; }
                    Model = args[0];
                    return Ack;
            }
            return base.OnCommand(command, args);
        }

        /// <summary>A cut: the count at the blade position goes up and the cut event (1) is sent.</summary>
        public void Cut()
        {
            int count = (Counters[Rotation, Height] & 0x7FFF) + DefaultAdd;
            Counters[Rotation, Height] = (ushort)((Counters[Rotation, Height] & 0x8000) | (count >= CleaveLimit ? 0x8000 : 0) | (count & 0x7FFF));
            SendEvent(1, 0);
        }

        /// <summary>The battery level changes: event 2.</summary>
        public void SetBattery(int percent)
        {
            Battery = percent;
            SendEvent(2, percent);
        }

        /// <summary>The blade is moved by hand: event 3.</summary>
        public void MoveTo(int rotation, int height)
        {
            Rotation = rotation;
            Height = height;
            SendEvent(3, 0);
        }

        /// <summary>The tool reports an error: event 0x100.</summary>
        public void Error()
        {
            SendEvent(0x100, 0);
        }

        void SendEvent(int id, int value)
        {
            SendNotification(EventUuid, Words(new[] { id, Rotation, Height, Counters[Rotation, Height] & 0x7FFF, value, 0, 0, 0 }));
        }
    }
}
