// Stand-in for Mono.Android's Android.OS.Looper and Handler: one main thread that runs a queue of
// messages in time order (Post, PostDelayed). Async continuations started on it come back to it.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
    public sealed class Looper : Java.Lang.Object
    {
        static readonly object s_lock = new object();
        static Looper s_main;

        readonly object _lock = new object();
        readonly List<(long When, long Seq, Action Action)> _queue = new List<(long, long, Action)>();
        readonly System.Diagnostics.Stopwatch _clock = System.Diagnostics.Stopwatch.StartNew();
        long _seq;
        bool _busy;
        bool _quit;

        Looper()
        {
            Thread = new Thread(Loop) { Name = "main", IsBackground = true };
            Thread.Start();
        }

        /// <summary>The main looper; its thread starts on first use, and again after <see cref="Quit"/>.</summary>
        public static Looper MainLooper
        {
            get
            {
                lock (s_lock)
                {
                    return s_main ?? (s_main = new Looper());
                }
            }
        }

        public static Looper MyLooper()
        {
            var main = s_main;
            return main != null && main.IsCurrentThread ? main : null;
        }

        public Thread Thread { get; }

        public bool IsCurrentThread => Thread.CurrentThread == Thread;

        /// <summary>Exceptions thrown by queued work; each is also printed. Android would crash the app.</summary>
        public List<Exception> Exceptions { get; } = new List<Exception>();

        internal void Enqueue(Action action, long delayMillis)
        {
            lock (_lock)
            {
                _queue.Add((_clock.ElapsedMilliseconds + Math.Max(0, delayMillis), _seq++, action));
                _queue.Sort((a, b) => a.When != b.When ? a.When.CompareTo(b.When) : a.Seq.CompareTo(b.Seq));
                Monitor.PulseAll(_lock);
            }
        }

        internal void Remove(Action action)
        {
            lock (_lock)
            {
                _queue.RemoveAll(m => m.Action == action);
            }
        }

        bool HasDueWork => _busy || (_queue.Count > 0 && _queue[0].When <= _clock.ElapsedMilliseconds);

        /// <summary>
        /// Waits until nothing is running and nothing is due on the queue (later delayed work does
        /// not count). Returns false on timeout. Must not be called on the main thread.
        /// </summary>
        public bool WaitIdle(TimeSpan timeout)
        {
            var end = _clock.Elapsed + timeout;
            lock (_lock)
            {
                while (HasDueWork && !_quit)
                {
                    var left = end - _clock.Elapsed;
                    if (left <= TimeSpan.Zero)
                    {
                        return false;
                    }

                    Monitor.Wait(_lock, left < TimeSpan.FromMilliseconds(20) ? left : TimeSpan.FromMilliseconds(20));
                }
            }

            return true;
        }

        /// <summary>Stops the thread after the running message; the next <see cref="MainLooper"/> is a new one.</summary>
        public void Quit()
        {
            lock (_lock)
            {
                _quit = true;
                _queue.Clear();
                Monitor.PulseAll(_lock);
            }

            lock (s_lock)
            {
                if (s_main == this)
                {
                    s_main = null;
                }
            }
        }

        void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(this));
            while (true)
            {
                Action action;
                lock (_lock)
                {
                    _busy = false;
                    Monitor.PulseAll(_lock);
                    while (!_quit && (_queue.Count == 0 || _queue[0].When > _clock.ElapsedMilliseconds))
                    {
                        long wait = _queue.Count == 0 ? 1000 : _queue[0].When - _clock.ElapsedMilliseconds;
                        Monitor.Wait(_lock, (int)Math.Max(1, Math.Min(wait, 1000)));
                    }

                    if (_quit)
                    {
                        return;
                    }

                    action = _queue[0].Action;
                    _queue.RemoveAt(0);
                    _busy = true;
                }

                try
                {
                    action();
                }
                catch (Exception e)
                {
                    lock (_lock)
                    {
                        Exceptions.Add(e);
                    }

                    Console.Error.WriteLine("EXCEPTION on main thread: " + e);
                }
            }
        }

        sealed class LooperSynchronizationContext : SynchronizationContext
        {
            readonly Looper _looper;

            public LooperSynchronizationContext(Looper looper)
            {
                _looper = looper;
            }

            public override void Post(SendOrPostCallback d, object state) => _looper.Enqueue(() => d(state), 0);

            public override void Send(SendOrPostCallback d, object state)
            {
                if (_looper.IsCurrentThread)
                {
                    d(state);
                    return;
                }

                using (var done = new ManualResetEventSlim())
                {
                    _looper.Enqueue(() => { try { d(state); } finally { done.Set(); } }, 0);
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public class Handler : Java.Lang.Object
    {
        /// <summary>Binds to the calling thread's looper; off the main thread this is the main looper too.</summary>
        public Handler() : this(Looper.MyLooper() ?? Looper.MainLooper)
        {
        }

        public Handler(Looper looper)
        {
            Looper = looper;
        }

        public Looper Looper { get; }

        public bool Post(Action action)
        {
            Looper.Enqueue(action, 0);
            return true;
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            Looper.Enqueue(action, delayMillis);
            return true;
        }

        public void RemoveCallbacks(Action action) => Looper.Remove(action);
    }
}
