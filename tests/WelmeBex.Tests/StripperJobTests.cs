using System;
using System.Linq;
using System.Threading;
using Android.Bluetooth.Fake;
using AndroidHost;
using WelmeBex.Bluetooth;
using WelmeBex.Localize.Resource;
using WelmeBex.ViewModels;
using WelmeBex.ViewModels.Base;
using WelmeBex.Views;
using Xamarin.Forms;
using Xunit;
using DeviceType = WelmeBex.Utils.Constants.DeviceType;

namespace WelmeBex.Tests
{
    /// <summary>
    /// The RS ribbon stripper jobs, on a fake RS connected from TopScreen.
    /// </summary>
    public class StripperJobTests : AppTest
    {
        public StripperJobTests() { ToolSteps.Reset(); }

        static readonly Random Serials = new Random();

        /// <summary>A new RS03 with a serial no other test uses.</summary>
        static RsTool NewTool() => (RsTool)FakeRadio.CreateTool("RS03-" + Serials.Next(10000000, 99999999));

        static Models.RibbonStrippers Row(FakeTool tool) => ValviRa.Database.GetRibbonStripper(tool.Address);

        /// <summary>Connects the RS from TopScreen, opens its menu and waits until it has loaded from the tool.</summary>
        static RSIndividualMenuViewModel OpenMenu(RsItemModel item)
        {
            ToolSteps.OpenMenu(item, DeviceType.RS);
            WaitForPage<RSIndividualMenuScreen>();
            var menu = ViewModel<RSIndividualMenuViewModel>();
            Assert.True(Host.WaitFor(() => menu.IsBleConnected && menu.IsShowContentView && menu.BatteryDisplay != null), "The RS menu did not load");
            return menu;
        }

        /// <summary>Runs a menu command once its one-tap-a-second rule lets it through, and returns the popup it opens.</summary>
        static T Open<T>(System.Windows.Input.ICommand command) where T : class
        {
            Thread.Sleep(1100);
            Click(command);
            T popup = null;
            Assert.True(Host.WaitFor(() => (popup = Host.RunOnMain(() => TopPopup?.BindingContext as T)) != null), "No popup for " + typeof(T).Name);
            return popup;
        }

        [Fact]
        public void J02_AToolInRangeIsListedThenPairedConnectedAndSaved()
        {
            var tool = NewTool();
            var item = ToolSteps.Connect<RsItemModel>(tool, DeviceType.RS);

            Assert.True(tool.Bonded && FakeRadio.IsBondedWithPhone(tool.Address));
            Assert.Equal(Utils.Constants.ItemOrder.Connected, item.Index);
            Assert.Equal(tool.SoftwareRevision, item.Version);
            var row = Row(tool);
            Assert.Equal((tool.Serial, "RS03", "RS"), (row.SerialNo, row.ModelName, row.Type));
        }

        [Fact]
        public void J03_DisconnectWritesTheDeleteBondAndForgetRemovesTheSavedTool()
        {
            var tool = NewTool();
            var item = ToolSteps.Connect<RsItemModel>(tool, DeviceType.RS);
            var tab = ToolSteps.Tab(DeviceType.RS);

            Host.RunOnMain(() => item.ConnectBLClickCallBack(item));
            Assert.True(Host.WaitFor(() => TopPopup is ConfirmPopupPage));
            ToolSteps.Tap(TopPopup, AppResources.YES);
            Assert.True(Host.WaitFor(() => TopPopup == null && !tool.IsConnected && !item.IsConnecting));
            Assert.False(tool.Bonded); // the delete-bond write reached the tool
            Assert.NotNull(Row(tool));

            Host.RunOnMain(() => item.DeleteDevice());
            Assert.True(Host.WaitFor(() => TopPopup is ConfirmPopupPage), "No delete confirm; state " + item.ConnectionState + " connecting " + item.IsConnecting);
            ToolSteps.Tap(TopPopup, AppResources.YES);
            Assert.True(Host.WaitFor(() => Row(tool) == null));
            // The tool is still in range: it may show again, but only as one that can connect.
            Assert.True(Host.WaitFor(() => tab.ListItem.Where(i => i.Address == tool.Address).All(i => i.Index == Utils.Constants.ItemOrder.CanConnect && !i.IsExistOnDB())),
                string.Join(";", tab.ListItem.Where(i => i.Address == tool.Address).Select(i => i.Index + "/" + i.IsExistOnDB() + "/" + ReferenceEquals(i, item))));
        }

        [Fact]
        public void J04_ANicknameOfAtMostEightBytesIsWrittenAndALongerOneIsRefused()
        {
            var tool = NewTool();
            var item = ToolSteps.Connect<RsItemModel>(tool, DeviceType.RS);
            var tab = ToolSteps.Tab(DeviceType.RS);

            InputPopupViewModel Rename(string name)
            {
                Thread.Sleep(1100);
                Host.RunOnMain(() => tab.ItemLongLicked.Execute(tab.ListItem.IndexOf(item).ToString()));
                Assert.True(Host.WaitFor(() => TopPopup is InputPopupPage));
                var popup = (InputPopupViewModel)Host.RunOnMain(() => TopPopup.BindingContext);
                Host.RunOnMain(() => popup.InputText = name);
                ToolSteps.Tap(TopPopup, AppResources.OK);
                Assert.True(Host.WaitFor(() => TopPopup == null));
                return popup;
            }

            Rename("Bench 12");
            Assert.True(Host.WaitFor(() => tool.NickName == "Bench 12" && item.NickName == "Bench 12"));
            Assert.Equal("Bench 12", Row(tool).NickName);

            Rename("Bench 123");
            Thread.Sleep(500);
            Assert.Equal("Bench 12", tool.NickName);
        }
    }
}
