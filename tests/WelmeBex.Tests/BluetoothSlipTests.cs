/*
 * Runs firmware updates and device-list jobs in the app against fake Bluetooth tools from
 * FakeRadio, with firmware files that VendorFiles writes under the folder the in-process
 * VendorProxy serves. The update tests reset the tool steps, add RS tools, publish a firmware
 * version, reach the selection view model through VendorJobTests.ConnectForUpdate, tap the update,
 * and then wait on the fake tool's flashed host or on the view model's messages. Those tests clear
 * the radio in a finally block, so the next test does not inherit their tools even when an
 * assertion throws.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Android.Bluetooth.Fake;
using Android.OS;
using AndroidHost;
using VendorServer;
using WelmeBex.Localize.Resource;
using WelmeBex.ViewModels;
using WelmeBex.Views;
using Xunit;

namespace WelmeBex.Tests
{
    /// <summary>
    /// Slips in the Bluetooth code that gave a wrong result, each through the job that passes through it.
    /// </summary>
    public class BluetoothSlipTests : AppTest
    {
        /// <summary>
        /// The suffix is a random eight-digit number (10000000 to 99999998), for example
        /// RS03-12345678, so two tools created in one test get different names.
        /// </summary>
        static RsTool NewRs() => (RsTool)FakeRadio.AddTool(FakeRadio.CreateTool("RS03-" + new Random().Next(10000000, 99999999)));

        [Theory]
        [InlineData(false)]
        [InlineData(true)] // the second goes out of range while the first is updated
        public void J20_WithTwoToolsSelectedTheSecondIsNotCutOffDuringItsUpdateAndFailsIfItLeft(bool secondLeaves)
        {
            ToolSteps.Reset();
            var first = NewRs();
            var second = NewRs();
            // The byte cast wraps at 256, so the host holds 0..255, 0..255, then 0..127;
            // Assert.Equal then compares each of the 640 bytes that the tools end up with.
            var host = Enumerable.Range(0, 640).Select(i => (byte)i).ToArray(); // 20 blocks, 3 s
            // Stack and app are 20 zero bytes each, so the published file is 44 + 640 + 20 + 20 =
            // 724 bytes.
            VendorFiles.WriteFirmware(VendorRoot, "RS", "1.4.0", VendorFiles.BuildFirmware(host, new byte[20], new byte[20]));
            try
            {
                // The first call connects the first tool and opens the selection that offers
                // 1.4.0; the second call adds the second tool to that same selection, so a single
                // update tap covers both tools.
                var (selection, _) = VendorJobTests.ConnectForUpdate(first, "1.4.0");
                VendorJobTests.ConnectForUpdate(selection, second);
                var messages = new ConcurrentQueue<string>();
                // PropertyChanged may fire off the test thread, hence the ConcurrentQueue;
                // recording every message keeps a failure message that a later one replaced.
                selection.PropertyChanged += (sender, e) => { if (e.PropertyName == "UpdateMessage") messages.Enqueue(selection.UpdateMessage); };
                Click(selection.UpdateClick);
                if (secondLeaves)
                {
                    // When the second tool is removed while the first is being flashed, the first
                    // flash must still complete and a failure message must follow; if it does not,
                    // the assertion reports the Counting text the update stopped at.
                    FakeRadio.RemoveTool(second);
                    Assert.True(Host.WaitFor(() => first.FlashedHost != null));
                    Assert.True(Host.WaitFor(() => messages.Contains(AppResources.DEVICE_SELECTION_UPDATE_FIRMWARE_FAILE)), "The update waits for ever at " + selection.Counting);
                    return;
                }
                // If no tool leaves, both tools must end holding exactly the published host, and
                // no failure message may have appeared at any point.
                Assert.True(Host.WaitFor(() => second.FlashedHost != null));
                Assert.Equal(host, first.FlashedHost);
                Assert.Equal(host, second.FlashedHost);
                Assert.DoesNotContain(AppResources.DEVICE_SELECTION_UPDATE_FIRMWARE_FAILE, messages);
            }
            finally
            {
                FakeRadio.Reset();
            }
        }

        [Theory]
        [InlineData(0)] // the start of the transfer
        [InlineData(3)] // the confirm after the last block
        [InlineData(0x77)] // the load of the new host
        public void J20_AnUpdateTheToolRefusesToStartConfirmOrLoadIsShownAsFailed(int refused)
        {
            ToolSteps.Reset();
            var tool = NewRs();
            // The fake tool refuses the update step with this code; every case must end with the
            // failure message, the item not marked as succeeded, and no host flashed.
            tool.RefusedUpdateControl = refused;
            VendorFiles.WriteFirmware(VendorRoot, "RS", "1.5.0", VendorFiles.BuildFirmware(new byte[64], new byte[20], new byte[20]));
            try
            {
                var (selection, item) = VendorJobTests.ConnectForUpdate(tool, "1.5.0");
                Click(selection.UpdateClick);
                Assert.True(Host.WaitFor(() => selection.UpdateMessage == AppResources.DEVICE_SELECTION_UPDATE_FIRMWARE_FAILE));
                Assert.False(item.OperationSuccess);
                Assert.Null(tool.FlashedHost);
            }
            finally
            {
                FakeRadio.Reset();
            }
        }

        [Fact]
        public void J20_TheProgressShowsEveryBlockSentOnceTheLastIsSent()
        {
            ToolSteps.Reset();
            var tool = NewRs();
            tool.RefusedUpdateControl = 3; // the update stops after the last block, before the finish shows 100 %
            VendorFiles.WriteFirmware(VendorRoot, "RS", "1.6.0", VendorFiles.BuildFirmware(new byte[96], new byte[20], new byte[20]));
            try
            {
                var (selection, _) = VendorJobTests.ConnectForUpdate(tool, "1.6.0");
                Click(selection.UpdateClick);
                Assert.True(Host.WaitFor(() => selection.UpdateMessage == AppResources.DEVICE_SELECTION_UPDATE_FIRMWARE_FAILE));
                // The percentage must read 100 % even though the update failed after the last
                // block.
                Assert.Equal("100 %", selection.UpdatePercentDisplay);
            }
            finally
            {
                FakeRadio.Reset();
            }
        }

        [Fact]
        public void J20_TheToolCountEndsAtTheNumberOfToolsSelected()
        {
            ToolSteps.Reset();
            var tool = NewRs();
            VendorFiles.WriteFirmware(VendorRoot, "RS", "1.7.0", VendorFiles.BuildFirmware(new byte[64], new byte[20], new byte[20]));
            try
            {
                var (selection, _) = VendorJobTests.ConnectForUpdate(tool, "1.7.0");
                var counts = new ConcurrentQueue<string>();
                // Every Counting text is recorded, because the value the test checks for may show
                // only briefly.
                selection.PropertyChanged += (sender, e) => { if (e.PropertyName == "Counting") counts.Enqueue(selection.Counting); };
                Click(selection.UpdateClick);
                // The wait lasts until the host is flashed and no popup remains, so the recorded
                // counts cover the whole update.
                Assert.True(Host.WaitFor(() => tool.FlashedHost != null && TopPopup == null));
                // With one tool selected, the count must never read 2/1.
                Assert.DoesNotContain("2/1", counts);
            }
            finally
            {
                FakeRadio.Reset();
            }
        }

        [Fact]
        public void J16_AToolFoundAfterTheDeviceChoiceIsClosedIsListedWithoutAnError()
        {
            ToolSteps.Reset();
            Host.RunOnMain(() => Current.Navigation.PushAsync(new SelectDeviceScreen(null))); // as the heat condition list opens it
            WaitForPage<SelectDeviceScreen>();
            // Going back before any tool is found closes the device choice, so the tool connected
            // below is found only after that screen is gone.
            Click(ViewModel<ViewModels.SelectDeviceViewModel>().BackButtonClick);
            WaitForPage<TopScreen>();
            // Exceptions on the main looper are counted first, so the assertion sees only errors
            // raised while the new tool is listed.
            int errors = Looper.MainLooper.Exceptions.Count;
            ToolSteps.Connect<RsItemModel>(NewRs(), Utils.Constants.DeviceType.RS);
            Assert.Equal(errors, Looper.MainLooper.Exceptions.Count);
        }

        [Fact]
        public void J03_ACtToolThePhoneIsBondedWithIsTakenOffTheListWhenDeleted()
        {
            ToolSteps.Reset();
            var tool = FakeRadio.AddTool(FakeRadio.CreateTool("CT50-" + new Random().Next(100000, 999999)), bondedWithPhone: true);
            var tab = ToolSteps.Tab(Utils.Constants.DeviceType.CT);
            ToolSteps.OpenTab(Utils.Constants.DeviceType.CT);
            TopItemsModel item = null;
            // The item must be listed under the tool's address and be in the Discovered state
            // before it can be deleted.
            Assert.True(Host.WaitFor(() => (item = tab.ListItem.FirstOrDefault(i => i.Address == tool.Address)) != null && item.ConnectionState == Bluetooth.BLEState.Discovered));

            System.Threading.Thread.Sleep(1100); // the item takes one tap a second
            // The delete asks for confirmation; tapping YES must remove the item from the tab's
            // list.
            Host.RunOnMain(() => item.DeleteDevice());
            Assert.True(Host.WaitFor(() => TopPopup is ConfirmPopupPage));
            ToolSteps.Tap(TopPopup, AppResources.YES);
            Assert.True(Host.WaitFor(() => !tab.ListItem.Contains(item)));
            FakeRadio.Reset();
        }
    }
}
