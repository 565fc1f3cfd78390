// Stand-in for the Android platform part of Xamarin.Forms (Xamarin.Forms.Platform.Android):
// Forms.Init sets Device.PlatformServices and Device.Info and registers what Forms Core needs;
// BeginInvokeOnMainThread and timers run on the main looper.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        /// <summary>The activity given to <see cref="Init"/>.</summary>
        [Obsolete("Context is obsolete as of version 2.5. Please use a local context instead.")]
        public static Context Context { get; private set; }

        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            Device.PlatformServices = new Platform.Android.AndroidPlatformServices();
            // A fresh ticker on the new main looper: one left running by a stopped app waits for
            // frames that its looper dropped.
            Ticker.SetDefault(null);
            Device.Info = new Platform.Android.AndroidDeviceInfo();
            // Always a phone here; Xamarin.Forms picks phone or tablet from the device's screen
            // width.
            Device.SetIdiom(TargetIdiom.Phone);
            // Fixed to left to right, where Xamarin.Forms reads the device's layout direction.
            Device.SetFlowDirection(FlowDirection.LeftToRight);
            DependencyService.Register<ISystemResourcesProvider, Platform.Android.SystemResourcesProvider>();
            // As the real Init: joins exported renderers and registers [assembly: Dependency] services.
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            IsInitialized = true;
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }

        public ExportRendererAttribute(Type handler, Type target, Type[] supportedVisuals) : base(handler, target, supportedVisuals)
        {
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    sealed class AndroidPlatformServices : IPlatformServices
    {
        static Handler MainHandler => new Handler(Looper.MainLooper);

        public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;

        /// <summary>
        /// Always Light; Xamarin.Forms reads the system's night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => MainHandler.Post(action);

        public Ticker CreateTicker() => new LooperTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                return string.Concat(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }
        }

        /// <summary>Android's sizes in sp for each named size.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
            {
                var response = await client.GetAsync(uri, cancellationToken).ConfigureAwait(false);
                return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync().ConfigureAwait(false) : null;
            }
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new IsolatedStorageFile();

        /// <summary>As Android: a view intent for the URI (written to the console by the stand-in).</summary>
        public void OpenUriAction(Uri uri) => global::Android.App.Application.Context.StartActivity(new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(uri.ToString())));

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            void Tick()
            {
                if (callback())
                {
                    MainHandler.PostDelayed(Tick, (long)interval.TotalMilliseconds);
                }
            }

            MainHandler.PostDelayed(Tick, (long)interval.TotalMilliseconds);
        }

        public void QuitApplication() => (Forms.Context as global::Android.App.Activity)?.Finish();

        /// <summary>
        /// An empty size request: no native view is measured, unlike Xamarin.Forms, which measures
        /// the renderer's view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
    }

    /// <summary>Animation frames every 16 ms on the main looper while animations run.</summary>
    sealed class LooperTicker : Ticker
    {
        bool _enabled;

        protected override void EnableTimer()
        {
            _enabled = true;
            new Handler(Looper.MainLooper).PostDelayed(Tick, 16);
        }

        protected override void DisableTimer() => _enabled = false;

        void Tick()
        {
            if (_enabled)
            {
                SendSignals();
                new Handler(Looper.MainLooper).PostDelayed(Tick, 16);
            }
        }
    }

    /// <summary>The stand-in phone: 1080 x 1920 pixels at density 3, portrait.</summary>
    sealed class AndroidDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// Fixed sizes, where Xamarin.Forms reads the display metrics of the device.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }

    sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        /// <summary>
        /// An empty dictionary, where Xamarin.Forms supplies the platform's text styles (title,
        /// body, caption and others).
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>Forms' file cache store, in the data folder of the run.</summary>
    sealed class IsolatedStorageFile : IIsolatedStorageFile
    {
        static string Full(string path) => Path.Combine(global::Android.App.ActivityThread.DataDirectory, "isolated", path);

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Full(path)));
            return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }
}
