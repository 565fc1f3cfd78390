using System.Linq;
using Android.Bluetooth.Fake;
using AndroidHost;
using WelmeBex.Bluetooth;
using WelmeBex.Database;
using WelmeBex.Models;
using WelmeBex.ViewModels;
using WelmeBex.Views;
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
        }
    }
}
