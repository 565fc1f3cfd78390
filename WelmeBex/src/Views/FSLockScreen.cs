/*
 * Builds a lock-settings screen for one FsItemModel: a header refresh button, a loading indicator,
 * and rows for the lock switch, password, effective date and time, and lock time, all bound to an
 * FSLockViewModel. The constructor reads ViewModel, which creates the view model and hands it the
 * item. ContentView then builds the view tree once; the info rows are built after a 500 ms delay
 * and attached on the main thread. MessagingCenter messages open and close the password popup and
 * a lost-connection popup, and the screen announces its own appearing and disappearing the same
 * way. On iOS, the loading and info views are shown or hidden by the view model's DidLoadContent
 * callback rather than by bindings alone.
 */
#region

using System;
using System.Threading.Tasks;
using WelmeBex.Converter;
using WelmeBex.Utils;
using WelmeBex.ViewModels;
using WelmeBex.Localize.Resource;
using WelmeBex.Views.Customs;
using WelmeBex.Views.Popup;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using ImageButton = WelmeBex.Views.Customs.ImageButton;

#endregion

namespace WelmeBex.Views {
    public class FSLockScreen : ScreenTemplate {
        /// <summary>
        /// Backing field filled on the first read of ViewModel; PageRemoved and OnAppearing use
        /// this field directly, so they rely on the constructor having already read ViewModel.
        /// </summary>
        private FSLockViewModel _viewModel;

        public FSLockScreen(FsItemModel item) {
            (ViewModel as FSLockViewModel).SetRsItemModel(item, false);
            AddLoadingIcon();
        }

        private Xamarin.Forms.View _content;

        public override View ContentView {
            get {
                if (_content == null) {
                    // InitContent contains no await, so its task is already complete and .Result
                    // returns at once; the built tree is cached so later reads reuse the same
                    // views.
                    _content = InitContent().Result;
                }
                return _content;
            }
        }

        public override TemplateViewModel ViewModel {
            get {
                if (_viewModel == null)
                    _viewModel = new FSLockViewModel();
                return _viewModel;
            }
        }

        public override void PageRemoved() {
            base.PageRemoved();
            // Runs after the base cleanup and goes through the field, which the constructor has
            // already set.
            _viewModel.UnSubscribe();
        }

        private int _horizontalPadding {
            get {
                // Returns 13 when the first ScreenSize entry is at least 350 and 5 otherwise; the
                // label rows double it for their left margin, giving 26 or 10.
                if (ScreenSize[0] >= 350) {
                    return 13;
                }
                return 5;
            }
        }

        private int _sessionVerticalMargin {
            get {
                // Returns 10 when the second ScreenSize entry is at least 640 and 5 otherwise; the
                // top row doubles it for its top margin, giving 20 or 10.
                if (ScreenSize[1] >= 640) {
                    return 10;
                }
                return 5;
            }
        }

        private int _itemVerticalMargin {
            get {
                if (ScreenSize[1] >= 640) {
                    return 5;
                }
                return 2;
            }
        }

        private int _cellSpacing {
            get {
                if (ScreenSize[1] >= 640) {
                    return 10;
                }
                return 5;
            }
        }

        private int _cellHeight {
            get { return 55 + 2 * _itemVerticalMargin; }
        }

        private int _cellWidth {
            get { return (ScreenSize[0] - (_horizontalPadding * 3))/2; }
        }

        private int _menuItemHeight {
            get { return 20; }
        }

