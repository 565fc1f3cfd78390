/*
 * Runs the FS fusion splicer jobs against a fake FS reached from TopScreen's FS tab. They cover
 * the menu status and arc reset, the lock screen's set, change, disable and unlock paths, and a
 * splice that is logged, listed, exported and shown in detail. Each test first sets fields on the
 * fake FsTool, connects through OpenMenu, then drives view-model commands. It checks both the
 * screen models and the state and command list the fake tool records. The Dialog helper fills the
 * password popup that the lock jobs share.
 */
using System;
using System.Linq;
using Android.Bluetooth.Fake;
using AndroidHost;
using WelmeBex.Bluetooth;
using WelmeBex.Localize.Resource;
using WelmeBex.Views.Popup;
using WelmeBex.ViewModels;
using WelmeBex.ViewModels.Base;
using WelmeBex.Views;
using Xamarin.Forms;
using Xunit;
using DeviceType = WelmeBex.Utils.Constants.DeviceType;

namespace WelmeBex.Tests
{
    /// <summary>
    /// The FS fusion splicer jobs, on a fake FS connected from TopScreen's FS tab.
    /// </summary>
    public class SplicerJobTests : AppTest
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this reset runs before every test.
        /// </summary>
        public SplicerJobTests() { ToolSteps.Reset(); }

        static FSIndividualMenuViewModel OpenMenu(FsTool tool)
        {
            // Connects the fake FS through the FS tab and opens its individual menu, returning the
            // menu's view model as each test's starting point.
            var item = ToolSteps.Connect<FsItemModel>(tool, DeviceType.FS);
            ToolSteps.OpenMenu(item, DeviceType.FS);
            WaitForPage<FSIndividualMenuScreen>();
            return ViewModel<FSIndividualMenuViewModel>();
        }

        [Fact]
        public void J30_TheFsMenuShowsTheSplicerStatusAndResetsTheArcCount()
        {
            var tool = (FsTool)FakeRadio.CreateTool("FS01_30000000000000A1");
            // The counters are set before connecting so the menu shows them on its first load.
            tool.ArcCount = 41;
            tool.TotalCount = 900;
            tool.NextMaintenance = new DateTime(2027, 3, 1);
            tool.PairedRS = 2;
            tool.Battery = 70;
            var menu = OpenMenu(tool);
            // IsShowContentView is awaited with ArcCount so the reads below happen after the menu
            // has loaded.
            Assert.True(Host.WaitFor(() => menu.ArcCount == 41 && menu.IsShowContentView), "The FS menu did not load");
            Assert.Equal(900, menu.TotalCount);
            Assert.Equal(2, menu.RsPairedCount);
            var paired = ToolSteps.Holding<Views.Customs.SelectedStackView>(Current, e => (e as Label)?.Text == AppResources.FS_INDIVIDUAL_MENU_PAIRED_TOOLS);
            // The paired-tools row is found by its label, and one of its labels must read "2", the
            // PairedRS value.
            Assert.Contains(Host.RunOnMain(() => ToolSteps.Descendants(paired).OfType<Label>().Select(l => l.Text).ToList()), text => text == "2");
            // Next maintenance is compared as the milliseconds value ConvertDateToMiliseconds
            // gives for the same date.
            Assert.Equal(Utils.Utils.ConvertDateToMiliseconds(2027, 3, 1), menu.NextMaintainance);
            Assert.Equal("70%", menu.BatteryDisplay);

            // One arc on the tool raises both counts by one, 41 to 42 and 900 to 901, and the menu
            // follows without a refresh.
            tool.Arc();
            Assert.True(Host.WaitFor(() => menu.ArcCount == 42 && menu.TotalCount == 901));

            Click(menu.ArcResetClicked);
            Assert.True(Host.WaitFor(() => TopPopup is ConfirmPopupPage));
            // Confirming with Yes clears the arc count on the screen and on the tool itself.
            ToolSteps.Tap(TopPopup, Localize.Resource.AppResources.YES);
            Assert.True(Host.WaitFor(() => menu.ArcCount == 0));
            Assert.Equal(0u, tool.ArcCount);
        }

