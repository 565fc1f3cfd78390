/*
 * Runs the CT cleaver screens against a fake CtTool: each test sets the tool's counters, position
 * or settings, connects it from TopScreen, and checks what the view models show and what the tool
 * received or stores. Connect waits for the item's blade read before returning, and OpenMenu marks
 * the CT coach marks as seen, so no tutorial popup covers the menu. Cut logs, export history and
 * stripper records are read back from ValviRa.Database through Host.RunOnMain, on the main thread.
 */
using System.Linq;
using Android.Bluetooth.Fake;
using AndroidHost;
using WelmeBex.Bluetooth;
using WelmeBex.Database;
using WelmeBex.Models;
using WelmeBex.ViewModels;
using WelmeBex.Localize.Resource;
using WelmeBex.Views;
using WelmeBex.ViewModels.Base;
using Xamarin.Forms;
using Xunit;
using DeviceType = WelmeBex.Utils.Constants.DeviceType;

namespace WelmeBex.Tests
{
    /// <summary>
    /// The CT cleaver jobs, on a fake CT connected from TopScreen.
    /// </summary>
    public class CleaverJobTests : AppTest
    {
        /// <summary>
        /// This body runs after AppTest's constructor has started the host, so each test begins
        /// with reset tool steps on a freshly started app.
        /// </summary>
        public CleaverJobTests() { ToolSteps.Reset(); }

        /// <summary>
        /// Connects the CT from TopScreen, and waits for the blade reads that its item makes on
        /// connecting: a cut sent while they run would overlap them on the counter characteristics.
        /// </summary>
        static CtItemModel Connect(CtTool tool)
        {
            var item = ToolSteps.Connect<CtItemModel>(tool, DeviceType.CT);
            // The wait ends once CountErosion is non-negative, which is the point at which the
            // test treats the blade read as done.
            Assert.True(Host.WaitFor(() => item.CountErosion >= 0), "The CT item did not read its blade");
            return item;
        }

        /// <summary>Connects the CT from TopScreen and opens its menu, with the first-use coach marks already seen.</summary>
        static CTIndividualMenuViewModel OpenMenu(CtTool tool)
        {
            // The key is stored with itself as its value, the same value that J29 expects the app
            // to save once the coach marks have shown.
            Host.RunOnMain(() => DependencyService.Get<ISharePreference>().UpdateValue("TUTORIAL_CT", "TUTORIAL_CT"));
            var item = Connect(tool);
            ToolSteps.OpenMenu(item, DeviceType.CT);
            WaitForPage<CTIndividualMenuScreen>();
            var menu = ViewModel<CTIndividualMenuViewModel>();
            // The wait treats a missing counter list or a zero fibre count as a menu that has not
            // finished loading.
            Assert.True(Host.WaitFor(() => menu.ListCounter != null && menu.FiberCount != 0), "The CT menu did not load");
            return menu;
        }

        [Fact]
        public void J22_TheCtMenuShowsTheCleaverStatus()
        {
            // Counters is indexed by rotation position and height (0 low, 2 high), as the
            // assertions below read it.
            var tool = (CtTool)FakeRadio.CreateTool("CT50-220001");
            tool.Battery = 64;
            tool.Rotation = 3;
            tool.Height = 2;
            tool.DefaultAdd = 4;
            tool.Counters[3, 2] = 120;
            // 0x8000 | 1000 is 33768; the menu must show 1000 as the cleave limit and show
            // position 5 low as Limited.
            tool.Counters[5, 0] = 0x8000 | 1000;
            var menu = OpenMenu(tool);

            // At rotation 3, height 2, the menu shows High and takes the blade wear of 120 from
            // Counters[3, 2].
            Assert.Equal(3, menu.RotationPositionOfBlade);
            Assert.Equal(Utils.Constants.HeightPositionState.High, menu.HeightPosition);
            Assert.Equal(120, menu.BladeWare);
            Assert.Equal(4, menu.FiberCount);
            Assert.Equal(1000, menu.CleaveCountLimit);
            Assert.Equal(ColorBlade.Limited, menu.ListCounter[5].ColorLow);
            Assert.Equal(ColorBlade.NotLimit, menu.ListCounter[3].ColorHigh);
            Assert.Equal(64, Host.RunOnMain(() => menu.DeviceSelected.BatteryLevel));
            // The screen hands its connected CT to the view model so; that must not fault.
            Host.RunOnMain(() => menu.SetRsItemModel(menu.DeviceSelected, false));
        }

