// Stand-in for Xamarin.Forms.Platform.Android.FormsApplicationActivity: LoadApplication makes the
// app current, OnStart sends it Start, and the page shown (the main page, the top of a
// NavigationPage after each push or pop) gets Appearing, the page it replaces Disappearing, as the
// real platform does when its renderers attach; OnDestroy gives the shown page Disappearing, as
// the platform's disposal of its renderers does. No renderers are made.
using System;
using System.ComponentModel;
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
            if (_navigationPage != null)
            {
                ((IPageController)_navigationPage).SendAppearing();
            }

            ((IPageController)page)?.SendAppearing();
        }
    }
}