        protected override View ViewRenderRightHeaderItem() {
            // The file image set here is only the starting source; the binding on IsBleConnected
            // below replaces it through the converter once the binding context supplies a value.
            var imgRefresh = new ImageButton {
                Source = ImageSource.FromFile("ic_refresh_off.png"),
                Aspect = Aspect.AspectFit,
                WidthRequest = 25,
                Margin = 0
            };
            imgRefresh.SetBinding(Image.SourceProperty, "IsBleConnected",
    converter: new ImageDisplayConverter( "EnableRefreshRS"));
            // The button can be tapped only while IsBleConnected is true.
            imgRefresh.SetBinding(VisualElement.IsEnabledProperty, "IsBleConnected");
            imgRefresh.SetBinding(ImageButton.OnClickedProperty, "RefreshCommandClick");
            imgRefresh.VerticalOptions = LayoutOptions.CenterAndExpand;
            imgRefresh.HorizontalOptions = LayoutOptions.Center;

            // The surrounding container binds the same RefreshCommandClick command, so a tap
            // within its 13-unit margin area also triggers the refresh, not just a tap on the
            // image itself.
            var rightContainer = new SelectedStackView {
                Style = (Style)Application.Current.Resources["STACK_LAYOUT_STYLE"],
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(13, 13, 13, 13),
                BackgroundColor = Color.Transparent,
            };
            if (Utils.Utils.IsIOS)
            {
                // On iOS only, the container's width is fixed at 30.
                rightContainer.WidthRequest = 30;
            }
            
            rightContainer.SetBinding(SelectedStackView.OnClickedProperty, "RefreshCommandClick");
            rightContainer.Children.Add(imgRefresh);

            return rightContainer;
        }

        #region Render_Content

        private StackLayout loadingView;
        private StackLayout infoContainer;

        private async Task<View> InitContent() {
            // The spinner's rotation is bound to IsShowLoadingView on iOS only; on other platforms
            // only the wrapper's visibility follows that flag.
            var loadingIcon = new LoadingView {VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center};
            if (Utils.Utils.IsIOS)
            {
                loadingIcon.SetBinding(LoadingView.ExecuteRotationProperty, "IsShowLoadingView");
            }
           
            loadingView = new StackLayout {VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.CenterAndExpand};
            loadingView.Children.Add(loadingIcon);
            loadingView.SetBinding(IsVisibleProperty, "IsShowLoadingView");
            if (Device.RuntimePlatform.Equals("iOS"))
            {
                // On iOS the loading view is forced visible at start. Its later visibility is set
                // by the DidLoadContent callback installed in OnAppearing.
                loadingView.IsVisible = true;
            }

            var contentContainer = new StackLayout { Orientation = StackOrientation.Vertical, Spacing = 0 };
            // Starts hidden until the IsShowContentView binding supplies a value, so no empty rows
            // flash before the data arrives.
            contentContainer.IsVisible = false;
            contentContainer.SetBinding(IsVisibleProperty, "IsShowContentView");
            // RenderInfoView is async void and is not awaited, so this method returns before any
            // rows exist; they are added into contentContainer about 500 ms later.
            RenderInfoView(contentContainer);

            var container = new StackLayout {Orientation = StackOrientation.Vertical, Spacing = 0};
            container.Children.Add(loadingView);
            container.Children.Add(contentContainer);
            container.VerticalOptions = LayoutOptions.FillAndExpand;
            container.HorizontalOptions = LayoutOptions.FillAndExpand;
            return container;
        }