        /// <summary>Waits for the password dialog, fills it as the user does, and taps OK.</summary>
        static PasswordSettingViewModel Dialog(string current, string password = null, DateTime? date = null, int lockTime = -1)
        {
            Assert.True(Host.WaitFor(() => TopPopup is PasswordSettingPopupPage), "No password dialog");
            var page = TopPopup;
            // The dialog's model comes from the popup page, and the lock screen's model from the
            // last page on the navigation stack.
            var dialog = (PasswordSettingViewModel)Host.RunOnMain(() => page.BindingContext);
            var screen = (FSLockViewModel)Host.RunOnMain(() => Host.FormsApplication.MainPage.Navigation.NavigationStack.Last().BindingContext);
            // The dialog shows the lock time in use half a second after it opens.
            Assert.True(Host.WaitFor(() => !dialog.IsShowLockTime || dialog.LockTimeIndex == screen.lockTimeIndex));
            Host.RunOnMain(() =>
            {
                dialog.CurrentPassword = current;
                // New and confirm always get the same value, so only the rules on the new password
                // and date are exercised, never a mismatch.
                dialog.NewPassword = dialog.ConfirmPassword = password;
                if (date != null)
                {
                    // The date is set on the popup's DatePicker, the control a user changes,
                    // rather than on the model.
                    ToolSteps.Descendants(page).OfType<Xamarin.Forms.DatePicker>().Single().Date = date.Value;
                }
                // The default of -1 leaves the lock time as the dialog shows it.
                if (lockTime >= 0)
                {
                    dialog.LockTimeSelected(lockTime);
                }
            });
            ToolSteps.Tap(page, b => b.Command == dialog.OkClicked);
            // The dialog is returned so the caller can read its warning or tap OK again.
            return dialog;
        }

        [Fact]
        public void J31_TheFsLockIsSetChangedTimedDisabledAndUnlocked()
        {
            var tool = (FsTool)FakeRadio.CreateTool("FS01_31000000000000A1");
            var menu = OpenMenu(tool);
            Click(menu.UnlockClicked);
            WaitForPage<FSLockScreen>();
            var screen = ViewModel<FSLockViewModel>();
            Assert.True(Host.WaitFor(() => screen.IsShowContentView && screen.IsBleConnected));
            var nextMonth = DateTime.Today.AddMonths(1);

            Click(screen.LockClicked);
            // A three-character new password is refused as incorrect.
            var dialog = Dialog("", "123", nextMonth);
            Assert.Equal(AppResources.FS_LOCK_WARNING_MESSAGE_INCORRECT_NEW_PASSWORD, dialog.WarningMessage);
            // A past date is refused, and neither refusal sends a lock write to the tool.
            dialog = Dialog("", "1234", DateTime.Today.AddDays(-1));
            Assert.Equal(AppResources.FS_LOCK_WARNING_MESSAGE_INVALID_DATE, dialog.WarningMessage);
            Assert.DoesNotContain(tool.Commands, c => c.StartsWith("&LOCKDATA"));
            // Lock time index 3 must reach the tool as duration 10.
            Dialog("", "1234", nextMonth, 3);
            Assert.True(Host.WaitFor(() => tool.LockActive == 1 && screen.IsActive));
            // The tool's limit date starts with yyyyMMdd followed by more characters, so only the
            // first eight are compared.
            Assert.Equal(("1234", 10, nextMonth.ToString("yyyyMMdd")), (tool.Password, tool.Duration, tool.LimitDate.Substring(0, 8)));

            Click(screen.PasswordClicked);
            // Changing the password takes the current one and sends the new one and the new date
            // to the tool.
            Dialog("1234", "secret-42", nextMonth.AddDays(1));
            Assert.True(Host.WaitFor(() => tool.Password == "secret-42" && !(TopPopup is PasswordSettingPopupPage)));

            Click(screen.LockTimeClicked);
            // Only the current password is given here. Index 6 reaches the tool as 180 and shows
            // as 3 hours, so the duration is in minutes.
            Dialog("secret-42", lockTime: 6);
            Assert.True(Host.WaitFor(() => tool.Duration == 180 && screen.LockTime == "3 " + AppResources.FS_LOCK_TIME_HOURS), tool.Duration + " " + screen.LockTime + string.Join(",", tool.Commands));

            Click(screen.LockClicked);
            // Lock on an active lock disables it, and the old password "1234" must be refused with
            // a warning while the tool stays active.
            dialog = Dialog("1234");
            Assert.True(Host.WaitFor(() => dialog.IsShowWarning), "A wrong password was not refused");
            Assert.Equal(1, tool.LockActive);
            // The same dialog stays open, so the right password can be entered and OK tapped
            // again.
            Host.RunOnMain(() => dialog.CurrentPassword = "secret-42");
            Click(dialog.OkClicked);
            Assert.True(Host.WaitFor(() => tool.LockActive == 0 && !screen.IsActive && TopPopup == null));

            // The splicer is locked: the screen asks for the password when it opens again.
            tool.Password = "7777";
            // The limit date is yyyyMMdd followed by a four-digit time, the form the tool keeps.
            tool.LimitDate = nextMonth.ToString("yyyyMMdd") + "0900";
            tool.LockActive = 1;
            tool.SetLocked(true);
            // Refreshing makes the screen read the lock state again, and it now asks for the
            // password.
            Click(screen.RefreshCommandClick);
            Dialog("7777");
            Assert.True(Host.WaitFor(() => tool.Locked == 0 && !screen.IsLocked));
        }

