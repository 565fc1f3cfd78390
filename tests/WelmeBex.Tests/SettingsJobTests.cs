/*
 * Runs the start screen and app-settings jobs through the app host. It covers the tabs and saved
 * tools on TopScreen, the default mail settings popup, the language choice across a restart, the
 * distributor contact actions, the vendor site, the app version and the licence screens. Results
 * are read from view models, saved preferences and the Android intents the app starts, which
 * ActivityThread.StartedIntents records in order.
 */
using System.Globalization;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using AndroidHost;
using WelmeBex.Bluetooth;
using WelmeBex.Localize.Resource;
using WelmeBex.ViewModels;
using WelmeBex.Views;
using WelmeBex.Views.Popup;
using Xamarin.Forms;
using Xunit;

namespace WelmeBex.Tests
{
    /// <summary>
    /// The start screen and the app's own settings jobs, from TopScreen through the setting screen.
    /// </summary>
    public class SettingsJobTests : AppTest
    {
        /// <summary>
        /// Returns the most recently started intent with the given action, or null when none was
        /// started.
        /// </summary>
        static Intent LastIntent(string action) => ActivityThread.StartedIntents.LastOrDefault(i => i.Action == action);

        [Fact]
        public void J01_TopScreenShowsItsTabsAndTheSavedTools()
        {
            // The tool is written to the database before Restart, so the rebuilt TopScreen must
            // show it from storage.
            Host.RunOnMain(() => ValviRa.Database.AddRibbonStripper(new Models.RibbonStrippers { Type = Utils.Constants.DeviceType.RS.ToString(), ModelName = "RS03", SerialNo = "J0100001", Address = "00:11:22:33:44:01", NickName = "bench" }));
            Restart();

            var top = ViewModel<TopViewModel>();
            // The three tabs must appear in this order: all RS, cleaver, fusion splicer.
            Assert.Equal(new[] { AppResources.ALL_RS, AppResources.CLEAVER, AppResources.FUSION_SPLICER }, top.ListPages.Select(p => p.TabName));
            // The list fills after the screen appears, hence the wait; an RS tool lands in the
            // first tab.
            Assert.True(Host.WaitFor(() => top.ListPages[0].ListItem.Any(i => i.SerialNo == "J0100001")));
        }

        [Fact]
        public void J13_TheDefaultMailAddressAndSubjectAreSavedAndAnInvalidAddressIsRefused()
        {
            Click(OpenSettings().EmailClicked);
            Assert.True(Host.WaitFor(() => TopPopup is MailSettingPopupPage));
            var mail = (MailSettingModel)Host.RunOnMain(() => TopPopup.BindingContext);

            Host.RunOnMain(() => { mail.MailAddress = "not-an-address"; mail.MailSubject = "Logs"; });
            Click(mail.SaveClick);
            // An invalid address raises the wrong-format alert, nothing is saved and the popup
            // stays open.
            CloseAlert(AppResources.EMAIL_WRONG_FORMAT_MESSAGE);
            Assert.Equal("", Pref("email_address"));
            Assert.IsType<MailSettingPopupPage>(TopPopup);

            Host.RunOnMain(() => mail.MailAddress = "lab@fibre.test");
            Click(mail.SaveClick);
            Assert.True(Host.WaitFor(() => !(TopPopup is MailSettingPopupPage)));
            // A new MailSettingModel reads the saved values back, proving they were persisted
            // rather than only held by the popup's model.
            var reopened = Host.RunOnMain(() => new MailSettingModel());
            Assert.Equal("lab@fibre.test", reopened.MailAddress);
            Assert.Equal("Logs", reopened.MailSubject);
        }

        [Fact]
        public void J33_AChosenLanguageIsSavedAndSetsTheCultureAfterARestart()
        {
            Click(OpenSettings().LanguageClicked);
            WaitForPage<LanguageSettingScreen>();
            Click(ViewModel<LanguageSettingModel>().JapBtnClicked);
            // Choosing Japanese stores "Japan" under the language preference and returns to the
            // setting screen.
            Assert.Equal("Japan", Pref("language"));
            Assert.True(Host.WaitFor(() => Current is AppSettingScreen));

            Restart();
            // After a restart, the stored choice sets the resource culture to ja-JP.
            Assert.Equal("ja-JP", AppResources.Culture.Name);

            Click(OpenSettings().LanguageClicked);
            WaitForPage<LanguageSettingScreen>();
            Click(ViewModel<LanguageSettingModel>().EngBtnClicked);
            // Choosing English changes the culture at once, without a restart.
            Assert.Equal("en", AppResources.Culture.TwoLetterISOLanguageName);
        }

        [Fact]
        public void J35_ContactingTheDistributorCallsAndMailsTheSavedContact()
        {
            Host.RunOnMain(() =>
            {
                // The contact values are written before the screen is pushed, because its view
                // model already shows them once the screen is up.
                var prefs = DependencyService.Get<Database.ISharePreference>();
                prefs.UpdateValue("phone_number_local", "0312345678");
                prefs.UpdateValue("distributor_name", "Fibre Supply");
                prefs.UpdateValue("email_sender", "help@fibre.test");
            });
            Host.RunOnMain(() => Current.Navigation.PushAsync(new ContactDistributorScreen()));
            var contact = ViewModel<ContactDistributorViewModel>();
            Assert.Equal("Fibre Supply", contact.ContactTo);

            Click(contact.PhoneLocalClick);
            // The local number is called with an ACTION_CALL intent whose data is a tel: URI of
            // the saved number.
            Assert.Equal("tel:0312345678", LastIntent(Intent.ActionCall).Data.ToString());

            Thread.Sleep(1100); // the view model takes one tap a second
            Click(contact.EmailClick);
            // The mail is sent with ACTION_SEND, with the saved sender address as its only
            // recipient.
            Assert.Equal(new[] { "help@fibre.test" }, LastIntent(Intent.ActionSend).GetStringArrayExtra(Intent.ExtraEmail));
        }

        [Fact]
        public void J36_TheVendorSiteIsOpened()
        {
            Click(OpenSettings().InformationClicked);
            // The information entry opens the vendor site with an ACTION_VIEW intent.
            Assert.Equal("https://www.splicer-info.example/", LastIntent(Intent.ActionView).Data.ToString());
        }

        [Fact]
        public void J37_TheAppVersionIsShown()
        {
            Assert.Equal("1.0", OpenSettings().AppVersion);
        }

        [Fact]
        public void J38_TheOpenSourceLicenceListAndItsDetailOpen()
        {
            Click(OpenSettings().LicenseClicked);
            WaitForPage<OpenSourceScreen>();
            Click(ViewModel<OpenSourceViewModel>().GeoBtnClicked);
            WaitForPage<OpenSourceDetailScreen>();
            // The detail screen shows the MIT licence text for the chosen entry.
            Assert.Equal(AppResources.OPEN_SOURCE_LICEMSE_MIT, ViewModel<OpenSourceDetailViewModel>().Content);
        }
    }
}