        private async void RenderInfoView(StackLayout container) {
            // The caller cannot observe exceptions thrown after this await, because the method is
            // async void.
            await Task.Delay(500);

           // The field is assigned only after the delay, which is why the DidLoadContent callback
           // in OnAppearing checks it for null before use.
           this.infoContainer = new StackLayout {Style = (Style) Application.Current.Resources["STACK_LAYOUT_STYLE"], Orientation = StackOrientation.Vertical};
        infoContainer.BackgroundColor = Color.White;
            {
                var topRowContainer = new StackLayout {
                    Style = (Style) Application.Current.Resources["STACK_LAYOUT_STYLE"], Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(0, 0, 0, 0)
                };

                // RenderRegularLabel binds Text to this path, so the caption comes from the view
                // model's localized strings; passing width 0 skips its width request, and one is
                // set just below instead.
                var lockSection = this.RenderRegularLabel<Label>("LanguageVM.LockSetting", null, 0);
                lockSection.Margin = new Thickness(_horizontalPadding * 2, _sessionVerticalMargin*2, 0,
                    _sessionVerticalMargin);
                // The label takes 40% of the first ScreenSize entry; for example, 360 gives 144,
                // which lines up the captions of all four rows.
                lockSection.WidthRequest = ScreenSize[0]*.4;

                var toggleSwtich = new ImageButton() {
                    Aspect = Aspect.AspectFit, WidthRequest = 40,
                    Margin = new Thickness(0, _sessionVerticalMargin*2, 0, _sessionVerticalMargin)
                };
                // The switch image is chosen by the converter from IsActive, and a tap runs
                // LockClicked.
                toggleSwtich.SetBinding(Image.SourceProperty,"IsActive", converter: new ImageDisplayConverter("SwitchOn"));
                toggleSwtich.SetBinding(ImageButton.OnClickedProperty, "LockClicked");
                topRowContainer.Children.Add(lockSection);
                topRowContainer.Children.Add(toggleSwtich);
                infoContainer.Children.Add(topRowContainer);

                var passwordContainer = new SelectedStackView {
                    Style = (Style)Application.Current.Resources["STACK_LAYOUT_STYLE"],  Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(0, 0, 0, 0)
                };
                // The password, effective-date and lock-time rows are visible only while IsActive
                // is true, so turning the lock off hides all three.
                passwordContainer.SetBinding(IsVisibleProperty, "IsActive");
                passwordContainer.SetBinding(SelectedStackView.OnClickedProperty, "PasswordClicked");

                var passwordLabel = this.RenderRegularLabel<Label>("LanguageVM.Password", null, 0);
                passwordLabel.Margin = new Thickness(_horizontalPadding*2, _sessionVerticalMargin,0, _sessionVerticalMargin);
                passwordLabel.WidthRequest = ScreenSize[0] * .4;
                var passwordValue = this.RenderRegularLabel<Label>("Password");
                // This binding replaces the plain Text binding made by RenderRegularLabel, because
                // a second SetBinding on the same property overrides the first.
                passwordValue.SetBinding(Label.TextProperty, "Password", converter: new StringDisplayConverter("Password"));
                passwordValue.Margin = new Thickness(0, _sessionVerticalMargin, 0, _sessionVerticalMargin);
                passwordContainer.Children.Add(passwordLabel);
                passwordContainer.Children.Add(passwordValue);

                infoContainer.Children.Add(passwordContainer);

                var expireContainer = new SelectedStackView {
                    Style = (Style)Application.Current.Resources["STACK_LAYOUT_STYLE"],  Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(0, 0, 0, 0)
                };
                expireContainer.SetBinding(IsVisibleProperty, "IsActive");
                // A tap on the date row runs the same PasswordClicked command as the password row.
                expireContainer.SetBinding(SelectedStackView.OnClickedProperty, "PasswordClicked");

                var expireLabel = this.RenderRegularLabel<Label>("LanguageVM.LockEffectiveDate", null, 0);
                expireLabel.Margin = new Thickness(_horizontalPadding * 2, _sessionVerticalMargin, 0, _sessionVerticalMargin);
                expireLabel.WidthRequest = ScreenSize[0] * .4;
                var expireValue = this.RenderRegularLabel<Label>("EffectiveDate");
                // The date text passes through the converter with the "DateEffect" key, while the
                // time label below shows EffectiveTime unconverted.
                expireValue.SetBinding(Label.TextProperty, "EffectiveDate", converter: new StringDisplayConverter("DateEffect"));
                expireValue.Margin = new Thickness(0, _sessionVerticalMargin, _sessionVerticalMargin, _sessionVerticalMargin);
                // The date and the time labels both take their colour from EffectiveDateColor, so
                // they always change colour together.
                expireValue.SetBinding(Label.TextColorProperty, "EffectiveDateColor");
                expireContainer.Children.Add(expireLabel);
                expireContainer.Children.Add(expireValue);

                var expireTime = this.RenderRegularLabel<Label>("EffectiveTime");
                expireTime.SetBinding(Label.TextProperty, "EffectiveTime");
                expireTime.Margin = new Thickness(_sessionVerticalMargin, _sessionVerticalMargin, 0, _sessionVerticalMargin);
                expireTime.SetBinding(Label.TextColorProperty, "EffectiveDateColor");
                expireContainer.Children.Add(expireTime);

                infoContainer.Children.Add(expireContainer);

                var timeContainer = new SelectedStackView {
                    Style = (Style)Application.Current.Resources["STACK_LAYOUT_STYLE"],  Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(0, 0, 0, 0)
                };
                timeContainer.SetBinding(IsVisibleProperty, "IsActive");
                timeContainer.SetBinding(SelectedStackView.OnClickedProperty, "LockTimeClicked");

                var timeLabel = this.RenderRegularLabel<Label>("LanguageVM.LockTime", null, 0);
                timeLabel.Margin = new Thickness(_horizontalPadding *2, _sessionVerticalMargin, 0, _sessionVerticalMargin);

                timeLabel.WidthRequest = ScreenSize[0]*.4;
                // The lock time value is bound directly to LockTime by RenderRegularLabel, with no
                // converter.
                var timeValue = this.RenderRegularLabel<Label>("LockTime");
                timeValue.Margin=new Thickness(0, _sessionVerticalMargin, 0, _sessionVerticalMargin);

                timeContainer.Children.Add(timeLabel);
                timeContainer.Children.Add(timeValue);
                infoContainer.Children.Add(timeContainer);

                // The tree is changed on the main thread. On iOS the block starts hidden and
                // becomes visible only when DidLoadContent reports true.
                Device.BeginInvokeOnMainThread(() => {
                    if (Device.RuntimePlatform.Equals("iOS"))
                    {
                        infoContainer.IsVisible = false;
                    }
                    container.Children.Add(infoContainer);
                });
               
            }
        }

