/*
 * Drives the heating-condition optimization wizard end to end on a fake RS and checks that its
 * result is stored as a new heating condition. The test connects the tool and opens its menu. It
 * walks the wizard answers, declines the result popup and accepts the preset popup. It then names
 * the condition and compares the database before and after.
 */
using System.Linq;
using Android.Bluetooth.Fake;
using AndroidHost;
using WelmeBex.ViewModels;
using WelmeBex.Views;
using Xunit;
using DeviceType = WelmeBex.Utils.Constants.DeviceType;

namespace WelmeBex.Tests
{
    /// <summary>
    /// J17, the heating-condition optimization wizard, reached from the menu of a connected RS.
    /// </summary>
    public class OptimizationJobTests : AppTest
    {
        /// <summary>
        /// Resets the static ToolSteps state so each test starts from a clean tool setup.
        /// </summary>
        public OptimizationJobTests() { ToolSteps.Reset(); }

        [Fact]
        public void J17_AConditionCreatedByTheOptimizationWizardIsSaved()
        {
            var item = ToolSteps.Connect<RsItemModel>(FakeRadio.CreateTool("RS03-17000001"), DeviceType.RS);
            ToolSteps.OpenMenu(item, DeviceType.RS);
            WaitForPage<RSIndividualMenuScreen>();
            // The menu entry is found by its localized label, so the click reaches the same
            // SelectedBackgroundView handler a user tap would.
            Click(ToolSteps.Holding<Views.Customs.SelectedBackgroundView>(Current, e => (e as Xamarin.Forms.Label)?.Text == Localize.Resource.AppResources.HEATING_CONDITION_OPTIMIZATION).OnClicked);
            WaitForPage<HeatingConditionsOptimizationScreen>();
            var wizard = ViewModel<HeatingConditionsOptimizationViewModel>();

            Click(wizard.ItemClicked, wizard.MenuItems[0]); // normal-thickness ribbon
            Click(wizard.ItemClicked, wizard.MenuItems[1]); // 5 to 8 fibres
            Click(wizard.NextClick); // past the stripping instructions
            Click(wizard.GridItemsClick, wizard.GridItems[2]);
            Assert.True(Host.WaitFor(() => TopPopup is HeatingConditionResultPopupPage));
            // Answering No on the result popup is what leads to the preset popup in this flow.
            ToolSteps.Tap(TopPopup, b => b.Command == wizard.NoCommand);
            Assert.True(Host.WaitFor(() => TopPopup is HeatingConditionPresetPopupPage));
            // The count is taken just before Yes, so the later check proves exactly one condition
            // was added.
            int before = Host.RunOnMain(() => ValviRa.Database.GetHeatConditions().Count);
            ToolSteps.Tap(TopPopup, b => b.Command == wizard.YesCommand);

            Assert.True(Host.WaitFor(() => TopPopup is NickNamePopupPage), "No title dialog");
            // The title dialog's binding context is the condition being saved, so setting
            // HeatTitle names that condition.
            var title = (HeatingConditionItem)Host.RunOnMain(() => TopPopup.BindingContext);
            Host.RunOnMain(() => title.HeatTitle = "J17 ribbon");
            ToolSteps.Tap(TopPopup, b => b.Command == title.OkTapped);
            WaitForPage<SelectEditHeatConditionScreen>();

            var saved = Host.RunOnMain(() => ValviRa.Database.GetHeatConditions());
            Assert.Equal(before + 1, saved.Count);
            // With these wizard answers, the saved condition has heat level 2 and completion time
            // 6.
            Assert.Contains(saved, c => c.Title == "J17 ribbon" && c.HeatLevel == 2 && c.RegularCompletionTime == 6);
        }
    }
}