        [Fact]
        public void J23_AWornPositionIsRotatedToTheNextUsablePositionAfterItsConfirmDialog()
        {
            var tool = (CtTool)FakeRadio.CreateTool("CT50-230001");
            for (int position = 0; position < 3; position++)
            {
                // Positions 0, 1 and 2 are at their limit on the low height, so position 3 is the
                // first usable one.
                tool.Counters[position, 0] = 0x8000 | 1000;
            }
            var menu = OpenMenu(tool);

            tool.MoveTo(0, 0); // the blade is set back by hand: the tool reports the position
            Assert.True(Host.WaitFor(() => TopPopup is ConfirmPopupPage), "No rotate dialog");
            var dialog = (BaseConfirmViewModel)Host.RunOnMain(() => TopPopup.BindingContext);
            // The dialog shows positions counted from one: zero-based 0 appears as 1, and 3
            // appears as 4.
            Assert.Contains("1 → 4", dialog.Title);
            ToolSteps.Tap(TopPopup, dialog.Ok);

            Assert.True(Host.WaitFor(() => menu.RotationPositionOfBlade == 3 && tool.Rotation == 3));
            // Moving from 0 to 3 takes three &MR commands, one for each position passed.
            Assert.Equal(3, tool.Commands.Count(c => c == "&MR"));
            Assert.Null(TopPopup);
        }

        [Fact]
        public void J24_ClearingTheFibreCountSetsItBackToOne()
        {
            var tool = (CtTool)FakeRadio.CreateTool("CT50-240001");
            // The menu must start from the tool's own fibre count, 8, and clearing must set both
            // the menu and the tool to 1.
            tool.DefaultAdd = 8;
            var menu = OpenMenu(tool);
            Assert.Equal(8, menu.FiberCount);

            Click(menu.ClearClick);
            Assert.True(Host.WaitFor(() => menu.FiberCount == 1));
            Assert.Equal(1, tool.DefaultAdd);
        }

        [Fact]
        public void J25_TheBatteryWarningLevelIsWrittenToTheCleaver()
        {
            var tool = (CtTool)FakeRadio.CreateTool("CT50-250001");
            var menu = OpenMenu(tool);

            // The battery row, with its CT battery icon, takes the tap.
            Click(ToolSteps.Holding<Views.Customs.SelectedStackView>(Current, e => (e as Image)?.Source is FileImageSource icon && icon.File == "ic_batteryCT.png").OnClicked);
            Assert.True(Host.WaitFor(() => TopPopup is EditSliderPopupPage));
            var slider = (SliderPopupViewModel)Host.RunOnMain(() => TopPopup.BindingContext);
            // The slider opens at 20; after sliding to 35 and saving, both the menu and the tool
            // must hold 35.
            Assert.Equal(20, slider.SliderValue);
            ToolSteps.Slide(TopPopup, 35);
            ToolSteps.Tap(TopPopup, slider.TextViewModel.SaveButtonName);

            Assert.True(Host.WaitFor(() => menu.BatteryWarningThreshold == 35));
            Assert.Equal(35, tool.BatteryWarning);
            Assert.Null(TopPopup);
        }