        [Fact]
        public void J31_OnTheDayTheLockTakesEffectThePasswordIsChangedWithTheDateLeftAsItIs()
        {
            var tool = (FsTool)FakeRadio.CreateTool("FS01_31000000000000D4");
            tool.Password = "7777";
            string limitDate = DateTime.Now.AddMinutes(5).ToString("yyyyMMdd") + "2359"; // today, later on
            tool.LimitDate = limitDate;
            tool.LockActive = 1;
            Click(OpenMenu(tool).UnlockClicked);
            WaitForPage<FSLockScreen>();
            var screen = ViewModel<FSLockViewModel>();
            Assert.True(Host.WaitFor(() => screen.IsShowContentView && screen.IsActive));
            Click(screen.PasswordClicked);
            Dialog("7777", "8888");
            Assert.True(Host.WaitFor(() => tool.Password == "8888"));
            // Changing the password on the day the lock takes effect leaves the limit date exactly
            // as it was.
            Assert.Equal(limitDate, tool.LimitDate);
        }

        [Fact]
        public void J31_ALockedSplicerAsksOnceForThePasswordAndTheUnlockLeavesNoDialog()
        {
            var tool = (FsTool)FakeRadio.CreateTool("FS01_31000000000000C3");
            tool.Password = "7777";
            tool.LimitDate = DateTime.Today.AddMonths(1).ToString("yyyyMMdd") + "0900";
            tool.LockActive = 1;
            tool.SetLocked(true);
            Click(OpenMenu(tool).UnlockClicked);
            WaitForPage<FSLockScreen>();
            // Opening the lock screen on a locked splicer asks for the password straight away.
            Dialog("7777");
            Assert.True(Host.WaitFor(() => tool.Locked == 0 && TopPopup == null), "A password dialog stayed open");
            // The lock read is sent exactly once, so no second password dialog is raised.
            Assert.Single(tool.Commands, "=LOCKDATA");
        }

        [Fact]
        public void J31_TheLockScreenStopsWaitingWhenTheSplicerRefusesTheLockRead()
        {
            var tool = (FsTool)FakeRadio.CreateTool("FS01_31000000000000B2");
            // NoLock makes the fake refuse the lock read.
            tool.NoLock = true;
            var menu = OpenMenu(tool);
            Click(menu.UnlockClicked);
            WaitForPage<FSLockScreen>();
            var screen = ViewModel<FSLockViewModel>();
            // The screen must show its content even after the refused read, and stay inactive.
            Assert.True(Host.WaitFor(() => tool.Commands.Contains("=LOCKDATA") && screen.IsShowContentView), "The lock screen waits for ever");
            Assert.False(screen.IsActive);
        }

