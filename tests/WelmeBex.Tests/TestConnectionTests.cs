/*
 * Drives the test connection activity against a fake radio that holds one RS and one CT. It checks
 * that Connect is enabled only while the typed address is seen in the scan, and that connecting
 * and disconnecting bond, colour and re-enable the button. The constructor resets the radio, adds
 * both tools, starts the activity, then looks up the views on the main thread: the address field
 * by its position, the buttons by ids 1 and 2. Dispose stops the host and resets the radio again.
 */
using System;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Bluetooth.Fake;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using AndroidHost;
using Xunit;

namespace WelmeBex.Tests
{
    /// <summary>
    /// The test connection screen, started by its class name as `adb shell am start -n` starts it,
    /// with an RS and a CT in range. The run's data folder is AppTest's, set once per test process.
    /// </summary>
    public class TestConnectionTests : IDisposable
    {
        readonly FakeTool _rs;
        readonly FakeTool _ct;
        readonly EditText _address;
        readonly Button _connect;
        readonly Button _disconnect;

        public TestConnectionTests()
        {
            // Resetting first drops tools that an earlier test left in range.
            FakeRadio.Reset();
            _rs = FakeRadio.AddTool(FakeRadio.CreateTool("RS03-40000001"));
            _ct = FakeRadio.AddTool(FakeRadio.CreateTool("CT50-400001"));
            Host.Start("TestConnectionActivity");
            // Single fails the constructor when the host started no such activity or more than
            // one.
            var activity = ActivityThread.Activities.OfType<WelmeBex.Droid.TestConnectionActivity>().Single();
            // The address field is taken as the first child of this content root, so changing the
            // order of the layout breaks the lookup.
            var content = Host.RunOnMain(() => (ViewGroup)((ViewGroup)activity.Window.DecorView).GetChildAt(0));
            _address = Host.RunOnMain(() => (EditText)content.GetChildAt(0));
            _connect = Host.RunOnMain(() => activity.FindViewById<Button>(1));
            _disconnect = Host.RunOnMain(() => activity.FindViewById<Button>(2));
        }

        public void Dispose()
        {
            Host.Stop();
            FakeRadio.Reset();
        }

        /// <summary>
        /// Null when the background is not a plain colour drawable, so the colour checks below
        /// compare with null instead of throwing.
        /// </summary>
        static Color? ColorOf(View view) => (view.Background as ColorDrawable)?.Color;

        [Fact]
        public void ConnectIsEnabledWhileTheTypedToolIsSeenThenBondsConnectsAndDisconnects()
        {
            Host.RunOnMain(() => _address.Text = _ct.Address);
            // WaitFor keeps polling until the scan has reported the typed address and the button
            // is enabled, or its limit ends.
            Assert.True(Host.WaitFor(() => _connect.Enabled), "Connect was not enabled for " + _ct.Address);

            Host.RunOnMain(() => _connect.PerformClick());
            // All three must hold in the same poll: connected, a blue Connect, and Connect
            // disabled.
            Assert.True(Host.WaitFor(() => _ct.IsConnected && Equals(ColorOf(_connect), Color.Blue) && !_connect.Enabled), "The CT did not connect");
            Assert.True(FakeRadio.IsBondedWithPhone(_ct.Address));
            // Only the typed tool is connected and bonded; the RS in range is left alone.
            Assert.False(_rs.IsConnected);
            Assert.False(FakeRadio.IsBondedWithPhone(_rs.Address));

            Host.RunOnMain(() => _disconnect.PerformClick());
            Assert.True(Host.WaitFor(() => !_ct.IsConnected && Equals(ColorOf(_connect), Color.Gray) && _connect.Enabled), "The CT did not disconnect");
            // Disconnecting also removes the bond with the phone.
            Assert.False(FakeRadio.IsBondedWithPhone(_ct.Address));
        }

        [Fact]
        public void ConnectStaysDisabledForAnAddressNoToolHasAndDisconnectSkipsAnInvalidOne()
        {
            Host.RunOnMain(() => _address.Text = "02:00:00:00:00:01");
            Thread.Sleep(1000); // three rounds of the scan, which reports the tools every 300 ms
            // After several scan rounds, an address that no tool has still leaves Connect
            // disabled.
            Assert.False(Host.RunOnMain(() => _connect.Enabled));

            // Android takes only upper-case addresses.
            Host.RunOnMain(() => _address.Text = _ct.Address.ToLowerInvariant());
            // A disconnect on the lower-case form must return without error, and Connect must stay
            // disabled for it.
            Host.RunOnMain(() => _disconnect.PerformClick());
            Assert.False(Host.RunOnMain(() => _connect.Enabled));
        }
    }
}
