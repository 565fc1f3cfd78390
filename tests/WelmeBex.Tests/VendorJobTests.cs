/*
 * Tests the jobs that download from a replacement vendor server rooted at VendorRoot: the store
 * version check, the distributor list and its failure path, and the RS firmware download and
 * flash. Each test writes the served files through VendorFiles and drives the app with AppTest's
 * helpers and ToolSteps. It then checks saved files, preferences, started intents, the fake tool
 * or the popup on top. Where a test changes shared state (a served file, the server itself, its
 * log, the fake radio), a finally block undoes the change even when an assertion fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Bluetooth.Fake;
using Android.Content;
using AndroidHost;
using VendorServer;
using WelmeBex.Csv;
using WelmeBex.Localize.Resource;
using WelmeBex.ViewModels;
using WelmeBex.Views;
using Xamarin.Forms;
using Xunit;

namespace WelmeBex.Tests
{
    /// <summary>
    /// The jobs that download from the vendor's servers (the store version check, the distributor
    /// list, the firmware update), served by the replacement server from AppTest.VendorRoot.
    /// </summary>
    public class VendorJobTests : AppTest
    {
        /// <summary>Waits until a confirm popup with this title shows.</summary>
        static ConfirmPopupPage WaitForConfirm(string title)
        {
            // Other popups, or a confirm popup with another title, keep the wait going.
            Assert.True(Host.WaitFor(() => TopPopup is ConfirmPopupPage popup && popup.ScreenVM is ViewModels.Base.BaseConfirmViewModel confirm && confirm.Title == title), "No popup \"" + title + "\"");
            return (ConfirmPopupPage)TopPopup;
        }

        /// <summary>The text of a file that the app saved in its external files.</summary>
        static string Saved(string folder, string file)
        {
            // A null reader, when the file is absent, gives null, so a comparison with it fails
            // and the caller's wait keeps polling.
            using (var reader = DependencyService.Get<IFileIO>().GetStreamReader(folder, file))
            {
                return reader?.ReadToEnd();
            }
        }

        [Fact]
        public void J05_ANewerStoreVersionOffersTheStoreLinkAndTheSameVersionShowsNothing()
        {
            // The same version first, in a longer file, so that the second check saves a shorter
            // download where a longer one was.
            var served = VendorFiles.WriteStoreVersion(VendorRoot, "1.0", "https://store.example/welmebex/the-same-version-needs-no-update");
            try
            {
                Restart();
                // The whole saved text must equal the served file, so leftover bytes from a longer
                // earlier download would fail it.
                Assert.True(Host.WaitFor(() => Saved("Firmware/CT", "VersionInformation_tmp.xml") == File.ReadAllText(served)));
                // With the same version the check shows no popup.
                Assert.Null(TopPopup);

                VendorFiles.WriteStoreVersion(VendorRoot, "1.1", "https://store.example/welmebex");
                Restart();
                // Yes on the update confirm must open the newer file's link.
                ToolSteps.Tap(WaitForConfirm(AppResources.TOP_SCREEN_CONFIRM_UPDATE_APP), AppResources.YES);
                // Last is used so that view intents the app started earlier do not count.
                Assert.Equal("https://store.example/welmebex", ActivityThread.StartedIntents.Last(i => i.Action == Intent.ActionView).Data.ToString());
                Assert.Null(TopPopup);
            }
            finally
            {
                File.Delete(served);
            }
        }

        [Fact]
        public void J34_DistributorDetailsEnteredByHandOrChosenFromTheDownloadedListAreSaved()
        {
            // Two entries, Japan and the USA; the second half of the test chooses the Japanese
            // one.
            VendorFiles.WriteDistributors(VendorRoot, Guid.NewGuid().ToString("N"),
                new DistributorEntry("JPN", "Fibre Japan", "0312345678", "+81312345678", "jp@fibre.test"),
                new DistributorEntry("USA", "Fibre America", "2025550100", "+12025550100", "us@fibre.test"));
            var settings = OpenSettings();
            Click(settings.DistributorClicked);
            WaitForPage<DistributorInformationScreen>();
            var form = ViewModel<DistributorInformationModel>();

            // All five fields are set in one main-thread call, with an email that is not an
            // address.
            Host.RunOnMain(() => { form.Locale = "DEU"; form.PhoneNumberLocal = "0301234567"; form.PhoneNumberLongDistance = "+49301234567"; form.DistributorName = "Bench"; form.EmailSender = "not-an-address"; });
            Click(form.ApplyClicked);
            // The bad email raises this alert, and the name is not saved.
            CloseAlert(AppResources.EMAIL_WRONG_FORMAT_MESSAGE);
            Assert.NotEqual("Bench", Pref("distributor_name"));
            Thread.Sleep(1100); // the view model takes one tap a second
            Host.RunOnMain(() => form.EmailSender = "bench@fibre.test");
            Click(form.ApplyClicked);
            WaitForPage<AppSettingScreen>();
            // The order follows the keys in DistributorPrefs.
            Assert.Equal(new[] { "DEU", "0301234567", "+49301234567", "Bench", "bench@fibre.test" }, DistributorPrefs());

            // The same one-tap-a-second wait, before tapping Distributor again.
            Thread.Sleep(1100);
            Click(settings.DistributorClicked);
            WaitForPage<DistributorInformationScreen>();
            // The reopened screen has its own view model, so the form is read again.
            form = ViewModel<DistributorInformationModel>();
            Click(form.ChooseFromListClicked);
            WaitForPage<DistributorListScreen>();
            var list = ViewModel<DistributorListModel>();
            Assert.True(Host.WaitFor(() => list.ShowData));
            // The list selects a country by its index in Countries, which holds "Japan" rather
            // than the entry's code.
            Host.RunOnMain(() => list.CountrySelected(list.Countries.IndexOf("Japan")));
            Click(list.DistributorSelected, list.Distributors.Single(d => d.Name == "Fibre Japan"));
            WaitForPage<DistributorInformationScreen>();
            // Apply on the returned form saves the fields that the chosen distributor filled in,
            // as the next assertion checks.
            Click(form.ApplyClicked);
            WaitForPage<AppSettingScreen>();
            Assert.Equal(new[] { "JPN", "0312345678", "+81312345678", "Fibre Japan", "jp@fibre.test" }, DistributorPrefs());
        }

        static string[] DistributorPrefs() =>
            new[] { "phone_locale", "phone_number_local", "phone_number_long_distance", "distributor_name", "email_sender" }.Select(Pref).ToArray();

        [Fact]
        public void ServerDown_TheDistributorListOffersARetryAndStopsLoading()
        {
            // The port is kept so that the finally block restarts the server where the app expects
            // it.
            int port = Vendor.Port;
            Vendor.Stop();
            try
            {
                Click(OpenSettings().DistributorClicked);
                WaitForPage<DistributorInformationScreen>();
                Click(ViewModel<DistributorInformationModel>().ChooseFromListClicked);
                WaitForPage<DistributorListScreen>();
                var list = ViewModel<DistributorListModel>();
                // With the server down the list offers a retry; No declines it.
                ToolSteps.Tap(WaitForConfirm(AppResources.DISTRIBUTOR_DOWNLOAD_FAIL_MESSAGE), AppResources.NO);
                // After the retry is declined, the loading indicator must be turned off.
                Assert.True(Host.WaitFor(() => !list.ShowLoading));
                Assert.Null(TopPopup);
            }
            finally
            {
                Vendor.Start(VendorRoot, port);
            }
        }

        /// <summary>
        /// Ninety-six bytes holding 0 to 95, built into the firmware and compared with what the
        /// fake tool flashed.
        /// </summary>
        static readonly byte[] Host96 = Enumerable.Range(0, 96).Select(i => (byte)i).ToArray();

        /// <summary>
        /// Opens the RS update screen, as the RS tab's Update button does, and waits until it shows
        /// the downloaded information; then opens device selection, finds the tool in the scan and
        /// connects it, as a tap on its model panel does.
        /// </summary>
        internal static (DeviceSelectionViewModel Selection, RsItemModel Item) ConnectForUpdate(FakeTool tool, string version)
        {
            var update = StripperJobTests.OpenUpdate();
            // Waits until the screen shows data and its version equals the given one.
            Assert.True(Host.WaitFor(() => update.IsShowData && update.Version == version));
            Click(update.SelectDeviceClick);
            WaitForPage<DeviceSelectionScreen>();
            var selection = ViewModel<DeviceSelectionViewModel>();
            return (selection, ConnectForUpdate(selection, tool));
        }

        /// <summary>Finds the tool in device selection's scan and connects it, as a tap on its model panel does.</summary>
        internal static RsItemModel ConnectForUpdate(DeviceSelectionViewModel selection, FakeTool tool)
        {
            RsItemModel item = null;
            // Polls the scan's device list until an RS item with the tool's address appears.
            Assert.True(Host.WaitFor(() => (item = selection.Devices.OfType<RsItemModel>().FirstOrDefault(d => d.Address == tool.Address)) != null));
            Click(item.ConnectSelected);
            // Counted as connected once its Index is Connected and it reports the tool's software
            // revision.
            Assert.True(Host.WaitFor(() => item.Index == Utils.Constants.ItemOrder.Connected && item.Version == tool.SoftwareRevision));
            return item;
        }

        [Fact]
        public void J20_TheNewerRsFirmwareIsDownloadedMarksAnOlderToolAndIsFlashedToIt()
        {
            // Next gives an eight-digit number, so the name changes from run to run.
            var tool = FakeRadio.AddTool(FakeRadio.CreateTool("RS03-" + new Random().Next(10000000, 99999999)));
            // The version the fake tool reports after a flash, which the last wait expects.
            tool.NextFirmwareVersion = "1.2.0";
            var file = VendorFiles.BuildFirmware(Host96, new byte[20], new byte[20]);

            // A version whose file the server lacks is not offered.
            File.Delete(VendorFiles.PathFor(VendorRoot, VendorFiles.FirmwareBinaryUrl("RS", VendorFiles.WriteFirmware(VendorRoot, "RS", "1.1.9", file))));
            var update = StripperJobTests.OpenUpdate();
            ToolSteps.Tap(WaitForConfirm(AppResources.UPDATE_FIRMWARE_DOWNLOAD_FAIL_MESSAGE), AppResources.NO);
            Host.WaitIdle();
            // After No and an idle main thread, the missing version must not be offered.
            Assert.NotEqual("1.1.9", update.Version);
            Click(update.BackButtonClick);
            WaitForPage<TopScreen>();

            var name = VendorFiles.WriteFirmware(VendorRoot, "RS", "1.2.0", file);
            var served = new System.Collections.Concurrent.ConcurrentQueue<string>();
            // Every request line the server logs is queued, for the TLS checks below; the finally
            // block clears the hook.
            Vendor.Log = served.Enqueue;
            try
            {
                var (selection, item) = ConnectForUpdate(tool, "1.2.0");
                // The downloaded binary is saved byte for byte under Firmware/RS.
                Assert.Equal(file, DependencyService.Get<IFileIO>().ReadFile("Firmware/RS", name));
                // The information and the binary come over TLS.
                Assert.Contains(served, line => line.Contains("GET " + VendorFiles.FirmwareBinaryUrl("RS", name) + " -> "));
                // No request goes to the plain-http address.
                Assert.DoesNotContain(served, line => line.Contains(" http://updates.example/"));
                // The tool runs an older version than the download, so it is marked not valid.
                Assert.False(item.IsValidVersion);

                Assert.True(item.Selected); // a connected tool is selected
                Click(selection.UpdateClick);
                Assert.True(Host.WaitFor(() => tool.FlashedHost != null));
                // The flashed host part equals the bytes built in above.
                Assert.Equal(Host96, tool.FlashedHost);
                // The tool keeps the host before its reply to the load reaches the app.
                Assert.True(Host.WaitFor(() => item.OperationSuccess));
                // After the flash the item shows the new version and is valid again.
                Assert.True(Host.WaitFor(() => item.Version == "1.2.0" && item.IsValidVersion));
            }
            finally
            {
                Vendor.Log = null;
                FakeRadio.Reset();
            }
        }

        [Fact]
        public void J20_ABinaryWhoseSha1DoesNotMatchIsRefused()
        {
            var tool = FakeRadio.AddTool(FakeRadio.CreateTool("RS03-" + new Random().Next(10000000, 99999999)));
            // Built with one more twenty-byte array than the working firmware, which this test
            // expects the app to refuse.
            VendorFiles.WriteFirmware(VendorRoot, "RS", "1.3.0", VendorFiles.BuildFirmware(Host96, new byte[20], new byte[20], new byte[20]));
            try
            {
                var (selection, item) = ConnectForUpdate(tool, "1.3.0");
                Click(selection.UpdateClick);
                Assert.True(Host.WaitFor(() => TopPopup is FirmwareUpdateProcessPopupPage));
                // The process popup shows the failure message, and nothing reaches the tool.
                Assert.Equal(AppResources.DEVICE_SELECTION_UPDATE_FIRMWARE_FAILE, selection.UpdateMessage);
                Assert.Null(tool.FlashedHost);
                // Cancel closes the popup, and the wait checks that none is left on top.
                ToolSteps.Tap(TopPopup, AppResources.CANCEL);
                Assert.True(Host.WaitFor(() => TopPopup == null));
            }
            finally
            {
                // Takes the random tool out of range for the next test.
                FakeRadio.Reset();
            }
        }
    }
}