        [Fact]
        public void J28_ACutIsLoggedWithTheGpsPositionOrWithoutOneWhenThereIsNone()
        {
            var tool = (CtTool)FakeRadio.CreateTool("CT50-280001");
            // Rotation 6 and height 1 are expected to be logged as position 7 and "Middle".
            tool.Rotation = 6;
            tool.Height = 1;
            Connect(tool);
            int before = Host.RunOnMain(() => ValviRa.Database.GetCleaverLogs().Count);

            // WELMEBEX_GPS supplies a fixed position for the first cut; it is cleared in the
            // finally block, so the second cut runs with none.
            System.Environment.SetEnvironmentVariable("WELMEBEX_GPS", "35.5,139.25");
            try
            {
                tool.Cut();
                Assert.True(Host.WaitFor(() => ValviRa.Database.GetCleaverLogs().Count == before + 1));
            }
            finally
            {
                System.Environment.SetEnvironmentVariable("WELMEBEX_GPS", null);
            }
            tool.Cut();
            Assert.True(Host.WaitFor(() => ValviRa.Database.GetCleaverLogs().Count == before + 2));

            var logs = Host.RunOnMain(() => ValviRa.Database.GetCleaverLogs().OrderBy(l => l.Id).Skip(before).ToList());
            // A cut made with no position is logged with 361 for both latitude and longitude.
            Assert.Equal(new[] { 35.5, 361 }, logs.Select(l => l.Latitude));
            Assert.Equal(new[] { 139.25, 361 }, logs.Select(l => l.Longitude));
            Assert.All(logs, l => Assert.Equal((7, "Middle"), (l.RotatePosition, l.HeightPosition)));
            // Both cuts are counted on the tool at rotation 6, height 1.
            Assert.Equal(2, tool.Counters[6, 1]);
        }

        [Fact]
        public void J39_AWrongServicePasswordIsRefused()
        {
            var settings = OpenSettings();
            // Seven taps on the hidden menu open the service password dialog.
            for (int tap = 0; tap < 7; tap++)
            {
                Click(settings.HideMenuClicked);
            }
            Assert.True(Host.WaitFor(() => TopPopup is InputPopupPage), "No password dialog");
            var dialog = (InputPopupViewModel)Host.RunOnMain(() => TopPopup.BindingContext);
            Host.RunOnMain(() => dialog.InputText = "not-the-password");
            // The OK button is found by the command it is bound to, not by its text.
            ToolSteps.Tap(TopPopup, b => b.Command == dialog.OkTapped);

            Assert.True(dialog.WarningVisible);
            Assert.IsType<InputPopupPage>(TopPopup);
            // After a wrong password, the warning shows, the dialog stays open, and no TopScreen
            // enters serial-update mode.
            Assert.DoesNotContain(Host.ShownPages.OfType<TopScreen>(), page => ((TopViewModel)page.BindingContext).IsUpdateSerialNoMode);
        }

