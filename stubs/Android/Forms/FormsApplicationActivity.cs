// Stand-in for Xamarin.Forms.Platform.Android.FormsApplicationActivity: LoadApplication makes the
// app current, OnStart sends it Start, and the page shown (the main page, the top of a
// NavigationPage after each push or pop) gets Appearing, the page it replaces Disappearing, as the
// real platform does when its renderers attach; OnDestroy gives the shown page Disappearing, as
// the platform's disposal of its renderers does. The main page and each popup are shown through
// Platform, which makes their renderers. A page's alert or action sheet is printed as an ALERT line
// and waits for an answer (Alert.Click).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Android.App;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsApplicationActivity : Activity
    {
        Xamarin.Forms.Application _application;
        NavigationPage _navigationPage;
        Page _shown;
        bool _started;

        /// <summary>Stand-in hook for the host: raised as an app is loaded, before its main page shows.</summary>
        public static event Action<Xamarin.Forms.Application> ApplicationLoading;

        protected override void OnCreate(Bundle savedInstanceState) => base.OnCreate(savedInstanceState);

        protected void LoadApplication(Xamarin.Forms.Application application)
        {
            if (!Forms.IsInitialized)
            {
                throw new InvalidOperationException("Call Forms.Init (Activity, Bundle) before LoadApplication.");
            }

            _application = application ?? throw new ArgumentNullException(nameof(application));
            Xamarin.Forms.Application.SetCurrentApplication(application);
            ApplicationLoading?.Invoke(application);
            Alert.Open.Clear();
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) =>
                Alert.Show(args.Title, args.Message, new[] { args.Accept, args.Cancel }, button => args.SetResult(button == args.Accept)));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) =>
                Alert.Show(args.Title, null, args.Buttons.Concat(new[] { args.Destruction, args.Cancel }), args.SetResult));
            // A popup is a page of the application too.
            application.PageAppearing += (sender, page) =>
            {
                if (page.Parent is Xamarin.Forms.Application)
                {
                    Platform.Show(page);
                }
            };
            application.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Xamarin.Forms.Application.MainPage))
                {
                    ShowMainPage();
                }
            };
            ShowMainPage();
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (_application != null && !_started)
            {
                _started = true;
                _application.SendStart();
            }
        }

        protected override void OnStop()
        {
            base.OnStop();
            _application?.SendSleep();
        }

        protected override void OnDestroy()
        {
            if (_shown != null)
            {
                ((IPageController)_shown).SendDisappearing();
                _shown = null;
            }

            Platform.Clear();
            base.OnDestroy();
        }

        void ShowMainPage()
        {
            if (_navigationPage != null)
            {
                var controller = (INavigationPageController)_navigationPage;
                controller.PushRequested -= OnNavigationRequested;
                controller.PopRequested -= OnPopRequested;
                controller.PopToRootRequested -= OnPopRequested;
                controller.RemovePageRequested -= OnNavigationRequested;
            }

            _navigationPage = _application.MainPage as NavigationPage;
            if (_navigationPage != null)
            {
                var controller = (INavigationPageController)_navigationPage;
                controller.PushRequested += OnNavigationRequested;
                controller.PopRequested += OnPopRequested;
                controller.PopToRootRequested += OnPopRequested;
                controller.RemovePageRequested += OnNavigationRequested;
            }

            Show();
        }

        /// <summary>After the navigation stack changes, shows its new top page.</summary>
        void OnNavigationRequested(object sender, NavigationRequestedEventArgs e) => Device.BeginInvokeOnMainThread(Show);

        /// <summary>A pop takes the shown page off the screen at once: it disappears before Forms removes it from the stack, as on the phone.</summary>
        void OnPopRequested(object sender, NavigationRequestedEventArgs e)
        {
            ((IPageController)_shown)?.SendDisappearing();
            _shown = null;
            OnNavigationRequested(sender, e);
        }

        void Show()
        {
            var page = _navigationPage?.CurrentPage ?? _application.MainPage;
            if (page == _shown)
            {
                return;
            }

            if (_shown != null)
            {
                ((IPageController)_shown).SendDisappearing();
            }

            _shown = page;
            Platform.Show(_navigationPage ?? page);
            if (_navigationPage != null)
            {
                ((IPageController)_navigationPage).SendAppearing();
            }

            ((IPageController)page)?.SendAppearing();
        }
    }

    /// <summary>Stand-in: an alert or action sheet that a page shows, printed as an ALERT line; the run or the test answers it with <see cref="Click"/>.</summary>
    public sealed class Alert
    {
        readonly Action<string> _answer;

        Alert(string title, string message, IEnumerable<string> buttons, Action<string> answer)
        {
            Title = title;
            Message = message;
            Buttons = buttons.Where(b => b != null).ToList();
            _answer = answer;
        }

        /// <summary>The alerts shown and not answered, the newest last.</summary>
        public static List<Alert> Open { get; } = new List<Alert>();

        public string Title { get; }

        public string Message { get; }

        public IReadOnlyList<string> Buttons { get; }

        internal static void Show(string title, string message, IEnumerable<string> buttons, Action<string> answer)
        {
            var alert = new Alert(title, message, buttons, answer);
            Open.Add(alert);
            Console.WriteLine("ALERT " + title + " | " + message + " | " + string.Join(" | ", alert.Buttons));
        }

        /// <summary>Taps a button of the alert, which closes it.</summary>
        public void Click(string button)
        {
            Open.Remove(this);
            _answer(Buttons.Contains(button) ? button : throw new ArgumentException("The alert has no button " + button));
        }
    }
}
