using System;
using System.Linq;
using Android.Bluetooth.Fake;
using AndroidHost;
using WelmeBex.Bluetooth;
using WelmeBex.ViewModels;
using WelmeBex.ViewModels.Base;
using WelmeBex.Views;
using Xunit;
using DeviceType = WelmeBex.Utils.Constants.DeviceType;

namespace WelmeBex.Tests
{
    /// <summary>
    /// The FS fusion splicer jobs, on a fake FS connected from TopScreen's FS tab.
    /// </summary>
    public class SplicerJobTests : AppTest
    {
        public SplicerJobTests() { ToolSteps.Reset(); }

        static FSIndividualMenuViewModel OpenMenu(FsTool tool)
        {
            var item = ToolSteps.Connect<FsItemModel>(tool, DeviceType.FS);
            ToolSteps.OpenMenu(item, DeviceType.FS);
            WaitForPage<FSIndividualMenuScreen>();
            return ViewModel<FSIndividualMenuViewModel>();
        }

        [Fact]
        public void J30_TheFsMenuShowsTheSplicerStatusAndResetsTheArcCount()
        {
            var tool = (FsTool)FakeRadio.CreateTool("FS01_30000000000000A1");
            tool.ArcCount = 41;
            tool.TotalCount = 900;
            tool.NextMaintenance = new DateTime(2027, 3, 1);
            tool.PairedRS = 2;
            tool.Battery = 70;
            var menu = OpenMenu(tool);
            Assert.True(Host.WaitFor(() => menu.ArcCount == 41 && menu.IsShowContentView), "The FS menu did not load");
            Assert.Equal(900, menu.TotalCount);
            Assert.Equal(2, menu.RsPairedCount);
            Assert.Equal(Utils.Utils.ConvertDateToMiliseconds(2027, 3, 1), menu.NextMaintainance);
            Assert.Equal("70%", menu.BatteryDisplay);

            tool.Arc();
            Assert.True(Host.WaitFor(() => menu.ArcCount == 42 && menu.TotalCount == 901));

            Click(menu.ArcResetClicked);
            Assert.True(Host.WaitFor(() => TopPopup is ConfirmPopupPage));
            ToolSteps.Tap(TopPopup, Localize.Resource.AppResources.YES);
            Assert.True(Host.WaitFor(() => menu.ArcCount == 0));
            Assert.Equal(0u, tool.ArcCount);
        }
    }
}