        [Fact]
        public void J39_ServiceModeWritesTheSerialAndModelAndRunsTheInspections()
        {
            var tool = (CtTool)FakeRadio.CreateTool("CT50-390001");
            tool.InspectionPolls = 1;
            Connect(tool);
            var page = ToolSteps.OpenService(tool, DeviceType.CT);
            var edit = (EditSerialNumberViewModel)Host.RunOnMain(() => page.BindingContext);
            Assert.Equal(new[] { "CT50", "CT52", "CT58" }, edit.ListModelNameCT);

            foreach (var inspection in new[] { edit.LEDTapped, edit.MotorTapped, edit.BladeAdjustTapped })
            {
                ToolSteps.Tap(page, b => b.Command == inspection);
                Assert.True(Host.WaitFor(() => TopPopup is ConfirmPopupPage), "No inspection result");
                var result = (BaseConfirmViewModel)Host.RunOnMain(() => TopPopup.BindingContext);
                Assert.Equal(AppResources.UPDATE_SERIAL_ELECTRICEL_SUCCESS, result.Title);
                ToolSteps.Tap(TopPopup, result.Ok);
                Assert.True(Host.WaitFor(() => TopPopup == page && edit.IsActive));
            }
            // The commands, filtered from everything the tool received by substring, must come in
            // this order: for each inspection one & command followed by two % commands.
            Assert.Equal(new[] { "&CHI", "%CHI", "%CHI", "&COI", "%COI", "%COI", "&AS", "%AS", "%AS" }, tool.Commands.Where(c => c.Contains("CHI") || c.Contains("COI") || c.Contains("AS")));

            // An LED check the tool ends with an error code shows the code, and the commands work again.
            tool.InspectionResult = "2";
            ToolSteps.Tap(page, b => b.Command == edit.LEDTapped);
            Assert.True(Host.WaitFor(() => TopPopup is ConfirmPopupPage), "No LED check result");
            var failure = (BaseConfirmViewModel)Host.RunOnMain(() => TopPopup.BindingContext);
            Assert.Equal(AppResources.UPDATE_SERIAL_ELECTRICEL_FAILURE + " 2", failure.Title);
            ToolSteps.Tap(TopPopup, failure.Ok);
            Assert.True(Host.WaitFor(() => TopPopup == page && edit.IsActive));

            // The serial and model are set on the main thread; OK must close the dialog and write
            // both to the tool and to the stored stripper record.
            Host.RunOnMain(() => { edit.InputText = "391234"; edit.ModelNameCTCurrent = "CT58"; });
            ToolSteps.Tap(page, b => b.Command == edit.OkTapped);
            Assert.True(Host.WaitFor(() => TopPopup == null), "The service dialog stayed open");
            Assert.Equal(("391234", "CT58"), (tool.Serial, tool.Model));
            var saved = Host.RunOnMain(() => ValviRa.Database.GetRibbonStripper(tool.Address));
            Assert.Equal(("391234", "CT58"), (saved.SerialNo, saved.ModelName));
        }

        [Fact]
        public void J26_TheBladeUseTableShowsTheCountsAndResetsThem()
        {
            var tool = (CtTool)FakeRadio.CreateTool("CT50-260001");
            tool.Counters[2, 0] = 15;
            // The table must show 15 with NotLimit at position 2 low and Limited at position 9
            // high, across its 16 rows.
            tool.Counters[9, 2] = 0x8000 | 1000;
            var menu = OpenMenu(tool);

            Click(menu.CountListClick);
            WaitForPage<CTListBladeUsedScreen>();
            var table = ViewModel<CTListBladeUsedViewModel>();
            Assert.True(Host.WaitFor(() => table.IsShowContentView && table.ListCounter != null));
            Assert.Equal(16, table.ListCounter.Count);
            Assert.Equal((15, ColorBlade.NotLimit), (table.ListCounter[2].Low, table.ListCounter[2].ColorLow));
            Assert.Equal(ColorBlade.Limited, table.ListCounter[9].ColorHigh);

            Click(table.BladeResetClick);
            Assert.True(Host.WaitFor(() => TopPopup is ConfirmPopupPage));
            ToolSteps.Tap(TopPopup, AppResources.YES);
            // After the reset every count must be zero, the tool's counter too, and position 9
            // high must show UnUsed.
            Assert.True(Host.WaitFor(() => table.ListCounter.All(c => c.Low == 0 && c.Middle == 0 && c.High == 0)));
            Assert.Equal(0, tool.Counters[9, 2]);
            Assert.Equal(ColorBlade.UnUsed, table.ListCounter[9].ColorHigh);
        }

        static int Lines(string path)
        {
            // FileShare.ReadWrite lets the export be read while the app may still hold it open for
            // writing; the count skips empty lines.
            using (var reader = new System.IO.StreamReader(new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite)))
            {
                return reader.ReadToEnd().Split('\n', System.StringSplitOptions.RemoveEmptyEntries).Length;
            }
        }

