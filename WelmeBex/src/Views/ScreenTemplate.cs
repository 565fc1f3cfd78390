/*
 * Lays out a device page as a separator, a header row and a subclass-supplied body, built lazily
 * once and then cached. The header shows a device image with an overlaid connection badge, three
 * bound text lines and an edit button, plus an optional right-hand item from subclasses. Every
 * header element reads its values by binding to the view model set as BindingContext. While
 * subscribed, the page opens an input popup whenever an EditDeviceNickname message arrives.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Rg.Plugins.Popup.Extensions;
using WelmeBex.Models;
using WelmeBex.ViewModels;
using WelmeBex.Views.Base;
using WelmeBex.Utils;
using WelmeBex.Converter;
using WelmeBex.Views.Customs;

namespace WelmeBex.Views
{
    public abstract class ScreenTemplate : BaseContentPage
    {
        protected const int PADDING = 5;
        protected const int HEADER_HEIGTH = 83;
        protected const int MENU_ROW_HEIGHT = 86;
        protected const int BORDER_WIDTH = 2;
        protected const int MARGIN = 5;

        /// <summary>
        /// Holds the built page tree after the first read of PageContent.
        /// </summary>
        private View _pageView = null;
        protected Image deviceIcon;
        protected Image deviceConnection;
        protected Label headerTextSection1;
        protected Label headerTextSection2;
        protected Label headerTextSection3;
        private AbsoluteLayout iconContainer;



        /// <summary>
        /// Read by the constructor and again on each appearance. The BindingContext is whatever
        /// instance the override returns at that moment.
        /// </summary>
        public abstract TemplateViewModel ViewModel { get; }
        public abstract View ContentView { get; }

        /// <summary>
        /// ViewModel is an abstract property called from this base constructor, so an override runs
        /// before the derived class's constructor body and must not depend on state that
        /// constructor sets.
        /// </summary>
        public ScreenTemplate()
        {
            BindingContext = ViewModel;
        }

        protected override void SubscribeToMessages()
        {
            // Opens the popup whenever this message arrives. The message parameter is cast to
            // InputPopupViewModel, so any other payload type throws InvalidCastException.
            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.EditDeviceNickname.ToString(), (obj) =>
            {
                Navigation.PushPopupAsync(new InputPopupPage((InputPopupViewModel)obj.Parameter, eNavigationMessage.TopScreen), true);
            });

            base.SubscribeToMessages();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Reassigns the context after the base handling, so bindings re-resolve against the
            // current ViewModel value each time the page appears.
            BindingContext = ViewModel;
        }

        protected override void UnsubscribeFromMessages()
        {
            // The key must match the one used when subscribing, or the handler stays registered.
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.EditDeviceNickname.ToString());

            base.UnsubscribeFromMessages();
        }

        protected override View PageContent
        {
            get
            {
                // The tree is built only on the first read. Later reads return the same views, so
                // ContentView and the header are not rebuilt.
                if (_pageView == null)
                {
                    _pageView = InitializeComponent();
                }
                return _pageView;
            }
        }


        protected virtual View RenderHeaderView()
        {

            // iconContainer is assigned only here, and AddLoadingIcon depends on that.
            iconContainer = new AbsoluteLayout()
            {
                Margin = new Thickness(13, 8, 20, 8),
            };


            deviceIcon = new Image()
            {
                WidthRequest = 67,
                HeightRequest = 67,
                BackgroundColor = Color.White,
            };

            deviceIcon.SetBinding(Image.SourceProperty, "DeviceType", converter: new ImageDisplayConverter("DeviceType"));
            // Proportional bounds of 0,0,1,1 with all flags make the device image fill the whole
            // container.
            AbsoluteLayout.SetLayoutBounds(deviceIcon, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(deviceIcon, AbsoluteLayoutFlags.All);
            iconContainer.Children.Add(deviceIcon);
            AbsoluteLayout.SetLayoutBounds(iconContainer, new Rectangle(13, 8, 67, 67));


            // The badge is placed in absolute units at 45,45 with size 22. Its far edges land at
            // 45 + 22 = 67, matching the 67-unit device image, so it sits in that image's
            // bottom-right corner.
            deviceConnection = new Image()
            {
                HeightRequest = 22,
                WidthRequest = 22,
                Source = ImageSource.FromFile("ic_ble_connected.png"),
            };
            deviceConnection.SetBinding(VisualElement.IsVisibleProperty, "IsBluetoothConnectionVisible");
            // The source bound here through the converter replaces the fixed file set above once
            // the binding supplies a value.
            deviceConnection.SetBinding(Image.SourceProperty, "DeviceSelected.ConnectionState", converter: new ImageDisplayConverter("BluetoothConnection"));
            AbsoluteLayout.SetLayoutBounds(deviceConnection, new Rectangle(45, 45, 22, 22));
            AbsoluteLayout.SetLayoutFlags(deviceConnection, AbsoluteLayoutFlags.None);

            iconContainer.Children.Add(deviceConnection);

            var stackLayout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            headerTextSection1 = new Label()
            {
                Style = (Style)Application.Current.Resources["LABEL_ROBOTO_MEDIUM_20_44"],
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 0, 17, 0),
            };
            headerTextSection1.SetBinding(Label.TextProperty, "HeaderTextSection1");
            stackLayout.Children.Add(headerTextSection1);



            Button nickNameButton = new Button
            {
                WidthRequest = 20,
                HeightRequest = 20,
                Text = string.Empty,
                Image = (FileImageSource)ImageSource.FromFile("edit_icon.png"),
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent
            };

            nickNameButton.SetBinding(Button.CommandProperty, "EditNickNameClicked");
            // The edit button is shown only while IsBleConnected is true.
            nickNameButton.SetBinding(VisualElement.IsVisibleProperty, "IsBleConnected");

            stackLayout.Children.Add(nickNameButton);




            headerTextSection2 = new Label()
            {
                Style = (Style)Application.Current.Resources["LABEL_ROBOTO_REGULAR_16_88"],
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 20,
            };

            // The locally set 14-point size takes precedence over the font size in the applied
            // style. Tail truncation keeps long text on the 20-unit-high line.
            headerTextSection2.FontSize = 14;
            headerTextSection2.LineBreakMode = LineBreakMode.TailTruncation;
            headerTextSection2.SetBinding(Label.TextProperty, "HeaderTextSection2");

            headerTextSection3 = new Label()
            {
                Style = (Style)Application.Current.Resources["LABEL_ROBOTO_REGULAR_12_44"],
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 20,
                Margin = new Thickness(0, 5, 0, 0),
            };

            headerTextSection3.SetBinding(Label.TextProperty, "HeaderTextSection3");

            // The right-hand column stacks three rows: the title with its edit button, then the
            // second and third text lines.
            var stackLayout2 = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Children = {
                    stackLayout,
                    headerTextSection2,
                    headerTextSection3,
                },
                Margin = new Thickness(0, 8, 0, 8),
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            // HEADER_HEIGTH sets both the fixed height and the minimum width of the header row.
            StackLayout dynamicHeader = new StackLayout()
            {
                HeightRequest = HEADER_HEIGTH,
                MinimumWidthRequest = HEADER_HEIGTH,
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.FromHex("#F2F2F2"),
                Children =
                {
                    iconContainer,
                    stackLayout2,
                },
            };

            var rightView = ViewRenderRightHeaderItem();

            // The right-hand item is appended after the text column only when an override returns
            // a view.
            if (rightView != null) dynamicHeader.Children.Add(rightView);
            return dynamicHeader;
        }

        /// <summary>
        /// Returning null by default means the header has no right-hand item.
        /// </summary>
        protected virtual View ViewRenderRightHeaderItem()
        {
            return null;
        }
        /// <summary>
        /// Adds a spinner to iconContainer, so it can only run after RenderHeaderView has built the
        /// header. Called earlier, iconContainer is null and Add throws.
        /// </summary>
        public void AddLoadingIcon()
        {
            LoadingView loadingIcon = new LoadingView()
            {
                HeightRequest = 22,
                WidthRequest = 22
            };

            // On iOS, the spinner is rotated and its visibility goes through a converter given the
            // icon itself. Other platforms bind IsConnecting directly.
            if (Utils.Utils.IsIOS)
            {
                Utils.Utils.RotateElement(loadingIcon);
                loadingIcon.SetBinding(VisualElement.IsVisibleProperty, "DeviceSelected.IsConnecting", converter: new LoadingDisplayConverter(loadingIcon));
            }
            else
            {
                loadingIcon.SetBinding(VisualElement.IsVisibleProperty, "DeviceSelected.IsConnecting");
            }

            // Uses the same bounds as the connection badge. Because it is added later, it draws on
            // top of that badge.
            AbsoluteLayout.SetLayoutBounds(loadingIcon, new Rectangle(45, 45, 22, 22));
            AbsoluteLayout.SetLayoutFlags(loadingIcon, AbsoluteLayoutFlags.None);
            iconContainer.Children.Add(loadingIcon);
        }

        /// <summary>
        /// Builds the page top to bottom: RenderSeparator called with BORDER_WIDTH, then the
        /// header, then ContentView if it is not null. PageContent caches the result, so this
        /// normally runs once per page.
        /// </summary>
        protected virtual View InitializeComponent()
        {
            var dynamicHeader = RenderHeaderView();
            var main = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                BackgroundColor = Color.White,
                Children =
                {
                    RenderSeparator(BORDER_WIDTH),
                    dynamicHeader
                }
            };

            var contentView = ContentView;
            if (contentView != null)
                main.Children.Add(contentView);

            return main;
        }

    }
}
