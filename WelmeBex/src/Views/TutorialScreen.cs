/*
 * Shows a tutorial as a transparent popup over the current screen. The constructor binds the page
 * to a TutorialViewModel holding the given entries, then builds an absolute layout whose tutorial
 * view, select icon, description label and skip button are bound to view-model properties. An
 * animation slides the icon sideways again and again while the view model's Count stays zero.
 * While the page is visible, a Skip navigation message removes it from the popup stack, and
 * PageRemoved sends a destroy message keyed by the view model's screen key before clearing the
 * binding context.
 */
using WelmeBex.Models;
using WelmeBex.Utils;
using WelmeBex.ViewModels;
using WelmeBex.Views.Customs;
using System;
using System.Collections.Generic;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace WelmeBex.Views
{
    public class TutorialScreen : PopupPage, IViewLifeCycle
    {
        private int[] ScreenSize;
        INativeApp _nativeApp;
        string TRANSLATE_TO_KEY = "TranslateTo";
        /// <summary>
        /// Created with the page, so ViewModel, the animation callback and BindingContext all use
        /// this one instance.
        /// </summary>
        TutorialViewModel _model = new TutorialViewModel();

        public TutorialScreen(List<TutorialInformation> informations)
        {
            BackgroundColor = Color.Transparent;

            NavigationPage.SetHasNavigationBar(this, false);

            ScreenSize = DependencyService.Get<INativeApp>().GetScreenSize();
            if (_nativeApp == null)
            {
                _nativeApp = DependencyService.Get<INativeApp>();
            }
            BindingContext = ViewModel;
            // The entries are assigned before InitUI runs, so the positions InitUI reads come from
            // the view model as it is at that point.
            ViewModel.TutorialInformations = informations;
            InitUI();
        }

        void InitUI()
        {
            if (Device.RuntimePlatform.Equals("iOS"))
            {
                // On iOS the popup's system padding is turned off so the overlay can reach the
                // screen edges.
                HasSystemPadding = false;
            }


            // A tap on the background closes the popup only while IsCloseWhenBackground is true.
            this.SetBinding(CloseWhenBackgroundIsClickedProperty, "IsCloseWhenBackground");
            TutorialView _tutorialView = new TutorialView {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            _tutorialView.SetBinding(TutorialView.InformationsProperty, "TutorialInformations");
            _tutorialView.SetBinding(TutorialView.TutorialNofityProperty, "TutorialNotify");

            Image iconSelect = new Image {
                
                Source = ImageSource.FromFile("ic_select.png")
            };
            iconSelect.SetBinding(IsVisibleProperty, "IsSelect");
            AbsoluteLayout.SetLayoutFlags(iconSelect, AbsoluteLayoutFlags.None);
            // The icon's position is read once from PositionSelect and is not bound, so later
            // changes to PositionSelect do not move it.
            AbsoluteLayout.SetLayoutBounds(iconSelect, new Rectangle(ViewModel.PositionSelect.X, ViewModel.PositionSelect.Y, 30, 30));



            Label txtDesciotion = new Label
            {
                
                TextColor = Color.White,
                BackgroundColor = Color.Transparent
            };
            txtDesciotion.SetBinding(IsVisibleProperty, "IsSelect");
            txtDesciotion.SetBinding(Label.TextProperty, "LanguageVM.Description");
            
            // With proportional width and height of 1, the label spans the whole layout, while its
            // X and Y stay absolute offsets taken from PositionTextWheelScroll.
            AbsoluteLayout.SetLayoutFlags(txtDesciotion, AbsoluteLayoutFlags.WidthProportional | AbsoluteLayoutFlags.HeightProportional);
            AbsoluteLayout.SetLayoutBounds(txtDesciotion, new Rectangle(ViewModel.PositionTextWheelScroll.X, ViewModel.PositionTextWheelScroll.Y, 1, 1));


            LabelButton buttonSkip = new LabelButton
            {
                TextColor = Color.White,
                BackgroundColor = Color.Transparent,
                FontFamily = "Roboto"
            };
            buttonSkip.SetBinding(LabelButton.OnClickedProperty, "ButtonSkipClick");
            buttonSkip.SetBinding(Label.TextProperty, "LanguageVM.OK");
            // Proportional X and Y of 0.9 place the 40 by 40 button near the lower right corner,
            // whatever the screen size.
            AbsoluteLayout.SetLayoutFlags(buttonSkip, AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional);
            AbsoluteLayout.SetLayoutBounds(buttonSkip, new Rectangle(0.9f, 0.9f, 40, 40));

            AbsoluteLayout layout = new AbsoluteLayout {

            };
            layout.BackgroundColor = Color.Transparent;
            // Children added later are drawn on top, so the icon, label and button sit above the
            // tutorial view.
            layout.Children.Add(_tutorialView);
            layout.Children.Add(iconSelect);
            layout.Children.Add(txtDesciotion);
            layout.Children.Add(buttonSkip);

            Animation animation = new Animation(v => iconSelect.TranslationX = v, 0, 100);
            // Frames come every 16 ms, and each slide from 0 to 100 takes 1500 ms. The repeat
            // callback restarts the slide while Count is zero and lets it end once Count changes.
            iconSelect.Animate(TRANSLATE_TO_KEY, animation, 16, 1500, null, null, () => _model.Count==0);

            Content = layout;
        }

        TutorialViewModel ViewModel
        {
            get
            {
                return _model;
            }
        }
        #region ViewLifeCycle

        public void PageRemoved()
        {
            // If BindingContext has already been cleared, no destroy message is sent.
            var viewModel = (TutorialViewModel)BindingContext;
            if (viewModel != null)
            {
                MessagingCenter.Send(new NavigationMessage { DestroyFlag = true }, viewModel.ScreenKey.ToString());
            }
            // Clearing the context detaches every binding set in InitUI.
            BindingContext = null;
        }

        #region Lifecycle

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Subscribing here and unsubscribing on disappearing means a Skip message closes the
            // page only while it is on screen.
            SubscribeToMessages();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            UnsubscribeFromMessages();
        }

        #endregion

        void SubscribeToMessages()
        {
            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.Skip.ToString(), (navigationMessage) =>
            {
                this.Navigation.RemovePopupPageAsync(this);
            });
        }

        void UnsubscribeFromMessages()
        {
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.Skip.ToString());
        }

        #endregion
    }
}
