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

        /// <summary>
        /// Taps the control of the page on top that runs the command; with a parameter, the row of
        /// that item in the list of the page that runs the command.
        /// </summary>
        protected static void Click(System.Windows.Input.ICommand command, object parameter = null)
        {
            if (parameter == null)
            {
                ToolSteps.Tap(Current, command);
            }
            else
            {
                ToolSteps.TapRow(Current, command, parameter);
            }
        }

        /// <summary>Waits for the alert with this message, and closes it with its last button.</summary>
        protected static void CloseAlert(string message)
        {
            Xamarin.Forms.Platform.Android.Alert alert = null;
            Assert.True(Host.WaitFor(() => (alert = Xamarin.Forms.Platform.Android.Alert.Open.FirstOrDefault(a => a.Message == message)) != null), "No alert: " + message);
            Host.RunOnMain(() => alert.Click(alert.Buttons.Last()));
        }

        /// <summary>Opens the setting screen with the setting icon of the shown page's header.</summary>
        protected static ViewModels.AppSettingViewModel OpenSettings()
        {
            System.Threading.Thread.Sleep(1100); // the header takes one tap a second, counted from the page's creation
            ToolSteps.Tap(Host.RunOnMain(() => ToolSteps.HeaderIcon(Current, "icon_setting.png")));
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
