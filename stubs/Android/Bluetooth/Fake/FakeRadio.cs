// Stand-in for the air between the phone and the tools: which fake tools are in range, which
// of them the phone holds a bond with, and the one background thread ("binder" thread) on which
// the Bluetooth stack calls the app back, as Android does.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace Android.Bluetooth.Fake
{
    /// <summary>
    /// The tools in range and the phone's bonds. The run names the tools in the environment
    /// setting WELMEBEX_TOOLS, comma separated (e.g. "RS03-12345678,CT50-123456,FS01_0123456789ABCDEF");
    /// a test calls <see cref="AddTool"/>.
    /// </summary>
    public static class FakeRadio
    {
        internal static readonly object Sync = new object();
        static readonly List<FakeTool> tools = new List<FakeTool>();
        static readonly HashSet<string> phoneBonds = new HashSet<string>();
        static readonly List<KeyValuePair<long, Action>> queue = new List<KeyValuePair<long, Action>>();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static Thread binder;
        static bool loaded;

        /// <summary>Delay in milliseconds before each callback of the radio.</summary>
        public static int Latency = 10;

        /// <summary>Exceptions thrown by the app's Bluetooth callbacks; each is also printed. Android would crash the app.</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        /// <summary>The tools in range, those named by WELMEBEX_TOOLS first.</summary>
        public static IList<FakeTool> Tools
        {
            get
            {
                lock (Sync)
                {
                    if (!loaded)
                    {
                        loaded = true;
                        var names = Environment.GetEnvironmentVariable("WELMEBEX_TOOLS") ?? "";
                        foreach (var name in names.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            tools.Add(CreateTool(name.Trim()));
                        }
                    }
                    return tools.ToList();
                }
            }
        }

        /// <summary>
        /// Makes a tool from its advertised name: "RS02-", "RS03-" or "RS03-80-" plus the serial
        /// gives an RS; a 4-character type, "_" and the serial an FS; any other "type-serial" a CT.
        /// </summary>
        public static FakeTool CreateTool(string name)
        {
            int dash = name.LastIndexOf('-');
            if (name.IndexOf('_') == 4)
            {
                return new FsTool(name.Substring(0, 4), name.Substring(5));
            }
            if (dash <= 0)
            {
                throw new ArgumentException("A tool name is type-serial or TYPE_serial: " + name);
            }
            string model = name.Substring(0, dash);
            if (model.StartsWith("RS"))
            {
                return new RsTool(model, name.Substring(dash + 1));
            }
            return new CtTool(model, name.Substring(dash + 1));
        }

        /// <summary>Brings a tool into range. With bondedWithPhone, the phone and the tool hold a bond already.</summary>
        public static FakeTool AddTool(FakeTool tool, bool bondedWithPhone = false)
        {
            var inRange = Tools;
            lock (Sync)
            {
                tools.Add(tool);
                if (bondedWithPhone)
                {
                    tool.Bonded = true;
                    phoneBonds.Add(tool.Address);
                }
            }
            return tool;
        }

        /// <summary>Takes a tool out of range; its link drops as when it is switched off.</summary>
        public static void RemoveTool(FakeTool tool)
        {
            lock (Sync)
            {
                tools.Remove(tool);
            }
            tool.DropLink(8);
        }

        /// <summary>Takes every tool out of range, stops every scan and forgets the phone's bonds.</summary>
        public static void Reset()
        {
            foreach (var tool in Tools)
            {
                RemoveTool(tool);
            }
            Android.Bluetooth.LE.BluetoothLeScanner.StopAll();
            lock (Sync)
            {
                phoneBonds.Clear();
            }
        }

        /// <summary>The tool in range with this address, or null.</summary>
        public static FakeTool Find(string address)
        {
            return Tools.FirstOrDefault(t => t.Address == address);
        }

        /// <summary>Whether the phone holds a bond with this address.</summary>
        public static bool IsBondedWithPhone(string address)
        {
            lock (Sync)
            {
                return phoneBonds.Contains(address);
            }
        }

        internal static IList<string> PhoneBonds
        {
            get { lock (Sync) { return phoneBonds.ToList(); } }
        }

        internal static void SetPhoneBond(string address, bool bonded)
        {
            lock (Sync)
            {
                if (bonded) { phoneBonds.Add(address); } else { phoneBonds.Remove(address); }
            }
        }

        /// <summary>
        /// Runs the action on the radio's own background thread after the delay (Latency when
        /// negative). Actions run one at a time, in the order they fall due.
        /// </summary>
        public static void Post(Action action, int delay = -1)
        {
            long due = clock.ElapsedMilliseconds + (delay < 0 ? Latency : delay);
            lock (queue)
            {
                int i = queue.Count;
                while (i > 0 && queue[i - 1].Key > due)
                {
                    i--;
                }
                queue.Insert(i, new KeyValuePair<long, Action>(due, action));
                if (binder == null)
                {
                    binder = new Thread(Run) { IsBackground = true, Name = "Binder:FakeRadio" };
                    binder.Start();
                }
                Monitor.Pulse(queue);
            }
        }

        static void Run()
        {
            while (true)
            {
                Action action;
                lock (queue)
                {
                    if (queue.Count == 0)
                    {
                        Monitor.Wait(queue);
                        continue;
                    }
                    long wait = queue[0].Key - clock.ElapsedMilliseconds;
                    if (wait > 0)
                    {
                        Monitor.Wait(queue, (int)wait);
                        continue;
                    }
                    action = queue[0].Value;
                    queue.RemoveAt(0);
                }
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    lock (Exceptions)
                    {
                        Exceptions.Add(e);
                    }
                    Console.Error.WriteLine("FakeRadio: a Bluetooth callback threw: " + e);
                }
            }
        }
    }
}
