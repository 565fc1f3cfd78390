using System;
using System.Linq;
using Android.Bluetooth.Fake;
using Android.Views;
using AndroidHost;
using WelmeBex.Bluetooth;
using WelmeBex.ViewModels;
using Xamarin.Forms.Platform.Android;
using Xunit;
using Resource = WelmeBex.Droid.Resource;

namespace WelmeBex.Tests
{
    /// <summary>
    /// Steps that the jobs share: taps as a finger gives them (through the renderer or the native
    /// view where the phone's touch goes through one), and on the fake tools: bring a tool into
    /// range, and connect it from TopScreen as a user does (its tab, a tap on the found tool, then a
    /// tap to open its menu).
    /// </summary>
    public static class ToolSteps
    {
        /// <summary>The tab of the TopScreen on top that lists this type of tool.</summary>
        public static TopViewTabModel Tab(Utils.Constants.DeviceType type)
        {
            return Host.RunOnMain(() => ((TopViewModel)Host.CurrentPage.BindingContext).ListPages.First(p => p.Type == type));
        }

        /// <summary>Taps the tab of this type of tool in TopScreen's tab strip.</summary>
        public static void OpenTab(Utils.Constants.DeviceType type) => TapTab(Tab(type).TabIndex);

        /// <summary>Taps the tab at this index in the tab strip of the page on top.</summary>
        public static void TapTab(int index) =>
            Tap(Host.RunOnMain(() => ((Xamarin.Forms.Layout<Xamarin.Forms.View>)Descendants(Host.CurrentPage).OfType<Views.Customs.ExtendedScrollView>().Single().Content).Children[index]));

        /// <summary>Taps a button of the native page of this type of tool (Resource.Id.btnRsDetails, btnTutorial...).</summary>
        public static void TapTabButton(Utils.Constants.DeviceType type, int id) => Assert.True(Touch(TabPage(type).FindViewById(id)), "The tab's button took no tap");

        /// <summary>The native page of this type of tool in TopScreen's pager, as its adapter built it.</summary>
        public static View TabPage(Utils.Constants.DeviceType type)
        {
            var index = Tab(type).TabIndex;
            return Host.RunOnMain(() => ((ViewGroup)Native(Descendants(Host.CurrentPage).OfType<Views.Customs.TopPageView>().Single())).GetChildAt(index));
        }

        /// <summary>Taps the tool's row in the list of its tab.</summary>
        public static void TapRow(TopItemsModel item, Utils.Constants.DeviceType type) =>
            OnRow(item, type, (list, row, index) => list.PerformItemClick(row, index, 0));

        /// <summary>A long press on the tool's row in the list of its tab.</summary>
        public static void LongPressRow(TopItemsModel item, Utils.Constants.DeviceType type) =>
            OnRow(item, type, (list, row, index) => list.PerformItemLongClick(row, index, 0));

        /// <summary>Gives the gesture to the tool's row in the native list of its tab; it must be taken.</summary>
        static void OnRow(TopItemsModel item, Utils.Constants.DeviceType type, Func<Android.Widget.ListView, View, int, bool> gesture)
        {
            var tab = Tab(type);
            var list = TabPage(type).FindViewById<Android.Widget.ListView>(Resource.Id.listItem);
            Host.RunOnMain(() =>
            {
                int index = tab.ListItem.IndexOf(item);
                Assert.True(gesture(list, list.GetChildAt(index), index));
            });
        }

        /// <summary>Brings the tool into range, taps it on its tab, and waits until it is connected and saved.</summary>
        public static T Connect<T>(FakeTool tool, Utils.Constants.DeviceType type) where T : TopItemsModel
        {
            FakeRadio.AddTool(tool);
            var tab = Tab(type);
            OpenTab(type);
            TopItemsModel item = null;
            Assert.True(Host.WaitFor(() => (item = tab.ListItem.FirstOrDefault(i => i.Address == tool.Address)) != null), "The tool was not found: " + tool.Name);
            TapRow(item, type);
            Assert.True(Host.WaitFor(() => item.ConnectionState == BLEState.Discovered && item.IsExistOnDB()), "The tool did not connect: " + tool.Name);
            return (T)item;
        }

