// Stand-in for an FS fusion splicer: its 20-byte status packet, arc and splice counts, password
// lock, 151-byte splice-log record and events, served through the fake radio.
using System;
using System.Linq;
using System.Text;

namespace Android.Bluetooth.Fake
{
    /// <summary>An FS tool. The type "FS41" uses the 0000469c service; any other type 0000d6e1.</summary>
    public class FsTool : FakeTool
    {
        readonly string service;
        readonly string eventUuid;

        public uint ArcCount;
        public uint TotalCount;
        public DateTime? PreviousMaintenance;
        public DateTime? NextMaintenance;
        public int PairedRS;
        public int PairedCT;
        public int Mask;
        public string Password = "";
        public int LockActive;
        /// <summary>yyyyMMddHHmm.</summary>
        public string LimitDate = "000000000000";
        public int Duration;
        public int Locked;
        /// <summary>When set, the lock commands answer NAK, as on a splicer without the lock.</summary>
        public bool NoLock;
        /// <summary>The last splice-log record, 151 bytes.</summary>
        public byte[] SpliceRecord = new byte[151];

        public FsTool(string model, string serial) : base(model, serial)
        {
            string tail = model == "FS41" ? "469c-36ec-4019-8a6a-88630322baa6" : "d6e1-924b-45cd-a71b-341d960a24ae";
            service = "0000" + tail;
            eventUuid = "1000" + tail;
            Add(service, eventUuid, Notify, null);
            Add(service, "2000" + tail, Read, Packet);
            Add("0000b559-d71f-4bae-889c-e85c8e9e3693", "1000b559-d71f-4bae-889c-e85c8e9e3693", Write, null,
                data => data.SequenceEqual(new byte[] { 0, 0, 2, 0 }) ? Success : Failure);
            Add("0000b559-d71f-4bae-889c-e85c8e9e3693", "2000b559-d71f-4bae-889c-e85c8e9e3693", Read, () => SpliceRecord);
        }

        public override string ServiceUuid
        {
            get { return service; }
        }

        /// <summary>The advertised local name: the 4-character type, "_", serial padded to 16 characters.</summary>
        public override string Name
        {
            get { return Model + "_" + Serial.PadRight(16); }
        }

        /// <summary>The 20-byte FS status packet, built from the current state.</summary>
        public byte[] Packet()
        {
            return BitConverter.GetBytes(ArcCount).Concat(BitConverter.GetBytes(TotalCount))
                .Concat(Date(PreviousMaintenance)).Concat(Date(NextMaintenance))
                .Concat(new[] { (byte)PairedRS, (byte)PairedCT, (byte)Mask, (byte)0 }).ToArray();
        }

        static byte[] Date(DateTime? date)
        {
            return date == null ? new byte[4]
                : BitConverter.GetBytes((ushort)date.Value.Year).Concat(new[] { (byte)date.Value.Month, (byte)date.Value.Day }).ToArray();
        }

        protected override string OnCommand(string command, string[] args)
        {
            bool match = args.Length > 0 && args[0] == Password;
            if (NoLock && command.Contains("LOCK"))
            {
                return null;
            }
            switch (command)
            {
                case "=ISLOCKED":
                    return Locked.ToString();
                case "=LOCKDATA":
                    return LimitDate + "|" + Duration + "|" + LockActive + "|" + Locked;
                case "&LOCKDATA":
                    if (args.Length != 5 || (LockActive == 1 && !match))
                    {
                        return null;
                    }
                    Password = args[1];
                    LimitDate = args[3];
                    Duration = int.Parse(args[4]);
                    LockActive = 1;
                    return Ack;
                case "&LOCK":
                    if (!match) { return null; }
                    LockActive = 0;
                    Locked = 0;
                    return Ack;
                case "&PASS":
                    if (!match) { return null; }
                    Locked = 0;
                    return Ack;
                case "&UNLOCKMIN":
                    if (!match || args.Length != 2) { return null; }
                    Duration = int.Parse(args[1]);
                    return Ack;
                case "&NEWPASS":
                    if (!match || args.Length != 2) { return null; }
                    Password = args[1];
                    return Ack;
                case "&CLARCCNT":
                    ArcCount = 0;
                    return Ack;
            }
            return base.OnCommand(command, args);
        }

        /// <summary>The tool locks itself (as when its lock time has come).</summary>
        public void SetLocked(bool locked)
        {
            Locked = locked ? 1 : 0;
        }

        /// <summary>An arc is fired: the counts go up and event 1 is sent.</summary>
        public void Arc()
        {
            ArcCount++;
            TotalCount++;
            SendEvent(1, (int)ArcCount, (int)TotalCount);
        }

        /// <summary>The number of RS and CT tools paired with the splicer changes: event 2.</summary>
        public void SetPaired(int rs, int ct)
        {
            PairedRS = rs;
            PairedCT = ct;
            SendEvent(2, rs, ct);
        }

        /// <summary>A splice ends: its record is kept for the app to read, and event 3 is sent.</summary>
        public void FinishSplice(byte[] record)
        {
            SpliceRecord = record;
            SendEvent(3, 0, 0);
        }

        /// <summary>The mask changes: event 4.</summary>
        public void ChangeMask(int mask)
        {
            Mask = mask;
            SendEvent(4, mask, 0);
        }

        /// <summary>
        /// A 151-byte splice-log record: the time, the fibre count, and for each fibre a loss in
        /// 0.01 dB and left and right cleave angles in 0.1 degree, plus the mode title and comment.
        /// </summary>
        public static byte[] MakeSpliceRecord(DateTime time, int fibers, int loss, int angle, string mode, string comment)
        {
            var record = new byte[151];
            BitConverter.GetBytes((ushort)(time.Year - 2000)).CopyTo(record, 0);
            record[2] = (byte)time.Month;
            record[3] = (byte)time.Day;
            record[5] = (byte)time.Hour;
            record[6] = (byte)time.Minute;
            record[7] = (byte)time.Second;
            record[32] = (byte)fibers;
            for (int i = 0; i < fibers; i++)
            {
                record[33 + i] = (byte)angle;
                record[45 + i] = (byte)angle;
                BitConverter.GetBytes((short)loss).CopyTo(record, 57 + 2 * i);
            }
            Encoding.ASCII.GetBytes(mode).Take(16).ToArray().CopyTo(record, 119);
            Encoding.ASCII.GetBytes(comment).Take(16).ToArray().CopyTo(record, 135);
            return record;
        }

        void SendEvent(int id, int first, int second)
        {
            SendNotification(eventUuid, new[] { id, first, second }.SelectMany(BitConverter.GetBytes).ToArray());
        }
    }
}
