/*
 * Checks sharing from the export history: a picked export shared by mail keeps the mail MIME type,
 * and sharing while offline shows the no-internet alert whose Yes opens Wi-Fi settings. Both tests
 * go through PickExport. It stores an export file and history row, opens the history screen,
 * selects that row and returns the share icon for the test to tap.
 */
using System;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using AndroidHost;
using WelmeBex.Models;
using WelmeBex.ViewModels;
using WelmeBex.Views;
using WelmeBex.Views.Customs;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace WelmeBex.Tests
{
    /// <summary>
    /// Plain slips that gave a wrong result in a job, each through the job that passes through it.
    /// </summary>
    public class SlipTests : AppTest
    {
        /// <summary>Opens the export history with one export picked (a long press on its row), and returns the share icon.</summary>
        static SelectedBackgroundView PickExport(string name)
        {
            var path = Path.Combine(DataFolder, name);
            // Writes a small CSV so the history entry points at a file that exists.
            File.WriteAllText(path, "LogDate,HeatLevel,RegularCompletionTime\n");
            Host.RunOnMain(() => ValviRa.Database.AddExportHistory(new ExportHistories { TimeStamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), Destination = "ExportData", LogsPath = path, ModelName = "RS03", SerialNo = "J1200001" }));

            Host.RunOnMain(() => Current.Navigation.PushAsync(new HistoriesScreen()));
            var page = WaitForPage<HistoriesScreen>();
            var histories = ViewModel<HistoriesDetailViewModel>();
            // The list loads after the page appears, so the row is awaited before its index is
            // looked up.
            Assert.True(Host.WaitFor(() => histories.Histories != null && histories.Histories.Any(h => h.History.LogsPath == path)));
            // The long press targets the row by its index in Histories, which is what puts the
            // page into selection mode.
            ToolSteps.LongPress(Host.RunOnMain(() => ToolSteps.Descendants(page).OfType<ExtendedListView>().Single()), Host.RunOnMain(() => histories.Histories.ToList().FindIndex(h => h.History.LogsPath == path)));
            Assert.Equal(1, histories.SelectedItemCount);
            System.Threading.Thread.Sleep(1100); // the page takes one tap a second, counted from its creation
            return Host.RunOnMain(() => ToolSteps.HeaderIcon(page, "icon_share.png"));
        }

        [Fact]
        public void J12_SharingExportsByMailKeepsTheMailType()
        {
            ToolSteps.Tap(PickExport("J12_share.csv"));

            var mail = ActivityThread.StartedIntents.Last(i => i.Action == Intent.ActionSend);
            // The share must keep the message/rfc822 type.
            Assert.Equal("message/rfc822", mail.Type);
        }

        [Fact]
        public void J12_SharingOfflineShowsTheNoInternetAlertWhoseYesOpensTheNetworkSettings()
        {
            var share = PickExport("J12_offline.csv");
            // The offline flag is cleared in finally so that a failing wait does not leave later
            // tests offline.
            Android.Net.ConnectivityManager.Offline = true;
            try
            {
                ToolSteps.Tap(share);
                Assert.True(Host.WaitFor(() => Alert.Open.Any()), "No alert");
            }
            finally
            {
                Android.Net.ConnectivityManager.Offline = false;
            }
            var alert = Alert.Open.Single();
            Assert.Equal((Localize.Resource.AppResources.TITLE_NO_INTERNET, Localize.Resource.AppResources.MESSAGE_NO_INTERNET), (alert.Title, alert.Message));
            // Counting intents before Yes means only the intent started by Yes is checked below.
            int intents = ActivityThread.StartedIntents.Count;
            Host.RunOnMain(() => alert.Click(Localize.Resource.AppResources.YES));
            // Yes must start exactly one intent, the Wi-Fi settings action.
            Assert.Equal(Android.Provider.Settings.ActionWifiSettings, ActivityThread.StartedIntents.Skip(intents).Single().Action);
        }
    }
}
