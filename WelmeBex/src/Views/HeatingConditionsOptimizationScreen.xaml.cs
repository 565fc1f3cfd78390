/*
 * Hosts the heating-condition optimization flow: it creates one view model and four pattern views,
 * binds their controls to view model properties by path, and hands all four to MainContent, whose
 * SelectedPatternIndex binding decides which one shows. After construction the screen acts on
 * MessagingCenter navigation messages, which open the preset, result and nickname popups, push the
 * edit screen or pop this page. The preset and result popups are held in fields so that opening
 * the result popup can first remove the preset popup from the popup stack.
 */
using WelmeBex.Views.Customs;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelmeBex.Views
{
    public class HeatingConditionsOptimizationScreen : BaseScreen
    {
        /// <summary>
        /// Created on the first read of ViewModel; the popups are handed this field directly, so
        /// the constructor's first ViewModel access must come before any popup opens.
        /// </summary>
        ViewModels.HeatingConditionsOptimizationViewModel _viewModel;
        /// <summary>
        /// Holds the preset popup while it is shown; OpenResultPopup removes it and sets this back
        /// to null.
        /// </summary>
        HeatingConditionPresetPopupPage _presetPopupPage;
        HeatingConditionResultPopupPage _resultPopupPage;
        NickNamePopupPage _nickNamePopupPage;

        /// <summary>
        /// Each pattern is created lazily by its property getter and then reused, so the
        /// constructor and MainContent share the same instances.
        /// </summary>
        Pattern1 _pattern1;
        Pattern2 _pattern2;
        Pattern3 _pattern3;
        Pattern4 _pattern4;

        ExtendedContentView _mainContent;

        /*////////////////////////////////////
        // Constructors
        */////////////////////////////////////

        public HeatingConditionsOptimizationScreen(ViewModels.TopItemsModel device)
        {
            // Reading ViewModel here is the first access, which creates the view model before any
            // binding below refers to it.
            ViewModel.DeviceSelected = device;


            //=====================================================================
            // Pattern 1
            //=====================================================================
            Pattern1.textSection2.IsVisible = false;
            // Binding paths are plain strings resolved against the binding context; a path that
            // does not match a property leaves the target unchanged without throwing.
            Pattern1.textSection1.SetBinding(Label.TextProperty, "Description");
            Pattern1.listMenuItem.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "MenuItems");
            Pattern1.listMenuItem.SetBinding(ExtendedListView.ItemClickedProperty, "ItemClicked");
            Pattern1.listMenuItem.SetBinding(ListView.RowHeightProperty, "ListRowHeight");
            // Binding ContentView
            MainContent.SetBinding(ExtendedContentView.SelectedPatternIndexProperty, "SelectedPatternIndex");
            // Patterns are added in the order 1, 3, 2, 4, so positions in ListPattern do not
            // follow the class numbers; reordering these calls changes which pattern sits at each
            // position.
            MainContent.ListPattern.Add(Pattern1);
            MainContent.ListPattern.Add(Pattern3);
            MainContent.ListPattern.Add(Pattern2);
            MainContent.ListPattern.Add(Pattern4);


            //=====================================================================
            // Pattern 2
            //=====================================================================
            Pattern2.textSection2.IsVisible = false;
            // Dotted paths such as this one read a text property from the LanguageVM object on the
            // view model.
            Pattern2.textSection1.SetBinding(Label.TextProperty, "LanguageVM.HOW_THE_FIBBER");
            Pattern2.Grid.SetBinding(ExtendedGrid.ItemsSourceProperty, "GridItems");
            Pattern2.Grid.SetBinding(ExtendedGrid.ItemClickProperty, "GridItemsClick");


            //=====================================================================
            // Pattern 3
            //=====================================================================
            Pattern3.CenterImage.Source = ImageSource.FromFile("icon_rs.png");
            // The instruction text and the three step labels each bind to their own LanguageVM
            // text.
            Pattern3.InstructionLabel.SetBinding(Label.TextProperty, "LanguageVM.STRIP_THE_FIBBER");
            Pattern3.Step1Label.SetBinding(Label.TextProperty, "LanguageVM.STRIP_THE_FIBBER_STEP1");
            Pattern3.Step2Label.SetBinding(Label.TextProperty, "LanguageVM.STRIP_THE_FIBBER_STEP2");
            Pattern3.Step3Label.SetBinding(Label.TextProperty, "LanguageVM.STRIP_THE_FIBBER_STEP3");
            Pattern3.ButtonNext.SetBinding(Button.TextProperty, "LanguageVM.NEXT");
            // Tapping Next runs the view model's NextClick command.
            Pattern3.ButtonNext.SetBinding(Button.CommandProperty, "NextClick");


            //=====================================================================
            // Pattern 4
            //=====================================================================
            Pattern4.textSection2.IsVisible = true;
            // Pattern4 shows both text sections, unlike Patterns 1 and 2, which hide the second.
            Pattern4.textSection1.SetBinding(Label.TextProperty, "Description");
            Pattern4.textSection2.SetBinding(Label.TextProperty, "LanguageVM.CONTINUE_OPTIMIZE_CONFIRM");
            // Shares MenuItems and ItemClicked with Pattern1's list, so both lists show the same
            // entries and route taps the same way.
            Pattern4.ListButton.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "MenuItems");
            Pattern4.ListButton.SetBinding(ExtendedListView.ItemClickedProperty, "ItemClicked");
        }

        /*////////////////////////////////////
        // Props
        */////////////////////////////////////

        public Pattern1 Pattern1
        {
            get
            {
                if (_pattern1 == null)
                {
                    _pattern1 = new Pattern1();
                }
                return _pattern1;
            }
        }
        public Pattern2 Pattern2
        {
            get
            {
                if (_pattern2 == null)
                {
                    // Configured as 2 columns and 2 rows: the first argument is the column count
                    // and the second the row count.
                    _pattern2 = new Pattern2(2, 2);
                }
                return _pattern2;
            }
        }
        public Pattern3 Pattern3
        {
            get
            {
                if (_pattern3 == null)
                {
                    _pattern3 = new Pattern3();
                }
                return _pattern3;
            }
        }
        public Pattern4 Pattern4
        {
            get
            {
                if (_pattern4 == null)
                {
                    _pattern4 = new Pattern4();
                }
                return _pattern4;
            }
        }

        /*////////////////////////////////////
        // Methods override
        */////////////////////////////////////

        public override ExtendedContentView MainContent
        {
            get
            {
                if (_mainContent == null)
                {
                    // The first access builds the container with Pattern1's view as its initial
                    // content.
                    _mainContent = new ExtendedContentView()
                    {
                        Content = Pattern1.PatternView
                    };
                }
                return _mainContent;
            }
        }

        public override ViewModels.TemplateViewModel ViewModel
        {
            get
            {
                if (_viewModel == null)
                {
                    _viewModel = new ViewModels.HeatingConditionsOptimizationViewModel();
                }
                return _viewModel;
            }
        }

        /// <summary>
        /// The screen's own bottom area is an empty layout; any bottom controls belong to the
        /// patterns.
        /// </summary>
        public override View GetBottomView()
        {
            return new StackLayout();
        }

        /*////////////////////////////////////
        // Method Events
        */////////////////////////////////////
        protected override void SubscribeToMessages()
        {
            base.SubscribeToMessages();
            // Each handler casts the message Parameter to the type it needs; a null or wrongly
            // typed Parameter throws inside the handler. Here the Parameter must be a boxed bool,
            // which is passed on as the optimized flag.
            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowHeatingConditionPresetPopup.ToString(), (navigationMessage) =>
            {
                OpenPresetPopup((bool)navigationMessage.Parameter);
            });
            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowHeatingConditionResultPopup.ToString(), (navigationMessage) =>
            {
                OpenResultPopup();
            });

            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowSelectEditHeatCondition.ToString(), (navigationMessage) =>
            {
                OpenSelectEditHeatCondition((ViewModels.TopItemsModel)navigationMessage.Parameter);
            });
            // Pops this screen off the navigation stack when the view model signals the flow is
            // done.
            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.CloseHeatingCondtionOptimize.ToString(), (navigationMessage) =>
            {
                CloseThis();
            });

            // The Parameter must be the HeatingConditionItem the nickname popup will edit.
            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowNickNamePopup.ToString(), (obj) =>
            {
                OpenNickNamePopup((ViewModels.HeatingConditionItem)obj.Parameter);
            });
        }

        async void OpenNickNamePopup(ViewModels.HeatingConditionItem model)
        {
            _nickNamePopupPage = new NickNamePopupPage(model);
            await Navigation.PushPopupAsync(_nickNamePopupPage);
        }

        async void OpenSelectEditHeatCondition(ViewModels.TopItemsModel item)
        {
            await Navigation.PushAsync(new SelectEditHeatConditionScreen(false, item, false));
        }

        async void CloseThis()
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Removes the same five subscriptions that SubscribeToMessages adds, so this page stops
        /// reacting to them once it unsubscribes.
        /// </summary>
        protected override void UnsubscribeFromMessages()
        {
            base.UnsubscribeFromMessages();
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowHeatingConditionPresetPopup.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowHeatingConditionResultPopup.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.CloseHeatingCondtionOptimize.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowSelectEditHeatCondition.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowNickNamePopup.ToString());

        }

        void OpenPresetPopup(bool isOptimized)
        {
            // Only drops the reference to the result popup; it does not remove that popup from the
            // popup stack.
            if (_resultPopupPage != null)
            {
                _resultPopupPage = null;
            }
            // A new preset popup is created on each call and shares this screen's view model.
            _presetPopupPage = new HeatingConditionPresetPopupPage(isOptimized, _viewModel);
            Navigation.PushPopupAsync(_presetPopupPage);
        }

        async void OpenResultPopup()
        {
            if (Navigation != null)
            {
                // Removes the preset popup first and awaits that before pushing the result popup,
                // so the two are not on screen together.
                if (_presetPopupPage != null)
                {
                    await Navigation.RemovePopupPageAsync(_presetPopupPage);
                    _presetPopupPage = null;
                }
                _resultPopupPage = new HeatingConditionResultPopupPage(_viewModel);
                await Navigation.PushPopupAsync(_resultPopupPage);
            }
        }

    }
}
