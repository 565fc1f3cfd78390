// Stand-in for the part of Android's runtime that runs an app's process (android.app.ActivityThread):
// the data folder of the run, the bound Application, starting and finishing activities on the main
// looper, broadcasts to registered receivers, and implicit intents written to the console.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.OS;

namespace Android.App
{
    public static class ActivityThread
    {
        static readonly object s_lock = new object();
        static readonly List<Activity> s_activities = new List<Activity>();
        static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter, Context Context)> s_receivers = new List<(BroadcastReceiver, IntentFilter, Context)>();
        static readonly List<Intent> s_startedIntents = new List<Intent>();
        static AppManifest s_manifest;

        /// <summary>
        /// The one data folder of the run: setting WELMEBEX_DATA, by default "welmebex-data" under
        /// the temp folder. HOME points at it, so the app's "My Documents" is its Documents folder.
        /// </summary>
        public static string DataDirectory
        {
            get
            {
                var path = Path.GetFullPath(Environment.GetEnvironmentVariable("WELMEBEX_DATA") ?? Path.Combine(Path.GetTempPath(), "welmebex-data"));
                if (Environment.GetEnvironmentVariable("HOME") != path)
                {
                    Directory.CreateDirectory(Path.Combine(path, "Documents"));
                    Environment.SetEnvironmentVariable("HOME", path);
                }

                return path;
            }
        }

        public static Application Application { get; private set; }

        /// <summary>The activities alive, oldest first.</summary>
        public static IReadOnlyList<Activity> Activities
        {
            get
            {
                lock (s_lock)
                {
                    return s_activities.ToList();
                }
            }
        }

        /// <summary>The implicit intents started (mail, share, call, store, URI...), oldest first; a chooser gives its target.</summary>
        public static IReadOnlyList<Intent> StartedIntents
        {
            get
            {
                lock (s_lock)
                {
                    return s_startedIntents.ToList();
                }
            }
        }

        /// <summary>Raised on the main thread after an activity's OnCreate.</summary>
        public static event Action<Activity> ActivityCreated;

        public static AppManifest Manifest => s_manifest ?? (s_manifest = new AppManifest());

        /// <summary>Binds the app's Application object and runs its OnCreate on the main thread.</summary>
        public static void BindApplication(Application application)
        {
            _ = DataDirectory;
            Application = application;
            new Handler(Looper.MainLooper).Post(application.OnCreate);
        }

        internal static void StartActivity(Context context, Intent intent)
        {
            if (intent.Action == Intent.ActionChooser)
            {
                var target = (Intent)intent.GetParcelableExtra(Intent.ExtraIntent);
                Record(target, " chooser=\"" + intent.GetStringExtra(Intent.ExtraTitle) + "\"");
                return;
            }

            if (intent.ComponentType == null)
            {
                Record(intent, "");
                return;
            }

            new Handler(Looper.MainLooper).Post(() => Launch(intent));
        }

        static void Record(Intent intent, string suffix)
        {
            lock (s_lock)
            {
                s_startedIntents.Add(intent);
            }

            Console.WriteLine("INTENT " + intent + suffix);
        }

        static void Launch(Intent intent)
        {
            var activity = (Activity)Activator.CreateInstance(intent.ComponentType);
            activity.Intent = intent;
            lock (s_lock)
            {
                s_activities.Add(activity);
            }

            Console.WriteLine("ACTIVITY " + intent.ComponentType.FullName);
            activity.PerformCreate(null);
            Callbacks(c => c.OnActivityCreated(activity, null));
            ActivityCreated?.Invoke(activity);
            activity.PerformStart();
            Callbacks(c => c.OnActivityStarted(activity));
            activity.PerformResume();
            Callbacks(c => c.OnActivityResumed(activity));
        }

        static void Callbacks(Action<Application.IActivityLifecycleCallbacks> call)
        {
            foreach (var callback in Application?.LifecycleCallbacks.ToList() ?? new List<Application.IActivityLifecycleCallbacks>())
            {
                call(callback);
            }
        }

        internal static void Finish(Activity activity)
        {
            if (activity.IsFinishing)
            {
                return;
            }

            activity.IsFinishing = true;
            new Handler(Looper.MainLooper).Post(() => Destroy(activity));
        }

        static void Destroy(Activity activity)
        {
            lock (s_lock)
            {
                if (!s_activities.Remove(activity))
                {
                    return;
                }
            }

            activity.PerformPause();
            Callbacks(c => c.OnActivityPaused(activity));
            activity.PerformStop();
            Callbacks(c => c.OnActivityStopped(activity));
            activity.PerformDestroy();
            Callbacks(c => c.OnActivityDestroyed(activity));
        }

        /// <summary>
        /// Stops the app as Android kills its task: on the main thread, each live activity, newest
        /// first, gets OnPause, OnStop and OnDestroy; then the main looper quits and the state is cleared.
        /// </summary>
        public static void Stop(TimeSpan timeout)
        {
            var looper = Looper.MainLooper;
            using (var done = new System.Threading.ManualResetEventSlim())
            {
                new Handler(looper).Post(() =>
                {
                    try
                    {
                        foreach (var activity in Activities.AsEnumerable().Reverse())
                        {
                            activity.IsFinishing = true;
                            Destroy(activity);
                        }
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait(timeout);
            }

            looper.Quit();
            lock (s_lock)
            {
                s_activities.Clear();
                // Receivers on the application context stay: the process lives on, and with it the
                // services that registered them once (BluetoothLE_Android's bond receiver).
                s_receivers.RemoveAll(r => r.Context is Activity);
                s_startedIntents.Clear();
            }

            Application = null;
        }

        internal static void RegisterReceiver(Context context, BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (s_lock)
            {
                s_receivers.Add((receiver, filter, context));
            }
        }

        internal static void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (s_lock)
            {
                if (s_receivers.RemoveAll(r => r.Receiver == receiver) == 0)
                {
                    throw new Java.Lang.IllegalArgumentException("Receiver not registered: " + receiver);
                }
            }
        }

        /// <summary>Delivers the intent to each receiver whose filter has its action, on the main thread.</summary>
        internal static void SendBroadcast(Intent intent)
        {
            List<(BroadcastReceiver Receiver, IntentFilter Filter, Context Context)> receivers;
            lock (s_lock)
            {
                receivers = s_receivers.Where(r => r.Filter.HasAction(intent.Action)).ToList();
            }

            foreach (var r in receivers)
            {
                new Handler(Looper.MainLooper).Post(() => r.Receiver.OnReceive(r.Context, intent));
            }
        }
    }

    /// <summary>What Properties/AndroidManifest.xml says of the package.</summary>
    public sealed class AppManifest
    {
        internal AppManifest()
        {
            XNamespace android = "http://schemas.android.com/apk/res/android";
            var path = Path.Combine(AppContext.BaseDirectory, "Properties", "AndroidManifest.xml");
            var root = File.Exists(path) ? XDocument.Load(path).Root : new XElement("manifest");
            PackageName = (string)root.Attribute("package");
            VersionName = (string)root.Attribute(android + "versionName");
        }

        public string PackageName { get; }

        public string VersionName { get; }
    }
}
