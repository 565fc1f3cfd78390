using System.Linq;
using Android.Bluetooth.Fake;
using AndroidHost;
using WelmeBex.Bluetooth;
using WelmeBex.Database;
using WelmeBex.Models;
using WelmeBex.ViewModels;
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
        public CleaverJobTests() { ToolSteps.Reset(); }

        /// <summary>Connects the CT from TopScreen and opens its menu, with the first-use coach marks already seen.</summary>
        static CTIndividualMenuViewModel OpenMenu(CtTool tool)
        {
            Host.RunOnMain(() => DependencyService.Get<ISharePreference>().UpdateValue("TUTORIAL_CT", "TUTORIAL_CT"));
            var item = ToolSteps.Connect<CtItemModel>(tool, DeviceType.CT);
            ToolSteps.OpenMenu(item, DeviceType.CT);
            WaitForPage<CTIndividualMenuScreen>();
            var menu = ViewModel<CTIndividualMenuViewModel>();
            Assert.True(Host.WaitFor(() => menu.ListCounter != null && menu.FiberCount != 0), "The CT menu did not load");
            return menu;
        }

        [Fact]
        public void J22_TheCtMenuShowsTheCleaverStatus()
        {
            var tool = (CtTool)FakeRadio.CreateTool("CT50-220001");
            tool.Battery = 64;
            tool.Rotation = 3;
            tool.Height = 2;
            tool.DefaultAdd = 4;
            tool.Counters[3, 2] = 120;
            tool.Counters[5, 0] = 0x8000 | 1000;
            var menu = OpenMenu(tool);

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
                tool.Counters[position, 0] = 0x8000 | 1000;
            }
            var menu = OpenMenu(tool);

            tool.MoveTo(0, 0); // the blade is set back by hand: the tool reports the position
            Assert.True(Host.WaitFor(() => TopPopup is ConfirmPopupPage), "No rotate dialog");
            var dialog = (BaseConfirmViewModel)Host.RunOnMain(() => TopPopup.BindingContext);
            Assert.Contains("1 → 4", dialog.Title);
            ToolSteps.Tap(TopPopup, dialog.Ok);

            Assert.True(Host.WaitFor(() => menu.RotationPositionOfBlade == 3 && tool.Rotation == 3));
            Assert.Equal(3, tool.Commands.Count(c => c == "&MR"));
            Assert.Null(TopPopup);
        }

        [Fact]
        public void J24_ClearingTheFibreCountSetsItBackToOne()
        {
            var tool = (CtTool)FakeRadio.CreateTool("CT50-240001");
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

            Click(menu.BatteryAreaClick);
            Assert.True(Host.WaitFor(() => TopPopup is EditSliderPopupPage));
            var slider = (SliderPopupViewModel)Host.RunOnMain(() => TopPopup.BindingContext);
            Assert.Equal(20, slider.SliderValue);
            Host.RunOnMain(() => slider.SliderValue = 35);
            ToolSteps.Tap(TopPopup, slider.TextViewModel.SaveButtonName);

            Assert.True(Host.WaitFor(() => menu.BatteryWarningThreshold == 35));
            Assert.Equal(35, tool.BatteryWarning);
            Assert.Null(TopPopup);
        }

        [Fact]
        public void J28_ACutIsLoggedWithTheGpsPositionOrWithoutOneWhenThereIsNone()
        {
            var tool = (CtTool)FakeRadio.CreateTool("CT50-280001");
            tool.Rotation = 6;
            tool.Height = 1;
            ToolSteps.Connect<CtItemModel>(tool, DeviceType.CT);
            int before = Host.RunOnMain(() => ValviRa.Database.GetCleaverLogs().Count);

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
            Assert.Equal(new[] { 35.5, 361 }, logs.Select(l => l.Latitude));
            Assert.Equal(new[] { 139.25, 361 }, logs.Select(l => l.Longitude));
            Assert.All(logs, l => Assert.Equal((7, "Middle"), (l.RotatePosition, l.HeightPosition)));
            Assert.Equal(2, tool.Counters[6, 1]);
        }
    }
}
