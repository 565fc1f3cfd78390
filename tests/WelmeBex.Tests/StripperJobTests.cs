/*
 * End-to-end tests that drive the app's RS and FS screens against a fake Bluetooth radio and its
 * simulated tools. They check each result in up to three places: the fake tool's own fields, the
 * view models of the open screens, and the rows that ValviRa.Database holds. Small helpers build a
 * new RS03 (NewTool), connect it and open its menu (OpenMenu), open a menu command's popup (Open)
 * and press one of its buttons (TapAndClose). Many screens ignore taps less than a second apart,
 * so these helpers and the tests sleep 1100 ms before such a tap. The fake radio, the database and
 * the shared Random persist across tests, and the constructor resets ToolSteps before each test.
 */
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
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so this reset runs before every
        /// test, ahead of any tool being connected.
        /// </summary>
        public StripperJobTests() { ToolSteps.Reset(); }

        /// <summary>
        /// One generator shared by all tests. It gives the eight-digit serials of NewTool and the
        /// four-digit suffixes of condition titles, so each test finds its own rows in the shared
        /// database by a value drawn for it.
        /// </summary>
        static readonly Random Serials = new Random();

        /// <summary>A new RS03 with a serial no other test uses.</summary>
        static RsTool NewTool() => (RsTool)FakeRadio.CreateTool("RS03-" + Serials.Next(10000000, 99999999));

        /// <summary>
        /// Looks up the saved row by the tool's address. Tests take a null result to mean the tool
        /// is not saved.
        /// </summary>
        static Models.RibbonStrippers Row(FakeTool tool) => ValviRa.Database.GetRibbonStripper(tool.Address);

        /// <summary>Connects the RS from TopScreen, opens its menu and waits until it has loaded from the tool.</summary>
        static RSIndividualMenuViewModel OpenMenu(RsItemModel item)
        {
            // ToolSteps.OpenMenu does the connect and the tap. The waits below confirm that the
            // menu page and its view model are up.
            ToolSteps.OpenMenu(item, DeviceType.RS);
            WaitForPage<RSIndividualMenuScreen>();
            var menu = ViewModel<RSIndividualMenuViewModel>();
            // All three conditions must hold before the caller's assertions read menu values.
            // Asserting earlier could race the load.
            Assert.True(Host.WaitFor(() => menu.IsBleConnected && menu.IsShowContentView && menu.BatteryDisplay != null), "The RS menu did not load");
            return menu;
        }

        /// <summary>Runs a menu command once its one-tap-a-second rule lets it through, and returns the popup it opens.</summary>
        static T Open<T>(System.Windows.Input.ICommand command) where T : class
        {
            // Just over one second since the previous tap, so the command is not dropped by the
            // one-tap-a-second rule. If it were dropped, no popup would appear and the wait below
            // would time out.
            Thread.Sleep(1100);
            Click(command);
            T popup = null;
            // The popup is captured inside the wait's condition. The first poll where the top
            // popup is bound to a T ends the wait and fills popup. A popup of another type keeps
            // the wait going.
            Assert.True(Host.WaitFor(() => (popup = TopPopup?.BindingContext as T) != null), "No popup for " + typeof(T).Name);
            return popup;
        }

        [Fact]
        public void J02_AToolInRangeIsListedThenPairedConnectedAndSaved()
        {
            var tool = NewTool();
            // ToolSteps.Connect returns this tool's row in the RS tab as an RsItemModel, once the
            // connection is made.
            var item = ToolSteps.Connect<RsItemModel>(tool, DeviceType.RS);

            // Bonding is checked on both sides: the fake tool's own flag and the fake radio's
            // record for the phone.
            Assert.True(tool.Bonded && FakeRadio.IsBondedWithPhone(tool.Address));
            Assert.Equal(Utils.Constants.ItemOrder.Connected, item.Index);
            // The version shown on the row is the tool's software revision.
            Assert.Equal(tool.SoftwareRevision, item.Version);
            var row = Row(tool);
            // The tool advertised the name "RS03-" plus its serial. The saved row holds that
            // serial, the model RS03 and the type RS as separate fields.
            Assert.Equal((tool.Serial, "RS03", "RS"), (row.SerialNo, row.ModelName, row.Type));
        }

        [Fact]
        public void J03_DisconnectWritesTheDeleteBondAndForgetRemovesTheSavedTool()
        {
            var tool = NewTool();
            var item = ToolSteps.Connect<RsItemModel>(tool, DeviceType.RS);
            var tab = ToolSteps.Tab(DeviceType.RS);

            // Runs on the main thread, as a tap on the row's connect button would. For a connected
            // row this asks before disconnecting.
            Host.RunOnMain(() => item.ConnectBLClickCallBack(item));
            Assert.True(Host.WaitFor(() => TopPopup is ConfirmPopupPage));
            ToolSteps.Tap(TopPopup, AppResources.YES);
            // The popup must be gone, the tool's link down and the row no longer connecting, all
            // at once.
            Assert.True(Host.WaitFor(() => TopPopup == null && !tool.IsConnected && !item.IsConnecting));
            Assert.False(tool.Bonded); // the delete-bond write reached the tool
            // Disconnecting keeps the saved row. Only the forget step below removes it.
            Assert.NotNull(Row(tool));

            // Forgetting needs its own confirmation. The failure message reports the row's state,
            // to show why no dialog appeared.
            Host.RunOnMain(() => item.DeleteDevice());
            Assert.True(Host.WaitFor(() => TopPopup is ConfirmPopupPage), "No delete confirm; state " + item.ConnectionState + " connecting " + item.IsConnecting);
            ToolSteps.Tap(TopPopup, AppResources.YES);
            // The database row goes first. The list check below holds trivially if no row for this
            // address is listed at all, since All is true on an empty sequence.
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

            // Local helper for one rename. It waits out the tap rule, long-presses the row to open
            // the input popup, sets the text on the main thread, taps OK and waits until the popup
            // closes.
            InputPopupViewModel Rename(string name)
            {
                // Without this pause, the second long press would come within a second of the
                // first and could be ignored.
                Thread.Sleep(1100);
                ToolSteps.LongPressRow(item, DeviceType.RS);
                Assert.True(Host.WaitFor(() => TopPopup is InputPopupPage));
                var popup = (InputPopupViewModel)Host.RunOnMain(() => TopPopup.BindingContext);
                Host.RunOnMain(() => popup.InputText = name);
                ToolSteps.Tap(TopPopup, AppResources.OK);
                Assert.True(Host.WaitFor(() => TopPopup == null));
                return popup;
            }

            // "Bench 12" is eight ASCII characters, so eight bytes: the largest name the test
            // expects to be written.
            Rename("Bench 12");
            // Both the fake tool and the list row must show the new name before the saved row is
            // checked.
            Assert.True(Host.WaitFor(() => tool.NickName == "Bench 12" && item.NickName == "Bench 12"));
            Assert.Equal("Bench 12", Row(tool).NickName);

            // "Bench 123" is nine bytes, one over the limit.
            Rename("Bench 123");
            // A refusal leaves nothing to wait for, so the test waits a fixed half second and then
            // checks that the tool still has the old name.
            Thread.Sleep(500);
            Assert.Equal("Bench 12", tool.NickName);
        }

        /// <summary>Taps the button of the popup on top that runs this command, and waits until the popup has closed.</summary>
        static void TapAndClose(System.Windows.Input.ICommand command)
        {
            // Picks the button bound to this exact command instead of matching its text.
            ToolSteps.Tap(TopPopup, b => b.Command == command);
            // Callers rely on this wait, so that the next Open does not find this popup still on
            // top.
            Assert.True(Host.WaitFor(() => TopPopup == null), "The popup stayed open");
        }

        [Fact]
        public void J06_J08_TheRsMenuShowsTheStatusEachEditReachesTheToolAndReadsBackAndTheBladeCounterResets()
        {
            var tool = NewTool();
            // Every value is set on the fake tool before connecting, so the menu can only show
            // them by reading the tool.
            tool.Battery = 64;
            tool.StripCount = 37;
            tool.BladeWarning = 500;
            tool.HeatLevel = 2;
            tool.CompletionTime = 12;
            tool.PowerOffTime = 7;
            tool.BuzzerVolume = 4;
            var item = ToolSteps.Connect<RsItemModel>(tool, DeviceType.RS);
            var menu = OpenMenu(item);
            // The tool's heat level 2 shows as 3, since the menu displays the tool's level plus
            // one. Battery 64 shows as "64%". Eco is false because EcoMode was not set.
            Assert.Equal(("64%", 37, 500, 3, 12, 7, 4, false), (menu.BatteryDisplay, menu.StripCountValue, menu.BladeUseWarningThreshold, menu.HeatTemperatureLevelDisPlay, menu.CompletionTimeValue, menu.ShutdownTimeValue, menu.BuzzerVolume, menu.IsEcoMode));

            // J07: a level popup, three number popups, the buzzer popup and the eco switch.
            var level = Open<EditLevelPopupViewModel>(menu.HeatTemperatureLevelClick);
            // Choosing 4 in the popup writes 3 to the tool: the same one-step shift, in the other
            // direction.
            Host.RunOnMain(() => level.Level = 4);
            TapAndClose(level.OkTapped);
            Assert.True(Host.WaitFor(() => tool.HeatLevel == 3));
            // Each pair is a menu command and the text typed into its number popup. Every pass
            // goes through Open, so every pass is paced by its own one-second pause.
            foreach (var (command, value) in new[] { (menu.RegularCompletionTimeClicked, "45"), (menu.ShutdownTimeClicked, "9"), (menu.BladeUsedClick, "1200") })
            {
                var input = Open<InputPopupViewModel>(command);
                Host.RunOnMain(() => input.InputText = value);
                TapAndClose(input.OkTapped);
            }
            // One wait covers all three writes. BladeWarning is compared with 1200u because the
            // fake tool holds it unsigned.
            Assert.True(Host.WaitFor(() => (tool.CompletionTime, tool.PowerOffTime, tool.BladeWarning) == (45, 9, 1200u)));
            var buzzer = Open<BuzzerSettingPopupViewModel>(menu.BuzzerVolumeClicked);
            // Inside the buzzer popup, this opens the heat-completed setting. The slider on top is
            // then moved to 8.
            Click(buzzer.HeatCompletedClick);
            ToolSteps.Slide(TopPopup, 8);
            TapAndClose(buzzer.DoneBuzzerSettingClick);
            Assert.True(Host.WaitFor(() => tool.BuzzerVolume == 8));
            // The popup also sends a flag string with the volume, and the test checks it exactly.
            Assert.Equal("01101111", tool.BuzzerFlags);
            // A pause before the eco switch, for the same one-tap-a-second rule.
            Thread.Sleep(1100);
            Click(menu.SwitchModeClick);
            // Back waits for the menu to take the tool's reply, which saves the mode.
            Assert.True(Host.WaitFor(() => tool.EcoMode == 1 && Row(tool).PreheatMode == 1));

            // They read back from the tool in a fresh menu, and were saved.
            Click(menu.BackButtonClick);
            // Leaving the menu closes the buzzer popup along with it.
            WaitForPage<TopScreen>();
            // The buzzer popup went with the menu: a language change no longer reaches it.
            bool heard = false;
            // heard turns true if the old popup's language view model raises any property change.
            buzzer.LanguageVM.PropertyChanged += (sender, e) => heard = true;
            // Sends the message that a language change sends. A popup that was still subscribed
            // would react by raising PropertyChanged.
            Host.RunOnMain(() => MessagingCenter.Send(new NavigationMessage(), eNavigationMessage.LanguageChanged.ToString()));
            // MessagingCenter calls its subscribers during Send, so heard can be checked at once.
            Assert.False(heard);
            // A fresh menu, so the values below are read back from the tool, not kept from the old
            // view model.
            menu = OpenMenu(item);
            // The displayed level 4 is the tool's 3 plus one. Eco now reads true after the switch.
            Assert.Equal((4, 45, 9, 1200, 8, true), (menu.HeatTemperatureLevelDisPlay, menu.CompletionTimeValue, menu.ShutdownTimeValue, menu.BladeUseWarningThreshold, menu.BuzzerVolume, menu.IsEcoMode));
            var row = Row(tool);
            // The row stores the tool's own level, 3, not the displayed 4. PreheatMode holds the
            // eco mode.
            Assert.Equal((3u, 45u, 9u, 8u, 1u), (row.HeatLevel, row.RegularCompletionTime, row.PowerOffTime, row.BuzzerVolume, row.PreheatMode));
            Assert.False(Host.RunOnMain(() => item.GetRibbonModel().AtEndOfHeating));

            // J08
            Assert.Equal(37, menu.StripCountValue);
            // The reset confirmation is bound to an RSIndividualMenuViewModel, and
            // ExecuteResetBlade is the command of its confirming button.
            TapAndClose(Open<RSIndividualMenuViewModel>(menu.BladeResetClicked).ExecuteResetBlade);
            // The count drops from 37 to 0 both in the menu and on the tool.
            Assert.True(Host.WaitFor(() => menu.StripCountValue == 0));
            Assert.Equal(0u, tool.StripCount);
        }

        [Fact]
        public void J07_AHeatTimeExtensionChangeIsSaved()
        {
            var tool = NewTool();
            tool.EcoMode = 1; // the extension shows in eco mode
            var menu = OpenMenu(ToolSteps.Connect<RsItemModel>(tool, DeviceType.RS));
            // This input popup writes the heat time extension, which the menu offers because the
            // tool is in eco mode.
            var input = Open<InputPopupViewModel>(menu.HeatTimeExtensionClick);
            Host.RunOnMain(() => input.InputText = "20");
            TapAndClose(input.OkTapped);
            // The tool and the menu's HeatTimeValue must both take 20.
            Assert.True(Host.WaitFor(() => tool.HeatTimeExtension == 20 && menu.HeatTimeValue == 20));
            // Saving can lag behind the write, so it has a wait and a failure message of its own.
            Assert.True(Host.WaitFor(() => Row(tool).HeatTimeExtension == 20), "The extension was not saved");
        }

        [Fact]
        public void J39_ServiceModeOffersAndWritesTheRsModelAsTheToolAdvertisesIt()
        {
            var tool = NewTool();
            ToolSteps.Connect<RsItemModel>(tool, DeviceType.RS);
            // Opens the service screen for the connected tool. The page's binding context is read
            // on the main thread below.
            var page = ToolSteps.OpenService(tool, DeviceType.RS);
            var edit = (EditSerialNumberViewModel)Host.RunOnMain(() => page.BindingContext);
            // The model choice is shown only when both flags are set.
            Assert.True(edit.IsShowModel && edit.IsRS03, "No RS model choice");

            // Chooses the RS03-80 model before the new serial is typed.
            Click(edit.RS0380Tapped);
            Host.RunOnMain(() => edit.InputText = "391235");
            // OK is found by its command, like TapAndClose does for popups.
            ToolSteps.Tap(page, b => b.Command == edit.OkTapped);
            Assert.True(Host.WaitFor(() => TopPopup == null), "The service dialog stayed open");
            // The tool takes both the typed serial and the chosen model. The saved row takes the
            // model name.
            Assert.Equal(("391235", "RS03-80"), (tool.Serial, tool.Model));
            Assert.Equal("RS03-80", Row(tool).ModelName);
        }

        [Fact]
        public void J09_AHeatingCycleOnTheToolIsLogged()
        {
            var tool = NewTool();
            tool.HeatLevel = 2;
            tool.CompletionTime = 14;
            ToolSteps.Connect<RsItemModel>(tool, DeviceType.RS);
            // Log rows are keyed by the stripper row's Id, which exists once the connection has
            // saved the tool.
            uint id = Row(tool).Id;

            // The fake tool reports a finished heating cycle, as the real one would after use.
            tool.CompleteHeating();
            Models.RibbonStripperLogs log = null;
            // SingleOrDefault fails on a second log, so the wait passes only when there is exactly
            // one.
            Assert.True(Host.WaitFor(() => (log = ValviRa.Database.GetRibbonStrippersLogsWithID(id).SingleOrDefault()) != null));
            // The log stores the tool's own level 2, not the displayed 3, along with the
            // completion time.
            Assert.Equal((2u, 14u), (log.HeatLevel, log.RegularCompletionTime));
            // LogDate is in local time, so it is compared with DateTime.Now.
            Assert.True((DateTime.Now - log.LogDate).TotalMinutes < 1);
        }

        /// <summary>Waits until the heating-condition list has loaded and shows the condition with this title.</summary>
        static HeatingConditionItem Listed(SelectHeatConditionViewModel list, string title)
        {
            HeatingConditionItem item = null;
            // The list must have finished loading and must hold the title. The matching item is
            // captured in the condition.
            Assert.True(Host.WaitFor(() => !list.ShowLoading && (item = list.HeatConditions.FirstOrDefault(c => c.HeatTitle == title)) != null), "Not listed: " + title);
            return item;
        }

        [Fact]
        public void J14_ASavedHeatingConditionIsAppliedToTheRs()
        {
            string title = "J14 " + Serials.Next(1000, 9999);
            // The condition is saved before the menu opens, at level 3 and time 20, so the list
            // below has it.
            Host.RunOnMain(() => ValviRa.Database.AddHeatCondition(new Models.HeatConditions { Title = title, HeatLevel = 3, RegularCompletionTime = 20 }));
            var tool = NewTool();
            var item = ToolSteps.Connect<RsItemModel>(tool, DeviceType.RS);
            var menu = OpenMenu(item);

            // A pause before the preset command, which also takes one tap a second.
            Thread.Sleep(1100);
            Click(menu.ApplyPresetClick);
            WaitForPage<SelectEditHeatConditionScreen>();
            // Selecting a condition from the open menu sends it to this RS, with no device choice
            // in between.
            Click(Listed(ViewModel<SelectHeatConditionViewModel>(), title).ItemSelected);

            // Success is shown as a confirm popup carrying this exact message.
            Assert.True(Host.WaitFor(() => TopPopup is ConfirmPopupPage popup && ((BaseConfirmViewModel)popup.BindingContext).Message == AppResources.SELECT_EDIT_HEAT_CONDITION_SUCCESS_MESSSAGE));
            // The condition's level 3 reaches the tool as 2, one less, while the time 20 is sent
            // as it is.
            Assert.Equal((2, 20), (tool.HeatLevel, tool.CompletionTime));
            Assert.Equal((2u, 20u), (Row(tool).HeatLevel, Row(tool).RegularCompletionTime));
            // Closing the success popup returns to the RS menu.
            ToolSteps.Tap(TopPopup, AppResources.CLOSE);
            WaitForPage<RSIndividualMenuScreen>();
        }

        [Fact]
        public void J15_AHeatingConditionIsCreatedEditedAndDeletedByHand()
        {
            string title = "J15" + Serials.Next(1000, 9999);
            // Opens the condition list from the RS tab's button, with no tool connected.
            ToolSteps.TapTabButton(DeviceType.RS, Droid.Resource.Id.btnRsHeatingCondition);
            WaitForPage<SelectEditHeatConditionScreen>();
            var list = ViewModel<SelectHeatConditionViewModel>();
            // Wait for the load to finish before tapping Add.
            Assert.True(Host.WaitFor(() => !list.ShowLoading));

            Click(list.AddNewTapped);
            Assert.True(Host.WaitFor(() => TopPopup is SelectCreationMethodPopupPage));
            // The option with this text is the one this test takes, and it opens the edit popup
            // directly.
            ToolSteps.Tap(TopPopup, AppResources.RS_INDIVIDUAL_PURPOSE_MENU_GO_TO_SELECT_EDIT_HEAT_CONDITION);
            HeatingConditionItem created = null;
            Assert.True(Host.WaitFor(() => (created = TopPopup?.BindingContext as HeatingConditionItem) != null));
            // A new condition starts at level 4 and time 6.
            Assert.Equal((4u, 6u), (created.HeatLevel, created.RegularTimeComplete));
            Host.RunOnMain(() => { created.HeatTitle = title; created.RegularTimeComplete = 25; });
            // Minus takes the level from 4 to 3 before saving.
            Click(created.MinusHeatLevelTapped);
            TapAndClose(created.OkTapped);
            // Same asserts identity: the listed item is the very object that was edited in the
            // popup.
            Assert.Same(created, Listed(list, title));
            var saved = ValviRa.Database.GetHeatConditions().Single(c => c.Title == title);
            // Saved as level 3 and time 25.
            Assert.Equal((3u, 25u), (saved.HeatLevel, saved.RegularCompletionTime));

            Thread.Sleep(1100);
            // A pause, then a popup for the level alone.
            Click(created.EditHeatLevelTapped);
            Assert.True(Host.WaitFor(() => TopPopup is HeatTemperatureLevelPopupPage));
            // Minus on the same item takes its level from 3 to 2.
            Click(created.MinusHeatLevelTapped);
            Thread.Sleep(1100);
            TapAndClose(created.OkTapped);
            // Only the level has changed, to 2.
            Assert.Equal(2u, ValviRa.Database.GetHeatConditions().Single(c => c.Title == title).HeatLevel);

            Thread.Sleep(1100);
            // A long press on the item opens the delete confirmation.
            ToolSteps.LongPress(Current, created.ItemLongClicked);
            Assert.True(Host.WaitFor(() => TopPopup is ConfirmPopupPage));
            ToolSteps.Tap(TopPopup, AppResources.YES);
            // The list loses the exact object, and the database row with this title is gone.
            Assert.True(Host.WaitFor(() => !list.HeatConditions.Contains(created)));
            Assert.DoesNotContain(ValviRa.Database.GetHeatConditions(), c => c.Title == title);
        }

        /// <summary>Opens the RS purpose menu from the RS tab and taps its row with this index (the menu's view model is internal to the app).</summary>
        static void PurposeMenu(int index)
        {
            // Waits out the tap rule, then opens the purpose menu from the RS tab.
            Thread.Sleep(1100);
            ToolSteps.TapTabButton(DeviceType.RS, Droid.Resource.Id.btnRsDetails);
            WaitForPage<RSIndividualPurposeMenuScreen>();
            var menu = Host.RunOnMain(() => Current.BindingContext);
            // MenuItems and ItemClick are read by name through reflection. If either were renamed
            // in the app, this would fail at run time and not at build time.
            var rows = (System.Collections.Generic.IEnumerable<Models.Menu>)menu.GetType().GetProperty("MenuItems").GetValue(menu);
            // The row is picked by its Index property, not its position. First throws if no row
            // has that index.
            Click((System.Windows.Input.ICommand)menu.GetType().GetProperty("ItemClick").GetValue(menu), rows.First(m => m.Index == index));
        }

        [Fact]
        public void J16_AConditionMadeWithTheWizardIsSavedAndSentToTheRs()
        {
            var tool = NewTool();
            var item = ToolSteps.Connect<RsItemModel>(tool, DeviceType.RS);
            string title = "J16" + Serials.Next(1000, 9999);

            // Row 0 of the purpose menu opens the popup for choosing how to create a condition.
            PurposeMenu(0);
            Assert.True(Host.WaitFor(() => TopPopup is SelectCreationMethodPopupPage));
            Thread.Sleep(1100); // the purpose menu takes one tap a second from its start
            ToolSteps.Tap(TopPopup, AppResources.RS_INDIVIDUAL_PURPOSE_MENU_GO_TO_CREATE_HEAT_CONDITION);
            WaitForPage<CreateHeatingConditionScreen>();
            var wizard = ViewModel<CreateHeatingConditionViewModel>();
            Click(wizard.ItemClicked, wizard.MenuItems[1]); // normal ribbon
            Thread.Sleep(1100);
            Click(wizard.ItemClicked, wizard.MenuItems[2]); // 8 to 12 fibres
            HeatingConditionItem made = null;
            Assert.True(Host.WaitFor(() => (made = TopPopup?.BindingContext as HeatingConditionItem) != null));
            // The wizard's answers propose level 3 and time 3.
            Assert.Equal((3u, 3u), (made.HeatLevel, made.RegularTimeComplete));
            Host.RunOnMain(() => made.HeatTitle = title);
            TapAndClose(made.OkTapped);
            // Saved with the proposed level 3 and the typed title.
            Assert.Contains(ValviRa.Database.GetHeatConditions(), c => c.Title == title && c.HeatLevel == 3);

            WaitForPage<SelectEditHeatConditionScreen>();
            // Selected from the list outside a tool menu, a condition goes on to a device choice.
            Click(Listed(ViewModel<SelectHeatConditionViewModel>(), title).ItemSelected);
            WaitForPage<SelectDeviceScreen>();
            var selection = ViewModel<SelectDeviceViewModel>();
            TopItemsModel choice = null;
            // The connected RS is offered with the state Discovered. Null Devices keeps the wait
            // going.
            Assert.True(Host.WaitFor(() => (choice = selection.Devices?.FirstOrDefault(d => d.Address == tool.Address && d.ConnectionState == BLEState.Discovered)) != null), "The connected RS is not offered");
            Click(selection.ItemSelected, choice);

            Assert.True(Host.WaitFor(() => TopPopup is ConfirmPopupPage popup && ((BaseConfirmViewModel)popup.BindingContext).Message == AppResources.SELECT_EDIT_HEAT_CONDITION_SUCCESS_MESSSAGE));
            // The condition's level 3 reaches the tool as 2. The time 3 is sent unchanged.
            Assert.Equal((2, 3), (tool.HeatLevel, tool.CompletionTime));
        }

        [Fact]
        public void J18_RestoringFactorySettingsResetsTheRsAndSavesWhatItReadsBack()
        {
            var tool = NewTool();
            // Values away from what the restore sets, so the assertions below can tell that it
            // ran.
            tool.NickName = "Custom";
            tool.BuzzerVolume = 9;
            tool.EcoMode = 1;
            tool.HeatLevel = 3;
            ToolSteps.Connect<RsItemModel>(tool, DeviceType.RS);
            // Connecting saved the tool's values. The eco mode 1 is stored as PreheatMode.
            Assert.Equal(("Custom", 9u, 1u), (Row(tool).NickName, Row(tool).BuzzerVolume, Row(tool).PreheatMode));

            // Row 6 of the purpose menu opens the restore screen.
            PurposeMenu(6);
            WaitForPage<RestoreSettingScreen>();
            var restore = ViewModel<RestoreSettingViewModel>();
            TopItemsModel unit = null;
            // Only an entry for this address that is marked Connected counts.
            Assert.True(Host.WaitFor(() => (unit = restore.Devices?.FirstOrDefault(d => d.Address == tool.Address && d.Index == Utils.Constants.ItemOrder.Connected)) != null), "The connected RS is not listed");
            // Clicked only when not yet selected, so the click selects this tool instead of
            // undoing an earlier selection.
            if (!unit.Selected)
            {
                Click(restore.ItemSelected, unit);
            }
            Click(restore.RestoreClick);

            // The restore reports its status per device, on the listed entry.
            Assert.True(Host.WaitFor(() => unit.ShowOperationStatus && unit.OperationSuccess));
            // The fake tool records every command it receives, and the restore must have sent this
            // one.
            Assert.Contains("&INIT", tool.Commands);
            // After the restore, the tool has buzzer 5, eco 0, level 1 and an empty nickname.
            Assert.Equal((5, 0, 1, ""), (tool.BuzzerVolume, tool.EcoMode, tool.HeatLevel, tool.NickName));
            // The row is updated from what is read back afterwards, so it has a wait of its own.
            Assert.True(Host.WaitFor(() => Row(tool).BuzzerVolume == 5 && Row(tool).PreheatMode == 0), "The values read back were not saved");
            // The serial is kept. The nickname is compared after Trim, so spaces around the stored
            // name do not fail the check.
            Assert.Equal((tool.Serial, ""), (Row(tool).SerialNo, Row(tool).NickName.Trim()));
        }

        [Fact]
        public void J19_EachRsTutorialTopicPagesThroughItsTextsAndImagesWithNext()
        {
            // The tutorial images are looked up in the Android project's drawable folder, under
            // the repository root.
            var drawables = System.IO.Path.Combine(Repository(), "WelmeBex.Droid", "Resources", "drawable");
            ToolSteps.TapTabButton(DeviceType.RS, Droid.Resource.Id.btnTutorial);
            WaitForPage<RSTutorialScreen>();
            var topics = Host.RunOnMain(() => Current.BindingContext);
            // The topic rows are read on the main thread and copied into a list before any tap
            // changes the page.
            var rows = Host.RunOnMain(() => ((System.Collections.Generic.IEnumerable<Models.Menu>)topics.GetType().GetProperty("MenuItems").GetValue(topics)).ToList());
            var open = (System.Windows.Input.ICommand)topics.GetType().GetProperty("ItemClick").GetValue(topics);
            // The RS tutorial has seven topics.
            Assert.Equal(7, rows.Count);
            foreach (var row in rows)
            {
                // Each topic opens after a one-second pause, because the topic page takes one tap
                // a second.
                Thread.Sleep(1100);
                Click(open, row);
                var screen = WaitForPage<TutorialDetailScreen>();
                var detail = ViewModel<TutorialDetailViewModel>();
                // Reaches the native Android ViewPager behind the single PagerView on the detail
                // screen. Single fails if there is none or more than one.
                var pager = (Android.Support.V4.View.ViewPager)Host.RunOnMain(() => ToolSteps.Native(ToolSteps.Descendants(screen).OfType<Views.Customs.PagerView>().Single()));
                // NEXT moves the native pager one page on, and shows on every page but the last.
                for (int page = 0; page < detail.PageItems.Count; page++)
                {
                    // Before each tap, the pager must be on exactly this page.
                    Assert.Equal(page, pager.CurrentItem);
                    // Takes the pager's child at this index as the view of this page.
                    var view = pager.GetChildAt(page);
                    Assert.Equal(detail.PageItems[page].TextSession1, view.FindViewById<Android.Widget.TextView>(Droid.Resource.Id.Text1).Text);
                    // A page without an image passes. Otherwise a png of that name must exist in
                    // the drawable folder.
                    Assert.True(detail.PageItems[page].Image == null || System.IO.File.Exists(System.IO.Path.Combine(drawables, detail.PageItems[page].Image + ".png")), row.Content + ": " + detail.PageItems[page].Image);
                    // Next is enabled exactly when a page follows. With three pages it is on for
                    // pages 0 and 1 and off for page 2, so the loop stops tapping on the last
                    // page.
                    Assert.True(detail.IsMoveButtonEnable == page < detail.PageItems.Count - 1, row.Content + ": Next on page " + (page + 1) + " of " + detail.PageItems.Count);
                    if (detail.IsMoveButtonEnable)
                    {
                        Click(detail.MoveClick);
                    }
                }
                // Back returns to the topic list for the next row.
                Click(detail.BackButtonClick);
                WaitForPage<RSTutorialScreen>();
            }
        }

        /// <summary>The repository's root, above the test's output folder.</summary>
        static string Repository()
        {
            // Starts in the folder the test binaries run from.
            var folder = new System.IO.DirectoryInfo(AppContext.BaseDirectory);
            // Climbs one parent at a time until a folder holds WelmeBex.Droid, taking that folder
            // as the root.
            while (!System.IO.Directory.Exists(System.IO.Path.Combine(folder.FullName, "WelmeBex.Droid")))
            {
                folder = folder.Parent;
            }
            return folder.FullName;
        }

        /// <summary>Opens the RS firmware update screen from the RS tab's Update button.</summary>
        internal static UpdateFirmwareViewModel OpenUpdate()
        {
            // The Update button of the RS tab leads to this screen. Other tests in the assembly
            // can call this too, since it is internal.
            ToolSteps.TapTabButton(DeviceType.RS, Droid.Resource.Id.btnUpdateFirmware);
            WaitForPage<UpdateFirmwareScreen>();
            return ViewModel<UpdateFirmwareViewModel>();
        }

        [Fact]
        public void J21_TheHiddenFirmwareListRefusesAWrongPassword()
        {
            var update = OpenUpdate();
            // Seven taps on the version open the password popup.
            for (int tap = 0; tap < 7; tap++)
            {
                Click(update.VersionClick);
            }
            InputPopupPage popup = null;
            // Reads the popup stack directly and takes the last InputPopupPage, instead of
            // assuming it is the top popup.
            Assert.True(Host.WaitFor(() => (popup = Rg.Plugins.Popup.Extensions.NavigationExtension.PopupStack.OfType<InputPopupPage>().LastOrDefault()) != null), "No password popup after 7 taps");
            var password = (InputPopupViewModel)Host.RunOnMain(() => popup.BindingContext);
            // Any text other than the password, to make it fail.
            Host.RunOnMain(() => password.InputText = "not-the-password");
            ToolSteps.Tap(popup, b => b.Command == password.OkTapped);

            // A wrong password shows a warning in the popup itself.
            Assert.True(Host.WaitFor(() => password.WarningVisible));
            // Nothing else should happen, so a fixed wait gives a wrong navigation time to show
            // before the checks.
            Thread.Sleep(500);
            // The update screen is still last on the stack, so the hidden list was not pushed.
            Assert.IsType<UpdateFirmwareScreen>(Host.RunOnMain(() => Application.Current.MainPage.Navigation.NavigationStack.Last()));
            // The password popup stays open after the refusal.
            Assert.Contains(popup, Rg.Plugins.Popup.Extensions.NavigationExtension.PopupStack);
        }

        [Fact]
        public void J21_BehindThePasswordALocalFirmwareFileIsListedAndFlashedToTheRs()
        {
            // AddTool makes the tool reachable through the fake radio and returns it, cast back to
            // RsTool.
            var tool = (RsTool)FakeRadio.AddTool(NewTool());
            // 64 different bytes, from 255 down to 192, so a flashed image with bytes lost or out
            // of order will not equal this one.
            var host = Enumerable.Range(0, 64).Select(i => (byte)(255 - i)).ToArray();
            // The serial in the name keeps this file apart from files left by other runs.
            string name = "J21_" + tool.Serial + ".selnodor";
            // The app-specific external files folder of Android, with its Firmware/RS subfolder,
            // which this test fills.
            var folder = System.IO.Path.Combine(Android.App.Application.Context.GetExternalFilesDir(null).AbsolutePath, "Firmware", "RS");
            System.IO.Directory.CreateDirectory(folder);
            // The file holds the host bytes packed by the vendor server's builder, with two
            // further arrays as it takes them.
            System.IO.File.WriteAllBytes(System.IO.Path.Combine(folder, name), VendorServer.VendorFiles.BuildFirmware(host, new byte[20], new byte[20]));
            // The finally deletes the file even when an assertion fails, so later runs do not list
            // it.
            try
            {
                // The screen that the right password opens, made as the update screen makes it.
                var tab = ToolSteps.Tab(DeviceType.RS);
                // Opens the update screen first, so that the list is pushed on top of it as the
                // password would push it.
                OpenUpdate();
                Host.RunOnMain(() => Current.Navigation.PushAsync(new ListUpdateFirmwareScreen(tab)));
                WaitForPage<ListUpdateFirmwareScreen>();
                var list = ViewModel<ListUpdateFirmwareViewModel>();
                FirmwareFileViewModel file = null;
                // The list must show the file by its exact name. A null SelnodorFiles keeps the
                // wait going.
                Assert.True(Host.WaitFor(() => (file = list.SelnodorFiles?.FirstOrDefault(f => f.Name == name)) != null), "The local file is not listed");
                Click(list.SelnodorFileSelected, file);
                Assert.True(file.Selected);
                Click(list.SelectDeviceClick);

                WaitForPage<DeviceSelectionScreen>();
                var selection = ViewModel<DeviceSelectionViewModel>();
                RsItemModel unit = null;
                Assert.True(Host.WaitFor(() => (unit = selection.Devices.OfType<RsItemModel>().FirstOrDefault(d => d.Address == tool.Address)) != null));
                // Connects the tool from the device choice screen.
                Click(unit.ConnectSelected);
                // Update is tapped only once the tool is both connected and selected.
                Assert.True(Host.WaitFor(() => unit.Index == Utils.Constants.ItemOrder.Connected && unit.Selected));
                Click(selection.UpdateClick);
                Assert.True(Host.WaitFor(() => tool.FlashedHost != null));
                // The bytes flashed to the tool must equal the host bytes that were put in the
                // file.
                Assert.Equal(host, tool.FlashedHost);
            }
            finally
            {
                System.IO.File.Delete(System.IO.Path.Combine(folder, name));
            }
        }

        [Fact]
        public void J10_J12_TheChartCountsTheHeatingCyclesTheLogIsExportedAndDeletedAndTheExportIsSharedByMail()
        {
            var tool = NewTool();
            var item = ToolSteps.Connect<RsItemModel>(tool, DeviceType.RS);
            // The log rows for the cycles are keyed by this Id.
            uint id = Row(tool).Id;
            // Three heating cycles, so each chart column for today and this month should count 3.
            for (int cycle = 0; cycle < 3; cycle++)
            {
                tool.CompleteHeating();
            }
            Assert.True(Host.WaitFor(() => ValviRa.Database.GetRibbonStrippersLogsWithID(id).Count == 3));

            // J10: today's and this month's columns count the three cycles, and the mode is remembered.
            var menu = OpenMenu(item);
            Thread.Sleep(1100);
            Click(menu.LogChartClick);
            WaitForPage<DataGraphScreen>();
            var chart = ViewModel<DataGraphViewModel>();
            // The chart has three modes and has finished loading.
            Assert.True(Host.WaitFor(() => chart.Modes?.Count == 3 && !chart.ShowLoadingView));
            // A tab tap is ignored while the chart is still building its columns: tap again until it is taken.
            bool Column(int tab, Func<Models.GraphDatatPoint, bool> match)
            {
                if (chart.SelectedTabIndex != tab)
                {
                    ToolSteps.TapTab(tab);
                }
                return chart.Modes[tab].ListPoint?.Any(match) == true;
            }
            // Tab 2 is the monthly view: one point for this month and year, with value 3.
            Assert.True(Host.WaitFor(() => Column(2, p => p.PointDate.Month == DateTime.Today.Month && p.PointDate.Year == DateTime.Today.Year && p.Value == 3)), "No monthly column of 3");
            // Selecting tab 2 stores "2" as the preferred graph mode.
            Assert.Equal("2", Pref("graph_display_mode"));
            // Tab 0 is the daily view: today's point is 3 and highlighted.
            Assert.True(Host.WaitFor(() => Column(0, p => p.PointDate == DateTime.Today && p.Value == 3 && p.IsHighLight)), "No daily column of 3 today");

            // J11: the list, a CSV export recorded in the history, then delete all.
            Click(chart.ListClicked);
            // The list button opens the log list, which must hold the three cycles.
            WaitForPage<LogDataScreen>();
            var logs = ViewModel<LogDataViewModel>();
            Assert.True(Host.WaitFor(() => logs.LogsData.Count == 3));
            // The export button takes one tap a second, so this pause comes before the tap.
            Thread.Sleep(1100);
            Click(logs.ExportClick);
            InputPopupViewModel fileName = null;
            Assert.True(Host.WaitFor(() => (fileName = TopPopup?.BindingContext as InputPopupViewModel) != null));
            // The file name field is filled in with the tool's serial at first.
            Assert.Equal(tool.Serial, fileName.InputText);
            Host.RunOnMain(() => fileName.InputText = "rs_" + tool.Serial);
            TapAndClose(fileName.OkTapped);
            Models.ExportHistories export = null;
            // The export is recorded in the history under the tool's serial, and its path is read
            // from there.
            Assert.True(Host.WaitFor(() => (export = ValviRa.Database.GetExportHistories().FirstOrDefault(h => h.SerialNo == tool.Serial)) != null), "The export was not recorded");
            Assert.True(Host.WaitFor(() => TopPopup == null));
            var csv = System.IO.File.ReadAllLines(export.LogsPath);
            // The typed name becomes the start of the file name, followed by an underscore.
            Assert.StartsWith("rs_" + tool.Serial + "_", System.IO.Path.GetFileName(export.LogsPath));
            Assert.Equal("LogDate,HeatLevel,RegularCompletionTime", csv[0]);
            // One header line plus one line for each of the three logs.
            Assert.Equal(4, csv.Length);
            // The second CSV column is the level, and it must match HeatLevelDisplay of the list
            // in the same order.
            Assert.Equal(logs.LogsData.Select(l => l.HeatLevelDisplay.ToString()), csv.Skip(1).Select(l => l.Split(',')[1])); // the levels that the list shows

            Thread.Sleep(1100);
            // Delete all, after a pause, then a confirmation.
            Click(logs.DeleteClick);
            Assert.True(Host.WaitFor(() => TopPopup is ConfirmPopupPage));
            ToolSteps.Tap(TopPopup, AppResources.YES);
            // The list empties and shows its no-data message. The database then has no logs for
            // this Id.
            Assert.True(Host.WaitFor(() => logs.LogsData.Count == 0 && logs.ShowMessageNoData));
            Assert.Empty(ValviRa.Database.GetRibbonStrippersLogsWithID(id));

            // J12: the export, picked in the history, is shared by mail with the default address and subject.
            var prefs = DependencyService.Get<Database.ISharePreference>();
            // Keeps the current mail settings, so the finally below can put them back.
            var saved = Host.RunOnMain(() => (prefs.GetValue("email_address", ""), prefs.GetValue("email_subject", "")));
            // Sets a test address and subject for the mail below.
            Host.RunOnMain(() => { prefs.UpdateValue("email_address", "lab@fibre.test"); prefs.UpdateValue("email_subject", "RS logs"); });
            Android.Content.Intent mail;
            // The finally restores the settings even if a step fails. The intent is kept in mail
            // for the checks after it.
            try
            {
                // The history is opened from the settings page.
                Click(OpenSettings().HistoryClicked);
                var screen = WaitForPage<HistoriesScreen>();
                var histories = ViewModel<HistoriesDetailViewModel>();
                Assert.True(Host.WaitFor(() => histories.Histories?.Any(h => h.History.LogsPath == export.LogsPath) == true));
                // A long press on the list row at the export's index selects it.
                ToolSteps.LongPress(Host.RunOnMain(() => ToolSteps.Descendants(screen).OfType<Views.Customs.ExtendedListView>().Single()),
                    Host.RunOnMain(() => histories.Histories.ToList().FindIndex(h => h.History.LogsPath == export.LogsPath)));
                Assert.Equal(1, histories.SelectedItemCount);
                Thread.Sleep(1100); // the page takes one tap a second, counted from its creation
                // The share icon in the page header sends the selected export by mail.
                ToolSteps.Tap(Host.RunOnMain(() => ToolSteps.HeaderIcon(screen, "icon_share.png")));
                // The last Send intent that the fake activity thread recorded is the mail the
                // share started.
                mail = Android.App.ActivityThread.StartedIntents.Last(i => i.Action == Android.Content.Intent.ActionSend);
            }
            finally
            {
                Host.RunOnMain(() => { prefs.UpdateValue("email_address", saved.Item1); prefs.UpdateValue("email_subject", saved.Item2); });
            }
            // The recipients, the subject and the attached file name come from the settings and
            // from the export's path.
            Assert.Equal(new[] { "lab@fibre.test" }, mail.GetStringArrayExtra(Android.Content.Intent.ExtraEmail));
            Assert.Equal("RS logs", mail.GetStringExtra(Android.Content.Intent.ExtraSubject));
            Assert.EndsWith(System.IO.Path.GetFileName(export.LogsPath), mail.GetParcelableExtra(Android.Content.Intent.ExtraStream).ToString());
        }

        [Fact]
        public void ReadAppearance_ParsesTheValueReadAndAnswersItsCallback()
        {
            var item = ToolSteps.Connect<RsItemModel>(NewTool(), DeviceType.RS);
            var model = Host.RunOnMain(() => item.GetRibbonModel());
            // The fake radio collects exceptions. The count before the call shows whether this
            // call added one.
            int before = FakeRadio.Exceptions.Count;
            BLEResult result = null;
            // The callback can run on another thread, and it hands the result back through the
            // captured variable.
            RsCommandApi.ShareInstance.ReadAppearance(model, res => result = res);
            // The wait ends on an answer or on a new exception, so a failure does not run into the
            // timeout.
            Assert.True(Host.WaitFor(() => result != null || FakeRadio.Exceptions.Count > before), "No answer");
            // No new exception, and the answer reports Success.
            Assert.Equal(before, FakeRadio.Exceptions.Count);
            Assert.Equal(BLEResponseStatus.Success, result.Status);
        }

        [Fact]
        public void SpliceLog_KeepsTheTenthsOfTheFibreAngleAndTheCoreOffset()
        {
            // An FS tool, connected through the FS tab instead of the RS tab.
            var tool = (FsTool)FakeRadio.CreateTool("FS01_" + Serials.Next(10000000, 99999999) + "0000A5A5");
            ToolSteps.Connect<FsItemModel>(tool, DeviceType.FS);
            // The log count before the splice, so the new log is the one added.
            int before = ValviRa.Database.GetFusionSplicerLogs().Count;
            // A splice record with the given date and values; two of its bytes are overwritten
            // below.
            var record = FsTool.MakeSpliceRecord(DateTime.Now, 1, 2, 3, "SM", "tenths");
            record[117] = 15; // fibre angle 1.5 degrees
            record[118] = 7;  // core offset 0.7 micrometres
            // The fake tool reports the finished splice with this record.
            tool.FinishSplice(record);

            Assert.True(Host.WaitFor(() => ValviRa.Database.GetFusionSplicerLogs().Count == before + 1), "The splice was not logged");
            var log = ValviRa.Database.GetFusionSplicerLogs().Last();
            // The bytes hold tenths: 15 becomes 1.5 and 7 becomes 0.7.
            Assert.Equal((1.5f, 0.7f), (log.FiberAngle, log.OffsetCoreFINISH));
        }

        [Fact]
        public void J06_EcoHeatLevelAndHeatingEventsFromTheToolUpdateTheOpenMenu()
        {
            var tool = NewTool();
            tool.StripCount = 5;
            var item = ToolSteps.Connect<RsItemModel>(tool, DeviceType.RS);
            var menu = OpenMenu(item);
            // The menu shows 2, so by the plus-one rule the new tool's level is 1.
            Assert.Equal((false, 2, 5), (menu.IsEcoMode, menu.HeatTemperatureLevelDisPlay, menu.StripCountValue));

            // These are events the tool sends on its own, not writes made by the app.
            tool.ChangeEco(1);
            Assert.True(Host.WaitFor(() => menu.IsEcoMode && item.IsEcoModeOn), "The eco event did not reach the menu");
            tool.ChangeHeatLevel(3);
            // The tool's level 3 shows as 4.
            Assert.True(Host.WaitFor(() => menu.HeatTemperatureLevelDisPlay == 4), "The heat-level event did not reach the menu");
            tool.CompleteHeating();
            // After a heating cycle the menu reads the count again, and it goes from 5 to 6.
            Assert.True(Host.WaitFor(() => menu.StripCountValue == 6), "The strip count was not read again after heating");
            // The repeated read shows up in the tool's command list as this command.
            Assert.Contains("%SC", tool.Commands);
        }

        [Fact]
        public void J06_AToolOutOfRangeShowsItsSavedSettings()
        {
            var tool = NewTool();
            tool.HeatLevel = 2;
            tool.CompletionTime = 33;
            tool.PowerOffTime = 8;
            tool.BuzzerVolume = 6;
            var item = ToolSteps.Connect<RsItemModel>(tool, DeviceType.RS);
            // Takes the tool out of range. The row must lose its Discovered state and stop
            // connecting.
            FakeRadio.RemoveTool(tool);
            Assert.True(Host.WaitFor(() => item.ConnectionState != BLEState.Discovered && !item.IsConnecting));

            ToolSteps.OpenMenu(item, DeviceType.RS);
            // A saved tool that is out of range asks whether to connect before its menu opens.
            Assert.True(Host.WaitFor(() => TopPopup is ConfirmPopupPage), "No connect? confirm for a saved tool");
            ToolSteps.Tap(TopPopup, AppResources.NO); // open the menu without connecting
            WaitForPage<RSIndividualMenuScreen>();
            var menu = ViewModel<RSIndividualMenuViewModel>();
            // The menu shows the values saved at connection while the tool is not connected.
            Assert.True(Host.WaitFor(() => menu.IsShowContentView && menu.CompletionTimeValue == 33), "The saved settings were not shown");
            Assert.False(menu.IsBleConnected);
            // The saved level 2 shows as 3, together with power-off time 8 and buzzer 6.
            Assert.Equal((3, 8, 6), (menu.HeatTemperatureLevelDisPlay, menu.ShutdownTimeValue, menu.BuzzerVolume));
        }

        [Fact]
        public void J02_AToolThatRefusesToBondIsNotSaved()
        {
            var tool = NewTool();
            // The fake tool will refuse the bond when the phone asks for it.
            tool.RefusePairing = true;
            FakeRadio.AddTool(tool);
            var tab = ToolSteps.Tab(DeviceType.RS);
            TopItemsModel item = null;
            // Waits for the tab to list the tool before tapping it.
            Assert.True(Host.WaitFor(() => (item = tab.ListItem.FirstOrDefault(i => i.Address == tool.Address)) != null));
            ToolSteps.TapRow(item, DeviceType.RS);
            // The row must first start connecting, so the state checked below is the result of
            // this attempt.
            Assert.True(Host.WaitFor(() => item.IsConnecting));

            // The refusal ends the attempt with PairFail, and the message shows the state reached
            // otherwise.
            Assert.True(Host.WaitFor(() => !item.IsConnecting && item.ConnectionState == BLEState.PairFail), "The refused bond was not reported: " + item.ConnectionState);
            Assert.Equal(Utils.Constants.ItemOrder.CanConnect, item.Index);
            // The row goes back to CanConnect, nothing is saved, and neither a link nor a bond
            // remains.
            Assert.Null(Row(tool));
            Assert.False(tool.IsConnected || FakeRadio.IsBondedWithPhone(tool.Address));
        }
    }
}
