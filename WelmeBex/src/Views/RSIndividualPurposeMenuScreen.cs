/*
 * A menu page that shows a list of individual-purpose items bound to a
 * RSIndividualPurposeMenuViewModel and turns navigation messages into page pushes or a popup. The
 * list content comes lazily from Pattern1 via Pattern, and MainContent wraps its view.
 * SubscribeToMessages registers one handler per navigation message key, and
 * UnsubscribeFromMessages removes the same five keys. ShowSelectCreationMethod opens a two-choice
 * popup whose buttons both pass through the IsEventValid one-second click guard before navigating.
 */
using WelmeBex.Localize.Resource;
using WelmeBex.ViewModels;
using WelmeBex.ViewModels.Base;
using Rg.Plugins.Popup.Extensions;
using System;
using Xamarin.Forms;

namespace WelmeBex.Views
{
    public class RSIndividualPurposeMenuScreen : BaseScreen
    {
        private Pattern1 _pattern1;
        private RSIndividualPurposeMenuViewModel _viewModel;
        /// <summary>
        /// Set at construction, so a popup button pressed within the first second after the page is
        /// created is rejected by IsEventValid.
        /// </summary>
        private DateTime _lastClickTime = DateTime.Now;

        public RSIndividualPurposeMenuScreen()
        {
            btnBack.IsVisible = false;
            btnExit.IsVisible = false;
            btnMove.IsVisible = false;
            _pattern1.textSection2.IsVisible = false;

            // The header label text follows the description on the view model's language object,
            // resolved against the page's binding context.
            _pattern1.textSection1.SetBinding(Label.TextProperty, "LanguageVM.Description");

            //binding
            _pattern1.listMenuItem.SetBinding(ListView.ItemsSourceProperty, nameof(RSIndividualPurposeMenuViewModel.MenuItems));
            // The binding paths are taken with nameof, so renaming these view model properties
            // keeps the bindings in step.
            _pattern1.listMenuItem.SetBinding(Customs.ExtendedListView.ItemClickedProperty, nameof(RSIndividualPurposeMenuViewModel.ItemClick));
            _pattern1.listMenuItem.SetBinding(ListView.RowHeightProperty, nameof(RSIndividualPurposeMenuViewModel.ListRowHeight));
        }

        public bool IsEventValid()
        {
            var now = DateTime.Now;
            // Math.Abs also turns a clock that moved backwards into a positive gap. Example:
            // accepted at 10.0 s, a press at 10.4 s gives 0.4 and is rejected without moving
            // _lastClickTime, and a press at 11.1 s gives 1.1 and is accepted.
            if (Math.Abs(now.Subtract(_lastClickTime).TotalSeconds) < 1)
            {
                return false;
            }
            // Only accepted presses restart the one-second window, so a burst of rapid presses
            // cannot keep extending it.
            _lastClickTime = now;
            return true;
        }

        public override TemplateViewModel ViewModel
        {
            get
            {
                // The view model is created on first access and the same instance is returned
                // afterwards.
                if (_viewModel == null)
                {
                    _viewModel = new RSIndividualPurposeMenuViewModel();
                }
                return _viewModel;
            }
        }

        public Pattern Pattern
        {
            get
            {
                // Pattern1 is built on first access, and later reads of Pattern return that same
                // object.
                if (_pattern1 == null)
                {
                    _pattern1 = new Pattern1();
                }
                return _pattern1;
            }
        }

        public override Customs.ExtendedContentView MainContent
        {
            get
            {
                // Every read of MainContent hides the second and third header sections and returns
                // a new wrapper around the same pattern view.
                headerTextSection2.IsVisible = false;
                headerTextSection3.IsVisible = false;
                return new Customs.ExtendedContentView { Content = Pattern.PatternView };
            }
        }

        protected override void SubscribeToMessages()
        {
            base.SubscribeToMessages();
            // Each message key is the enum member's name string, so the matching Unsubscribe calls
            // must use the same ToString keys.
            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowSelectEditHeatCondition.ToString(), (navigationMessage) =>
            {
                GoToSelectEditHeatCondition();
            });
            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowRSTutorial.ToString(), (navigationMessage) =>
            {
                OpenTutorialDetailScreen(TutorialDetailScreen.TutorialType.Cleaning);
            });
            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowCreateHeatingCondition.ToString(), (navigationMessage) =>
            {
                ShowSelectCreationMethod();
            });
            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowContactDistributor.ToString(), (navigationMessage) =>
            {
                GoToContactDistributor();
            });
            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowRestoreSetting.ToString(), (navigationMessage) =>
            {
                GotoRestoreSettingScene();
            });
        }

        private async void GoToContactDistributor()
        {
            await Navigation.PushAsync(new ContactDistributorScreen());
        }

        private async void ShowSelectCreationMethod()
        {
            // The two Command arguments back the popup's two choices, in the same order as the two
            // button texts before them.
            var confirmData = new BaseConfirmViewModel(
                    null,
                    AppResources.RS_INDIVIDUAL_PURPOSE_MENU_SELECT_CREATION_METHOD,
                    null,
                    AppResources.RS_INDIVIDUAL_PURPOSE_MENU_GO_TO_CREATE_HEAT_CONDITION,
                    AppResources.RS_INDIVIDUAL_PURPOSE_MENU_GO_TO_SELECT_EDIT_HEAT_CONDITION,
                    new Command(() =>
                    {
                        if (IsEventValid()) { GoToCreateHeatingCondition(); }
                    }),
                    new Command(() =>
                    {
                        // Passing true tells the edit screen to show the add-new option, which the
                        // plain ShowSelectEditHeatCondition message path does not do.
                        if (IsEventValid()) { GoToSelectEditHeatCondition(true); }
                    })
                );
            await Navigation.PushPopupAsync(new SelectCreationMethodPopupPage(confirmData));
        }

        private async void GoToCreateHeatingCondition()
        {
            await Navigation.PushAsync(new CreateHeatingConditionScreen());
        }

        private async void OpenTutorialDetailScreen(TutorialDetailScreen.TutorialType type)
        {
            await Navigation.PushAsync(new TutorialDetailScreen(type));
        }

        private async void GoToSelectEditHeatCondition(bool isShowAddNew = false)
        {
            // The false and null arguments are passed unchanged to SelectEditHeatConditionScreen;
            // only isShowAddNew varies between callers.
            await Navigation.PushAsync(new SelectEditHeatConditionScreen(false, null, isShowAddNew));
        }

        private async void GotoRestoreSettingScene()
        {
            await Navigation.PushAsync(new RestoreSettingScreen());
        }

        protected override void UnsubscribeFromMessages()
        {
            base.UnsubscribeFromMessages();
            // The keys removed here are the same five registered in SubscribeToMessages; the order
            // of removal does not matter.
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowSelectEditHeatCondition.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowCreateHeatingCondition.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowRSTutorial.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowContactDistributor.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowRestoreSetting.ToString());
        }
    }
}