        [Fact]
        public void J27_TheCutLogIsListedExportedWithAValidFileNameAndDeleted()
        {
            var tool = (CtTool)FakeRadio.CreateTool("CT50-270001");
            var menu = OpenMenu(tool);
            int before = Host.RunOnMain(() => ValviRa.Database.GetCleaverLogs().Count);
            tool.Cut();
            Assert.True(Host.WaitFor(() => ValviRa.Database.GetCleaverLogs().Count == before + 1));
            tool.Cut();
            Assert.True(Host.WaitFor(() => ValviRa.Database.GetCleaverLogs().Count == before + 2));

            Click(menu.LogClick);
            WaitForPage<CTLogDataScreen>();
            var log = ViewModel<ViewModels.Devices.CT.CTLogDataViewModel>();
            Assert.True(Host.WaitFor(() => !log.ShowLoading && log.LogsData.Count == before + 2 && log.IsExistLogData));

            Click(log.ExportClick);
            Assert.True(Host.WaitFor(() => TopPopup is InputPopupPage));
            var page = TopPopup;
            var name = (InputPopupViewModel)Host.RunOnMain(() => page.BindingContext);
            var entry = Host.RunOnMain(() => ToolSteps.Descendants(page).OfType<Entry>().Single());
            // The name offered by default is the serial taken from the tool name CT50-270001.
            Assert.Equal("270001", name.InputText);
            Host.RunOnMain(() => entry.Text = "cut log/1"); // a space and a slash: the name check undoes the edit
            Assert.True(Host.WaitFor(() => entry.Text == "270001" && name.InputText == "270001"));
            Host.RunOnMain(() => entry.Text = "cuts-J27");
            int exports = Host.RunOnMain(() => ValviRa.Database.GetExportHistories().Count);
            ToolSteps.Tap(page, b => b.Command == name.OkTapped);
            Assert.True(Host.WaitFor(() => ValviRa.Database.GetExportHistories().Count == exports + 1), "The export was not recorded");
            var history = Host.RunOnMain(() => ValviRa.Database.GetExportHistories().Last());
            Assert.Equal(("270001", "CT50"), (history.SerialNo, history.ModelName));
            // The exported file is named with the typed name followed by an underscore.
            Assert.StartsWith("cuts-J27_", System.IO.Path.GetFileName(history.LogsPath));
            // The export must hold one line for each log plus one more line.
            Assert.True(Host.WaitFor(() => Lines(history.LogsPath) == before + 3));
            Assert.True(Host.WaitFor(() => TopPopup == null));

            System.Threading.Thread.Sleep(1100); // the view model takes one tap a second
            Click(log.DeleteClick);
            Assert.True(Host.WaitFor(() => TopPopup is ConfirmPopupPage));
            ToolSteps.Tap(TopPopup, AppResources.YES);
            // Deleting must empty both the shown list and the database.
            Assert.True(Host.WaitFor(() => log.ShowMessageNoData && log.LogsData.Count == 0));
            Assert.Empty(Host.RunOnMain(() => ValviRa.Database.GetCleaverLogs()));
        }

        [Fact]
        public void J29_TheCoachMarksShowOnceOverTheFirstCtMenuAndOkClosesThem()
        {
            // Deleting the preference makes the coach marks show again on this run.
            Host.RunOnMain(() => DependencyService.Get<ISharePreference>().DeleteValue("TUTORIAL_CT"));
            var tool = (CtTool)FakeRadio.CreateTool("CT50-290001");
            var item = Connect(tool);
            ToolSteps.OpenMenu(item, DeviceType.CT);
            WaitForPage<CTIndividualMenuScreen>();

            Assert.True(Host.WaitFor(() => TopPopup is TutorialScreen), "No coach marks");
            var tutorial = (TutorialViewModel)Host.RunOnMain(() => TopPopup.BindingContext);
            Assert.Single(tutorial.TutorialInformations);
            Assert.True(tutorial.IsSelect);
            // The preference is saved as soon as the coach marks show, before they are closed.
            Assert.Equal("TUTORIAL_CT", Pref("TUTORIAL_CT"));

            Click(tutorial.ButtonSkipClick);
            // The check runs straight after the tap, with no wait, so skip must close the popup at
            // once.
            Assert.Null(TopPopup);
        }
    }
}
