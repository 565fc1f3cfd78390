/*
 * Builds a language picker page with three tappable rows, English, Japanese and Chinese, whose
 * label text, check icon and click action all come from bindings on a lazily created
 * LanguageSettingModel. The page closes itself when a CloseLanguageSetting navigation message
 * arrives.
 */
using WelmeBex.Converter;
using static WelmeBex.Utils.Constants;
using WelmeBex.ViewModels;
using WelmeBex.ViewModels.Base;
using WelmeBex.Views.Base;
using WelmeBex.Views.Customs;
using Xamarin.Forms;

namespace WelmeBex.Views
{
    public class LanguageSettingScreen : BaseContentPage
    {
        private LanguageSettingModel _viewModel;
        private View _content;
        public LanguageSettingScreen()
        {
            InitializeComponent();
        }

        protected override ScreenViewModel ContentViewModel
        {
            get
            {
                // The view model is created on first read and reused after that, so every binding
                // on this page shares one instance.
                if (_viewModel == null)
                {
                    _viewModel = new LanguageSettingModel();
                }
                return _viewModel;
            }
        }

        protected override View PageContent
        {
            // The view tree is built once and cached, so later reads return the same layout.
            get { return _content ?? (_content = InitializeComponent()); }
        }

        public View InitializeComponent()
        {
            // English
            var lblEng = RenderLanguageTitle();
            lblEng.SetBinding(Label.TextProperty, "LanguageVM.English");
            var ivEngBtn = RenderSelectedIcon();
            ivEngBtn.SetBinding(Image.SourceProperty, "CurrentLanguage", BindingMode.Default, new ImageDisplayConverter("LanguageSelection", Language.English));
            var engButton = new SelectedStackView
            {
                Orientation = StackOrientation.Horizontal,
                HeightRequest = 60
            };
            engButton.Children.Add(lblEng);
            engButton.Children.Add(ivEngBtn);
            engButton.SetBinding(SelectedStackView.OnClickedProperty, "EngBtnClicked");

            // Japanese
            var lblJap = RenderLanguageTitle();
            lblJap.SetBinding(Label.TextProperty, "LanguageVM.Japanese");
            var ivJapBtn = RenderSelectedIcon();
            ivJapBtn.SetBinding(Image.SourceProperty, "CurrentLanguage", BindingMode.Default, new ImageDisplayConverter("LanguageSelection", Language.Japan));
            var japButton = new SelectedStackView
            {
                Orientation = StackOrientation.Horizontal,
                HeightRequest = 60
            };
            japButton.Children.Add(lblJap);
            japButton.Children.Add(ivJapBtn);
            japButton.SetBinding(SelectedStackView.OnClickedProperty, "JapBtnClicked");

            // Chinese
            var lblChn = RenderLanguageTitle();
            lblChn.SetBinding(Label.TextProperty, "LanguageVM.Chinese");
            var ivChnBtn = RenderSelectedIcon();
            ivChnBtn.SetBinding(Image.SourceProperty, "CurrentLanguage", BindingMode.Default, new ImageDisplayConverter("LanguageSelection", Language.Chinese));
           
            var chineseButton = new SelectedStackView
            {
                Orientation = StackOrientation.Horizontal,
                HeightRequest = 60
            };
            chineseButton.Children.Add(lblChn);
            chineseButton.Children.Add(ivChnBtn);
            chineseButton.SetBinding(SelectedStackView.OnClickedProperty, "ChinaBtnClicked");

            // Add the background
            var mainStackLayout = new StackLayout
            {
                Spacing = 0,
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.White
            };
            mainStackLayout.Children.Add(engButton);
            mainStackLayout.Children.Add(RenderSeparator(2));
            mainStackLayout.Children.Add(japButton);
            mainStackLayout.Children.Add(RenderSeparator(2));
            mainStackLayout.Children.Add(chineseButton);

            return mainStackLayout;
        }

        protected override void SubscribeToMessages()
        {
            base.SubscribeToMessages();
            // Subscribing with this page as the subscriber and the enum name as the key lets
            // UnsubscribeFromMessages drop exactly this handler. The two keys must stay identical,
            // or the handler stays registered.
            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.CloseLanguageSetting.ToString(),
                navigationMessage =>
            {
                Navigation.PopAsync();
            });
        }

        protected override void UnsubscribeFromMessages()
        {
            base.UnsubscribeFromMessages();
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.CloseLanguageSetting.ToString());
        }

        private Label RenderLanguageTitle()
        {
            return new Label
            {
                Style = (Style)Application.Current.Resources["LABEL_ROBOTO_REGULAR_16_44"],
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(13, 0, 13, 0)
            };
        }

        private View RenderSelectedIcon()
        {
            return new Image()
            {
                HeightRequest = 20,
                WidthRequest = 20,
                Margin = new Thickness(0, 0, 17, 0),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
        }
    }
}
