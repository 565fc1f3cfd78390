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
using Xunit;

namespace WelmeBex.Tests
{
    /// <summary>
    /// Plain slips that gave a wrong result in a job, each through the job that passes through it.
    /// </summary>
    public class SlipTests : AppTest
    {
        /// <summary>The header icon view of the page whose image is the given file.</summary>
        static SelectedBackgroundView HeaderIcon(Element element, string file) =>
            element is SelectedBackgroundView view && view.Children.OfType<Image>().Any(i => (i.Source as FileImageSource)?.File == file)
                ? view
                : ((IElementController)element).LogicalChildren.Select(c => HeaderIcon(c, file)).FirstOrDefault(v => v != null);

        [Fact]
        public void J12_SharingExportsByMailKeepsTheMailType()
        {
            var path = Path.Combine(DataFolder, "J12_share.csv");
            File.WriteAllText(path, "LogDate,HeatLevel,RegularCompletionTime\n");
            Host.RunOnMain(() => ValviRa.Database.AddExportHistory(new ExportHistories { TimeStamp = DateTime.Now.Ticks, Destination = "ExportData", LogsPath = path, ModelName = "RS03", SerialNo = "J1200001" }));

            Host.RunOnMain(() => Current.Navigation.PushAsync(new HistoriesScreen()));
            var page = WaitForPage<HistoriesScreen>();
            var histories = ViewModel<HistoriesDetailViewModel>();
            Assert.True(Host.WaitFor(() => histories.Histories != null && histories.Histories.Any(h => h.History.LogsPath == path)));
            Click(histories.ItemLongClickedHandle, Host.RunOnMain(() => histories.Histories.ToList().FindIndex(h => h.History.LogsPath == path)));
            System.Threading.Thread.Sleep(1100); // the page takes one tap a second, counted from its creation
            Click(Host.RunOnMain(() => HeaderIcon(page, "icon_share.png").OnClicked));

            var mail = ActivityThread.StartedIntents.Last(i => i.Action == Intent.ActionSend);
            Assert.Equal("message/rfc822", mail.Type);
        }
    }
}
