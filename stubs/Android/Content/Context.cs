// Stand-in for Mono.Android's Android.Content.Context and ContextWrapper: folders under the one data
// folder of the run, shared preferences, resources and assets, system services, activities and broadcasts.
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;

namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0,
        Append = 32768,
    }

    public abstract class Context : Java.Lang.Object
    {
        public const string BluetoothService = "bluetooth";
        public const string ConnectivityService = "connectivity";
        public const string LocationService = "location";

        /// <summary>
        /// Makers of system services by name; the Bluetooth stand-in adds "bluetooth" here.
        /// A made service is kept for the run.
        /// </summary>
        public static readonly Dictionary<string, Func<Context, Java.Lang.Object>> SystemServiceFactories = new Dictionary<string, Func<Context, Java.Lang.Object>>
        {
            [ConnectivityService] = c => new Android.Net.ConnectivityManager(),
            [LocationService] = c => new Android.Locations.LocationManager(),
        };

        static readonly Dictionary<string, Java.Lang.Object> s_services = new Dictionary<string, Java.Lang.Object>();

        public virtual Context ApplicationContext => Application.Context;

        public virtual string PackageName => ActivityThread.Manifest.PackageName;

        public virtual Android.Content.PM.PackageManager PackageManager { get; } = new Android.Content.PM.PackageManager();

        public virtual Android.Content.Res.Resources Resources => Android.Content.Res.Resources.System;

        public virtual Android.Content.Res.AssetManager Assets { get; } = new Android.Content.Res.AssetManager();

        public virtual Java.IO.File FilesDir => Folder("files");

        /// <summary>The app's external files folder, or a named folder in it.</summary>
        public virtual Java.IO.File GetExternalFilesDir(string type) => Folder(type == null ? "external" : Path.Combine("external", type));

        static Java.IO.File Folder(string name)
        {
            var path = Path.Combine(ActivityThread.DataDirectory, name);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => new SharedPreferences(Path.Combine(ActivityThread.DataDirectory, "shared_prefs", name + ".xml"));

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            lock (s_services)
            {
                if (!s_services.TryGetValue(name, out var service) && SystemServiceFactories.TryGetValue(name, out var factory))
                {
                    s_services[name] = service = factory(this);
                }

                return service;
            }
        }

        public virtual void StartActivity(Intent intent) => ActivityThread.StartActivity(this, intent);

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            ActivityThread.RegisterReceiver(this, receiver, filter);
            // Always null here, unlike Android, which returns the current sticky broadcast that
            // matches the filter, if there is one.
            return null;
        }

        public virtual void UnregisterReceiver(BroadcastReceiver receiver) => ActivityThread.UnregisterReceiver(receiver);

        public virtual void SendBroadcast(Intent intent) => ActivityThread.SendBroadcast(intent);

    }

    public class ContextWrapper : Context
    {
        public ContextWrapper()
        {
        }

        /// <summary>
        /// The base context is dropped, unlike Android's ContextWrapper, which hands every call on
        /// to it; this wrapper acts as the stub Context itself.
        /// </summary>
        public ContextWrapper(Context baseContext)
        {
        }

        public ContextWrapper(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
        {
        }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class IntentFilter : Java.Lang.Object
    {
        readonly List<string> _actions = new List<string>();

        public IntentFilter()
        {
        }

        public IntentFilter(string action)
        {
            _actions.Add(action);
        }

        public void AddAction(string action) => _actions.Add(action);

        public bool HasAction(string action) => _actions.Contains(action);
    }

    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }
}