        #endregion

        #region render helper

        private StackLayout RenderStackContainer(StackOrientation orien) {
            var container = new StackLayout {Orientation = orien, Style = (Style) Application.Current.Resources["STACK_LAYOUT_STYLE"]};
            return container;
        }

        /// <summary>
        /// Creates a label of type T with centred, start-aligned text 18 units high in the shared
        /// regular style. A width is applied only when it is greater than zero, and a colour only
        /// when a hex string is given. Text is always bound to bindingProperty, and the result is
        /// returned as a plain Label.
        /// </summary>
        private Label RenderRegularLabel<T>(string bindingProperty, string hexColor = null, int witdth = 0) where T : Label, new() {
            var label = new T {
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                HeightRequest = 18,

                 Style =(Style) Application.Current.Resources["LABEL_ROBOTO_REGULAR_12_44"],
            };
            if (witdth > 0) {
                label.WidthRequest = witdth;
            }
            if (!string.IsNullOrEmpty(hexColor)) {
                label.TextColor = Color.FromHex(hexColor);
            }
            label.SetBinding(Label.TextProperty, bindingProperty);
            return label;
        }

        SelectedStackView RenderClickableContainer(string onClickBinding, StackOrientation orien) {
            var innerContainer = new SelectedStackView {
                BackgroundColor = Color.FromHex("#F2F2F2"),
                Orientation = orien,
                Spacing = 0,
                
            };
            innerContainer.Padding = new Thickness(0);
            if (!string.IsNullOrEmpty(onClickBinding)) {
                innerContainer.SetBinding(SelectedStackView.OnClickedProperty, onClickBinding);
            }
            return innerContainer;
        }

        #endregion

        #region Event

