using System;
using System.Linq;
using Android.Bluetooth.Fake;
using AndroidHost;
using WelmeBex.Bluetooth;
using WelmeBex.ViewModels;
using Xunit;

namespace WelmeBex.Tests
{
    /// <summary>
    /// Steps on the fake tools that the tool jobs share: bring a tool into range, and connect it
    /// from TopScreen as a user does (its tab, a tap on the found tool, then a tap to open its menu).
    /// </summary>
    public static class ToolSteps
    {
        /// <summary>The tab of the TopScreen on top that lists this type of tool.</summary>
        public static TopViewTabModel Tab(Utils.Constants.DeviceType type)
        {
            return Host.RunOnMain(() => ((TopViewModel)Host.CurrentPage.BindingContext).ListPages.First(p => p.Type == type));
        }

        /// <summary>Brings the tool into range, taps it on its tab, and waits until it is connected and saved.</summary>
        public static T Connect<T>(FakeTool tool, Utils.Constants.DeviceType type) where T : TopItemsModel
        {
            FakeRadio.AddTool(tool);
            var tab = Tab(type);
            var top = (TopViewModel)Host.RunOnMain(() => Host.CurrentPage.BindingContext);
            Host.RunOnMain(() => top.TabClicked.Execute(new Views.Customs.ScrollItemArgs { Index = tab.TabIndex }));
            TopItemsModel item = null;
            Assert.True(Host.WaitFor(() => (item = tab.ListItem.FirstOrDefault(i => i.Address == tool.Address)) != null), "The tool was not found: " + tool.Name);
            Host.RunOnMain(() => tab.ItemClicked.Execute(tab.ListItem.IndexOf(item).ToString()));
            Assert.True(Host.WaitFor(() => item.ConnectionState == BLEState.Discovered && item.IsExistOnDB()), "The tool did not connect: " + tool.Name);
            return (T)item;
        }

        /// <summary>Taps the connected tool on its tab, which opens its menu screen.</summary>
        public static void OpenMenu(TopItemsModel item, Utils.Constants.DeviceType type)
        {
            var tab = Tab(type);
            System.Threading.Thread.Sleep(1100); // the tab takes one tap a second
            Host.RunOnMain(() => tab.ItemClicked.Execute(tab.ListItem.IndexOf(item).ToString()));
        }

        /// <summary>
        /// Opens the service-mode TopScreen, as the right hidden password does, and taps the
        /// connected tool on its tab, which opens its service dialog.
        /// </summary>
        public static Rg.Plugins.Popup.Pages.PopupPage OpenService(FakeTool tool, Utils.Constants.DeviceType type)
        {
            Host.RunOnMain(() => Host.CurrentPage.Navigation.PushAsync(new Views.TopScreen(true, DisplayType.SerialCTA)));
            Assert.True(Host.WaitFor(() => Host.CurrentPage is Views.TopScreen && ((TopViewModel)Host.CurrentPage.BindingContext).IsUpdateSerialNoMode));
            var tab = Tab(type);
            // On the phone the tab's native list adapter sets this; the stand-in's pager builds no
            // pages, and a saved dialog calls it before it closes.
            Host.RunOnMain(() => tab.DidItemListChange = () => { });
            var top = (TopViewModel)Host.RunOnMain(() => Host.CurrentPage.BindingContext);
            Host.RunOnMain(() => top.TabClicked.Execute(new Views.Customs.ScrollItemArgs { Index = tab.TabIndex }));
            TopItemsModel item = null;
            Assert.True(Host.WaitFor(() => (item = tab.ListItem.FirstOrDefault(i => i.Address == tool.Address)) != null && item.ConnectionState == BLEState.Discovered));
            Host.RunOnMain(() => tab.ItemClicked.Execute(tab.ListItem.IndexOf(item).ToString()));
            Assert.True(Host.WaitFor(() => Host.CurrentPage is EditSerialNumberPopupPage), "No service dialog");
            return (Rg.Plugins.Popup.Pages.PopupPage)Host.CurrentPage;
        }

        /// <summary>Taps the button with this text on the page or popup, as a user does (its command, then its Clicked handlers).</summary>
        public static void Tap(Xamarin.Forms.Page page, string text) => Tap(page, b => b.Text == text);

        /// <summary>Taps the first visible button of the page or popup that matches.</summary>
        public static void Tap(Xamarin.Forms.Page page, Func<Xamarin.Forms.Button, bool> which)
        {
            // A popup takes taps once its entry animation has ended, as on the phone.
            var appeared = typeof(Views.Base.BaseStackPopupPage).GetField("_didAppear", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            Assert.True(!(page is Views.Base.BaseStackPopupPage) || Host.WaitFor(() => (bool)appeared.GetValue(page)), "The popup did not appear");
            Host.RunOnMain(() =>
            {
                var button = Descendants(page).OfType<Xamarin.Forms.Button>().First(b => which(b) && b.IsVisible);
                ((Xamarin.Forms.IButtonController)button).SendClicked();
            });
        }

        /// <summary>Waits until the page shows a view of the type holding an element that matches, and returns the innermost such view.</summary>
        public static T Holding<T>(Xamarin.Forms.Page page, Func<Xamarin.Forms.Element, bool> which) where T : Xamarin.Forms.Element
        {
            T view = null;
            Assert.True(Host.WaitFor(() => (view = Descendants(page).OfType<T>().LastOrDefault(v => Descendants(v).Any(which))) != null), "No " + typeof(T).Name + " holds it");
            return view;
        }

        /// <summary>The elements under this one, depth first.</summary>
        public static System.Collections.Generic.IEnumerable<Xamarin.Forms.Element> Descendants(Xamarin.Forms.Element element)
        {
            foreach (var child in ((Xamarin.Forms.IElementController)element).LogicalChildren)
            {
                yield return child;
                foreach (var grandChild in Descendants(child))
                {
                    yield return grandChild;
                }
            }
        }

        /// <summary>Takes every tool out of range; a tool test calls it first, so it starts with none.</summary>
        public static void Reset() => FakeRadio.Reset();
    }
}
