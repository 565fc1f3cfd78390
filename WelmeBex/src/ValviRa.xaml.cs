using WelmeBex.Database;
using WelmeBex.Localize;
using WelmeBex.Localize.Resource;
using WelmeBex.Utils;
using WelmeBex.ViewModels;
using WelmeBex.ViewModels.Base;
using WelmeBex.Views;
using WelmeBex.Views.Base;
using WelmeBex.Views.Popup;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;

namespace WelmeBex
{
    public partial class ValviRa : Application
    {
        /// <summary>
        /// Created on first read of Database and then shared by every caller for the life of the
        /// process.
        /// </summary>
        static DBInteract _dbInteract;

        public ValviRa()
        {
            InitializeComponent();

            // Setup culture by device locale
            if (Device.OS != TargetPlatform.WinPhone)
            {
                // Skipped on Windows Phone, so resources there keep their default culture.
                AppResources.Culture = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
            }

            // Release memory when Application destroy
            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.OnApplicationDestroy.ToString(), (msg) =>
            {
                // Release memory when Application destroy
                Navigation_ChildRemoved(GetCurrentPage(), null);
            });

			// Create main navigation page
			NavigationPage mainNavigationPage = new NavigationPage(new TopScreen(false, DisplayType.Normal))
            {
                // Navigation bar background color
                BarBackgroundColor = Color.FromHex("#064380"),

                // Navigation bar properties
                Title = String.Empty,
            };

            // Listening to event show forget device dialog
            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.iOSBluetoothShouldForgetDevices.ToString(), (msg) => {
                // Show forget device dialog
                ShowForgetDeviceDialog(msg);
            });

            // Listening to event show reset RS dialog
            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.iOSBluetoothShouldResetRS.ToString(), (msg) => {
                // Show reset RS dialog
                ShowRestRSDialog(msg);
            });

            // Add child removed event
            mainNavigationPage.ChildRemoved += Navigation_ChildRemoved;

            // Assign main page to Application
            MainPage = mainNavigationPage;
        }

        /// <summary>
        /// Show forget device confirm dialog
        /// </summary>
        /// <param name="obj"></param>
        private void ShowForgetDeviceDialog(NavigationMessage obj)
        {
            // If is running on iOS platform, show custom Confirm dialog (Forget device alert)
            if (Utils.Utils.IsIOS)
            {
                // Show forget device dialog
                ConfirmPopupPage forgetDevicePopup = new ConfirmPopupPage(new BaseConfirmViewModel(
                    null,
                    AppResources.FORGET_DEVICE_AT_OS_SETTING,
                    string.Empty,
                    AppResources.YES, string.Empty,
                    new Command((param) => 
                    {
                        // Only the Yes button is given a command, and it always hands null back to
                        // the sender's callback.
                        obj.CallBack(null);
                    }), null));

                // Show popup page
                INavigation pageNavigation = GetCurrentPage() != null ? GetCurrentPage().Navigation : null;
                // No popup is shown when there is no current page to push it onto.
                if (pageNavigation != null)
                    pageNavigation.PushPopupAsync(forgetDevicePopup);
            }
        }

        /// <summary>
        /// Show reset RS Dialog
        /// </summary>
        /// <param name="obj"></param>
        private void ShowRestRSDialog(NavigationMessage obj)
        {
            // If is running on iOS platform, show custom Confirm dialog (Reset RS alert)
            if (Utils.Utils.IsIOS)
            {
                // Show reset RS dialog
                ConfirmPopupPage resetRsPopup = new ConfirmPopupPage(new BaseConfirmViewModel(
                    null,
                    AppResources.RESET_RS_ADVERTISE,
                    string.Empty,
                    AppResources.YES, string.Empty, null, null));

                // Show popup page
                INavigation pageNavigation = GetCurrentPage() != null ? GetCurrentPage().Navigation : null;
                // Same guard as the forget dialog; this popup has no command, so Yes only closes
                // it.
                if (pageNavigation != null)
                    pageNavigation.PushPopupAsync(resetRsPopup);
            }
        }

        private Page GetCurrentPage()
        {
            // Assumes MainPage is still the NavigationPage set in the constructor; any other page
            // type makes this cast throw.
            return ((NavigationPage)MainPage).CurrentPage;
        }

        /// <summary>
        /// Lets pages that implement IViewLifeCycle release their resources when popped; other
        /// pages are ignored. The destroy message reuses this for the current page.
        /// </summary>
        private void Navigation_ChildRemoved(object sender, ElementEventArgs e)
        {
            if (sender is IViewLifeCycle)
            {
                ((IViewLifeCycle)sender).PageRemoved();
            }
        }

        protected override void OnStart()
        {
            // Handle when your app starts
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }

        /// <summary>
        /// Lazy and unsynchronized, so two threads reading it at first use could each open a
        /// connection.
        /// </summary>
        public static DBInteract Database
        {
            get
            {
                if (_dbInteract == null)
                {
                    _dbInteract = new DBInteract(DependencyService.Get<ISQLite>().GetConnection());
                }
                return _dbInteract;
            }
        }
    }
}