        protected override void SubscribeToMessages() {
            base.SubscribeToMessages();

            // Each subscription is keyed by the enum member's name, which UnsubscribeFromMessages
            // uses again to remove the same handlers.
            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowPasswordLockSetting.ToString(), (navigationMessage) => {
                ShowPasswordLockSetting(navigationMessage);
            });

            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ClosePasswordLockSetting.ToString(), (navigationMessage) => {
                // The message's DestroyFlag decides whether the page itself is also removed after
                // the popup closes.
                ClosePasswordLockSetting(navigationMessage.DestroyFlag);
            });

            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowLostConnection.ToString(), (navigationMessage) => {
                // The handler removes its own subscription before showing the popup, so repeated
                // lost-connection messages produce only one popup until SubscribeToMessages runs
                // again.
                MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowLostConnection.ToString());
                ShowLostConnection(navigationMessage);
            });
        }

        private void ShowLostConnection(NavigationMessage obj) {
            // Pressing OK sends ClosePasswordLockSetting with DestroyFlag true. This screen
            // handles that by removing any open password popup and then removing itself from
            // navigation.
            var viewModel = new ViewModels.Base.BaseConfirmViewModel(icon: null, title: null, message: AppResources.LOST_CONNECTION_MESSAGE, cancel: string.Empty, ok: AppResources.OK, cancelClick: null,
                okClick: new Command(() => {
                    MessagingCenter.Send(new NavigationMessage { DestroyFlag = true }, eNavigationMessage.ClosePasswordLockSetting.ToString());
                }));
            // The popup cannot be dismissed by tapping outside it, and IsBack is set to false, so
            // OK is the way out.
            var confirm = new ConfirmPopupPage(viewModel) { TapOutSideToClose = false, IsBack = false };
            Device.BeginInvokeOnMainThread(() => {
                Navigation.PushPopupAsync(confirm);
            });
        }

        private PasswordSettingPopupPage passwordSetting;

        private async void ShowPasswordLockSetting(NavigationMessage obj) {
            // The parameter must be a PasswordSettingViewModel, or the cast throws. The popup is
            // kept in a field so ClosePasswordLockSetting can remove the same instance later.
            passwordSetting = new PasswordSettingPopupPage((PasswordSettingViewModel)obj.Parameter);
            await Navigation.PushPopupAsync(passwordSetting);
        }

        private async void ClosePasswordLockSetting(bool exist = false) {
            
            // The reference is cleared after removal, so a second close message does not try to
            // remove the same popup twice.
            if (passwordSetting != null) {
                await Navigation.RemovePopupPageAsync(passwordSetting);
                passwordSetting = null;
            }
            // When true, the screen removes itself on the main thread, whether or not a popup was
            // open.
            if (exist) {
                Device.BeginInvokeOnMainThread(() => {
                    Navigation.RemovePage(this);
                });
            }
        }


        protected override void UnsubscribeFromMessages() {
            base.UnsubscribeFromMessages();
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowPasswordLockSetting.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ClosePasswordLockSetting.ToString());
            // This unsubscribes from ShowLostConnection as well, even when its own handler has
            // already removed that subscription.
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowLostConnection.ToString());
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // After construction _viewModel is always set, so in practice this branch depends on
            // the platform alone. Each time the page appears, the callback is replaced, not added
            // to.
            if (Xamarin.Forms.Device.RuntimePlatform.Equals("iOS") && _viewModel != null)
            {
                _viewModel.DidLoadContent = (didLoad) =>
                {
                    // The callback waits 600 ms on a thread-pool task and then switches to the
                    // main thread. For didLoad true it hides the spinner and shows the info block,
                    // and for false it does the reverse.
                    Task.Run(async () =>
                    {
                        await Task.Delay(600);
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (this.loadingView != null)
                            {
                                this.loadingView.IsVisible = !didLoad;
                            }
                            // infoContainer stays null until RenderInfoView finishes its 500 ms
                            // delay, so a callback that arrives earlier only updates the loading
                            // view.
                            if (this.infoContainer != null)
                            {
                                this.infoContainer.IsVisible = didLoad;

                            }
                        });
                    });


                };
            }
            // The message is sent after the base appearing logic and after the iOS callback is in
            // place.
            MessagingCenter.Send(new NavigationMessage(), eNavigationMessage.FSLockAppearing.ToString());
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // This is the counterpart of the FSLockAppearing message and is sent after the base
            // disappearing logic.
            MessagingCenter.Send(new NavigationMessage(), eNavigationMessage.FSLockDisAppearing.ToString());
        }
        #endregion
    }
}