        /// <summary>Taps the connected tool on its tab, which opens its menu screen.</summary>
        public static void OpenMenu(TopItemsModel item, Utils.Constants.DeviceType type)
        {
            System.Threading.Thread.Sleep(1100); // the tab takes one tap a second
            TapRow(item, type);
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
            OpenTab(type);
            TopItemsModel item = null;
            Assert.True(Host.WaitFor(() => (item = tab.ListItem.FirstOrDefault(i => i.Address == tool.Address)) != null && item.ConnectionState == BLEState.Discovered));
            TapRow(item, type);
            Assert.True(Host.WaitFor(() => Host.CurrentPage is EditSerialNumberPopupPage), "No service dialog");
            return (Rg.Plugins.Popup.Pages.PopupPage)Host.CurrentPage;
        }

        /// <summary>Taps the button with this text on the page or popup.</summary>
        public static void Tap(Xamarin.Forms.Page page, string text) => Tap(page, b => b.Text == text);

        /// <summary>Taps the first visible button of the page or popup that matches.</summary>
        public static void Tap(Xamarin.Forms.Page page, Func<Xamarin.Forms.Button, bool> which)
        {
            // A popup takes taps once its entry animation has ended, as on the phone.
            var appeared = typeof(Views.Base.BaseStackPopupPage).GetField("_didAppear", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            Assert.True(!(page is Views.Base.BaseStackPopupPage) || Host.WaitFor(() => (bool)appeared.GetValue(page)), "The popup did not appear");
            Tap(Host.RunOnMain(() => Descendants(page).OfType<Xamarin.Forms.Button>().First(b => which(b) && b.IsVisible)));
        }

        /// <summary>
        /// Taps the element: a finger on the native view of its renderer where it has one; else, as
        /// Forms' own renderers do, a button's click or the element's tap gestures.
        /// </summary>
        public static void Tap(Xamarin.Forms.VisualElement element)
        {
            var renderer = Host.RunOnMain(() => Platform.GetRenderer(element));
            if (renderer != null)
            {
                Assert.True(Touch(renderer.View), "The touch was not taken: " + element.GetType().Name);
                return;
            }

            Host.RunOnMain(() =>
            {
                var taps = ((element as Xamarin.Forms.View)?.GestureRecognizers).OfType<Xamarin.Forms.TapGestureRecognizer>().ToList();
                Assert.True(element is Xamarin.Forms.Button || taps.Count > 0, "Nothing takes a tap on " + element.GetType().Name);
                (element as Xamarin.Forms.IButtonController)?.SendClicked();
                taps.ForEach(t => t.SendTapped((Xamarin.Forms.View)element));
            });
        }

        /// <summary>A finger down then up on the native view; true when the view took it.</summary>
        public static bool Touch(View view) => Host.RunOnMain(() =>
            view.DispatchTouchEvent(new MotionEvent(MotionEventActions.Down, 1, 1)) & view.DispatchTouchEvent(new MotionEvent(MotionEventActions.Up, 1, 1)));

        /// <summary>
        /// Taps the item in the list or grid of the page that runs this command. A list's row goes
        /// through the list's renderer where it has one (its native row 0 is a header), else as
        /// Forms' own renderer does; a grid's cell is tapped as any control.
        /// </summary>
        public static void TapRow(Xamarin.Forms.Page page, System.Windows.Input.ICommand command, object item)
        {
            var control = Control(page, command);
            if (!(control is Xamarin.Forms.ListView list))
            {
                Tap(Host.RunOnMain(() => Descendants(control).OfType<Views.Customs.SelectedBackgroundView>().First(v => v.Children.Any(c => c.BindingContext == item))));
                return;
            }

            int index = Host.RunOnMain(() => list.ItemsSource.Cast<object>().ToList().IndexOf(item));
            Assert.True(index >= 0, "The list does not show the item");
            Host.RunOnMain(() =>
            {
                if (Platform.GetRenderer(list) == null)
                {
                    list.NotifyRowTapped(index, null);
                }
                else
                {
                    Assert.True(((Android.Widget.ListView)Native(list)).PerformItemClick(null, index + 1, 0));
                }
            });
        }

        /// <summary>Slides the thumb of the page's slider to the value, with a finger on its native seek bar.</summary>
        public static void Slide(Xamarin.Forms.Page page, int value)
        {
            var bar = Host.RunOnMain(() => Platform.GetRenderer(Descendants(page).OfType<Views.Customs.ExtendSeekBar>().Single()).View);
            Host.RunOnMain(() => Assert.True(new[] { MotionEventActions.Down, MotionEventActions.Move, MotionEventActions.Up }.All(a => bar.DispatchTouchEvent(new MotionEvent(a, value, 1)))));
        }

        /// <summary>A long press on a row of the list, through its renderer: the platform's list has a header row above the items.</summary>
        public static void LongPress(Views.Customs.ExtendedListView list, int index)
        {
            var native = (Android.Widget.ListView)Host.RunOnMain(() => Native(list));
            Host.RunOnMain(() => Assert.True(native.PerformItemLongClick(null, index + 1, 0)));
        }

        /// <summary>The native control of the element's renderer (null when its renderer has none).</summary>
        public static View Native(Xamarin.Forms.VisualElement element)
        {
            var renderer = Platform.GetRenderer(element);
            return (View)renderer.GetType().GetProperty("Control")?.GetValue(renderer);
        }

        /// <summary>
        /// Taps the control on the page that runs this command (a bound command, a click or a tap
        /// gesture), once it shows, as a user does; fails when no control on the page runs it.
        /// </summary>
        public static void Tap(Xamarin.Forms.Page page, System.Windows.Input.ICommand command) => Tap(Control(page, command));

        /// <summary>A long press on the control of the page that runs this command, through its renderer.</summary>
        public static void LongPress(Xamarin.Forms.Page page, System.Windows.Input.ICommand command)
        {
            var control = Control(page, command);
            Host.RunOnMain(() => Assert.True(Native(control)?.PerformLongClick() == true || Platform.GetRenderer(control).View.PerformLongClick(), "The long press was not taken"));
        }

        static Xamarin.Forms.VisualElement Control(Xamarin.Forms.Page page, System.Windows.Input.ICommand command)
        {
            Xamarin.Forms.VisualElement control = null;
            Assert.True(Host.WaitFor(() => (control = Descendants(page).OfType<Xamarin.Forms.VisualElement>().FirstOrDefault(e => Runs(e, command))) != null),
                "No control on " + page.GetType().Name + " runs the command");
            return control;
        }

        static bool Runs(Xamarin.Forms.VisualElement element, System.Windows.Input.ICommand command) => element.IsVisible &&
            (element.GetType().GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.FlattenHierarchy)
                .Where(f => f.FieldType == typeof(Xamarin.Forms.BindableProperty)).Any(f => element.GetValue((Xamarin.Forms.BindableProperty)f.GetValue(null)) == command)
            || (element as Xamarin.Forms.View)?.GestureRecognizers.OfType<Xamarin.Forms.TapGestureRecognizer>().Any(t => t.Command == command) == true);

