using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using AndroidHost;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using VendorServer;
using WelmeBex.Database;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WelmeBex.Tests
{
    /// <summary>
    /// Starts the app through the host, as the start command does, before each test, and stops it
    /// after. The run's settings (data folder, vendor server) are set once per test process, before
    /// the app first runs.
    /// </summary>
    public abstract class AppTest : IDisposable
    {
        /// <summary>The data folder of the run.</summary>
        public static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "welmebex-tests-" + Guid.NewGuid().ToString("N"));

        /// <summary>The folder that the vendor server serves.</summary>
        public static readonly string VendorRoot = Path.Combine(DataFolder, "vendor");

        public static readonly VendorProxy Vendor = new VendorProxy();

        [ModuleInitializer]
        internal static void SetUpRun()
        {
            Directory.CreateDirectory(VendorRoot);
            Environment.SetEnvironmentVariable("WELMEBEX_DATA", DataFolder);
            Vendor.Start(VendorRoot);
            Vendor.SetProcessEnvironment();
        }

        protected AppTest()
        {
            Host.Start();
        }

        public void Dispose()
        {
            Host.Stop();
        }

        /// <summary>Stops the app and starts it again, as a user closing and reopening it.</summary>
        protected static void Restart()
        {
            Host.Stop();
            Host.Start();
        }

        /// <summary>The page shown last.</summary>
        protected static Page Current => Host.CurrentPage;

        /// <summary>The view model of the page shown last.</summary>
        protected static T ViewModel<T>() => (T)Host.RunOnMain(() => Current.BindingContext);

        /// <summary>The popup on top, or null.</summary>
        protected static PopupPage TopPopup => NavigationExtension.PopupStack.LastOrDefault();

        protected static string Pref(string key) => Host.RunOnMain(() => DependencyService.Get<ISharePreference>().GetValue(key, ""));

        /// <summary>Sends a navigation message on the main thread, as a control's handler does.</summary>
        protected static void Send(eNavigationMessage message, NavigationMessage content = null) =>
            Host.RunOnMain(() => MessagingCenter.Send(content ?? new NavigationMessage(), message.ToString()));

        /// <summary>Runs a bound command on the main thread, as its control does.</summary>
        protected static void Click(System.Windows.Input.ICommand command, object parameter = null) =>
            Host.RunOnMain(() => command.Execute(parameter));

        /// <summary>Opens the setting screen from the shown page's header, as its setting icon does.</summary>
        protected static ViewModels.AppSettingViewModel OpenSettings()
        {
            Send(eNavigationMessage.ShowAppSetting);
            WaitForPage<Views.AppSettingScreen>();
            return ViewModel<ViewModels.AppSettingViewModel>();
        }

        /// <summary>Waits until a page of the type shows, and returns it.</summary>
        protected static T WaitForPage<T>() where T : Page
        {
            Assert.True(Host.WaitFor(() => Current is T), "No " + typeof(T).Name + " was shown; the page is " + Current?.GetType().Name);
            return (T)Current;
        }
    }
}