        [Fact]
        public void J32_ASpliceIsLoggedListedExportedAndShownInDetail()
        {
            var tool = (FsTool)FakeRadio.CreateTool("FS01_32000000000000A1");
            var menu = OpenMenu(tool);
            Assert.True(Host.WaitFor(() => menu.IsShowContentView && menu.IsBleConnected));
            // The log count before the splice lets the wait below detect exactly one new entry.
            int before = Host.RunOnMain(() => ValviRa.Database.GetFusionSplicerLogs().Count);
            // The position logged with the splice comes from this variable, which is cleared in
            // finally so other tests log no position.
            Environment.SetEnvironmentVariable("WELMEBEX_GPS", "43.0625,141.35");
            try
            {
                var record = FsTool.MakeSpliceRecord(new DateTime(2026, 11, 2, 9, 30, 15), 2, 3, 5, "SM AUTO", "J32 ribbon");
                BitConverter.GetBytes((short)0x0F80).CopyTo(record, 8); // five error codes on the first fiber
                // Finishing the splice makes the app log it, and the wait confirms it was stored.
                tool.FinishSplice(record);
                Assert.True(Host.WaitFor(() => ValviRa.Database.GetFusionSplicerLogs().Count == before + 1), "The splice was not logged");
            }
            finally
            {
                Environment.SetEnvironmentVariable("WELMEBEX_GPS", null);
            }

            Click(menu.LogClicked);
            WaitForPage<FSLogDataScreen>();
            var log = ViewModel<ViewModels.Devices.FS.FSLogDataViewModel>();
            Assert.True(Host.WaitFor(() => !log.ShowLoading && log.LogsData.Count == before + 1));
            // The new splice is the last entry in the log list.
            var splice = log.LogsData.Last();
            Assert.Equal(("SM AUTO", "J32 ribbon", 2, new DateTime(2026, 11, 2, 9, 30, 15)), (splice.ModeTitle, splice.Comment, splice.FiberCount, splice.LogDate));
            // The latitude is the one taken from the variable at splice time.
            Assert.Equal((0.03f, 0.5f, 43.0625), (splice.Fibers[1].Loss, splice.Fibers[1].CleaveRight, splice.Latitude));

            Click(log.ExportClick);
            Assert.True(Host.WaitFor(() => TopPopup is InputPopupPage));
            var name = (InputPopupViewModel)Host.RunOnMain(() => TopPopup.BindingContext);
            int exports = Host.RunOnMain(() => ValviRa.Database.GetExportHistories().Count);
            // OK accepts the name offered in the input popup.
            ToolSteps.Tap(TopPopup, b => b.Command == name.OkTapped);
            Assert.True(Host.WaitFor(() => ValviRa.Database.GetExportHistories().Count == exports + 1), "The export was not recorded");
            var history = Host.RunOnMain(() => ValviRa.Database.GetExportHistories().Last());
            // The history keeps the serial, which is the part of the advertised name after the
            // underscore.
            Assert.Equal("32000000000000A1", history.SerialNo);
            // The popup closes and the written file contains the splice comment.
            Assert.True(Host.WaitFor(() => TopPopup == null && System.IO.File.ReadAllText(history.LogsPath).Contains("J32 ribbon")));

            System.Threading.Thread.Sleep(1100); // the view model takes one tap a second
            Click(log.ItemSelected, splice);
            WaitForPage<FSLogDetail>();
            var detail = ViewModel<FSLogDetailViewModel>();
            Assert.Equal(("SM AUTO", "J32 ribbon"), (detail.LogMode, detail.LogMemo));
            // The location label includes 43.06, taken from the recorded 43.0625.
            Assert.Contains("43.06", detail.LocationValueLabel);
            // Five codes show four at a time: the second page holds the fifth alone.
            var fifth = Utils.Utils.GetErrorIndivFS(new System.Collections.Generic.List<string> { "FERRBIT_GAP" }, AppResources.Culture);
            Assert.True(Host.WaitFor(() => detail.LogError == fifth), detail.LogError);
        }
    }
}