        /// <summary>The header icon view of the page whose image is the given file.</summary>
        public static Views.Customs.SelectedBackgroundView HeaderIcon(Xamarin.Forms.Page page, string file) => Descendants(page).OfType<Views.Customs.SelectedBackgroundView>()
            .First(view => view.Children.OfType<Xamarin.Forms.Image>().Any(i => (i.Source as Xamarin.Forms.FileImageSource)?.File == file));

        /// <summary>Waits until the page shows a view of the type holding an element that matches, and returns the innermost such view.</summary>
        public static T Holding<T>(Xamarin.Forms.Page page, Func<Xamarin.Forms.Element, bool> which) where T : Xamarin.Forms.Element
        {
            T view = null;
            Assert.True(Host.WaitFor(() => (view = Descendants(page).OfType<T>().LastOrDefault(v => Descendants(v).Any(which))) != null), "No " + typeof(T).Name + " holds it");
            return view;
        }

        /// <summary>The elements under this one, depth first; under a list, the views of its rows.</summary>
        public static System.Collections.Generic.IEnumerable<Xamarin.Forms.Element> Descendants(Xamarin.Forms.Element element)
        {
            var rows = element is Xamarin.Forms.ListView list
                ? Platform.GetRows(list).OfType<Xamarin.Forms.ViewCell>().Select(c => c.View)
                : Enumerable.Empty<Xamarin.Forms.Element>();
            foreach (var child in ((Xamarin.Forms.IElementController)element).LogicalChildren.Concat(rows).ToList())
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
