/*
 * Drives the create-heating-condition screen. It builds a header with a device icon, a Bluetooth
 * badge and a bound title, and shows a main area taken from a lazily created Pattern1 whose
 * description and menu list are bound to view model properties. Navigation messages are mapped to
 * actions: pushing selection screens, showing popups, or closing the page. _heatingConditionPopup
 * holds the one optimization popup at a time, so a new step replaces the old one and closing
 * removes it before the page is popped. SubscribeToMessages and UnsubscribeFromMessages work on
 * the same five message keys.
 */
using WelmeBex.Converter;
using WelmeBex.Models;
using WelmeBex.ViewModels;
using WelmeBex.Views.Customs;
using Rg.Plugins.Popup.Extensions;
using System;
using Xamarin.Forms;
namespace WelmeBex.Views
{
    public class CreateHeatingConditionScreen : BaseScreen
    {
        /// <summary>
        /// Created on the first read of Pattern; the constructor's bindings go through this field
        /// directly rather than through the getter.
        /// </summary>
        private Pattern1 _pattern1;
        /// <summary>
        /// Created on the first read of ViewModel. The same instance is passed to each optimization
        /// popup, so the popup and the screen share its state.
        /// </summary>
        private CreateHeatingConditionViewModel _viewModel;
        /// <summary>
        /// The optimization popup currently shown, or null. OpenOptimizationPopup replaces it and
        /// CloseThis removes it.
        /// </summary>
        private CreateHeatingConditionPopupPage _heatingConditionPopup;
        private NickNamePopupPage _nickNamePopupPage;

        /// <summary>
        /// Wires the pattern's controls: it hides the second text section, binds the first to
        /// Description, and binds the list's items, item-click handler and row height to view model
        /// properties.
        /// </summary>
        public CreateHeatingConditionScreen()
        {
            _pattern1.textSection2.IsVisible = false;
            _pattern1.textSection1.SetBinding(Label.TextProperty, "Description");
            _pattern1.listMenuItem.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "MenuItems");
            _pattern1.listMenuItem.SetBinding(ExtendedListView.ItemClickedProperty, "ItemClicked");
            _pattern1.listMenuItem.SetBinding(ListView.RowHeightProperty, "ListRowHeight");
        }

        /// <summary>
        /// Creates the Pattern1 once and returns that same instance afterwards; MainContent reads
        /// PatternView through here.
        /// </summary>
        public Pattern Pattern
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

        /// <summary>
        /// Lays out a 67×67 icon box at (13, 8) with a 22×22 badge inside it, and a title row
        /// starting at x = 100, all within a fixed-height grey header.
        /// </summary>
        protected override View RenderHeaderView()
        {
            var iconContainer = new AbsoluteLayout
            {
                BackgroundColor = Color.Yellow
            };

            deviceIcon = new Image
            {
                WidthRequest = 67,
                HeightRequest = 67
            };
            deviceIcon.BackgroundColor = Color.White;
            deviceIcon.SetBinding(Image.SourceProperty, "DeviceType", converter: new ImageDisplayConverter("DeviceType"));
            // Bounds (0, 0, 1, 1) with the All flag make the icon fill its container
            // proportionally, whatever size the container is given.
            AbsoluteLayout.SetLayoutBounds(deviceIcon, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(deviceIcon, AbsoluteLayoutFlags.All);
            iconContainer.Children.Add(deviceIcon);
            AbsoluteLayout.SetLayoutBounds(iconContainer, new Rectangle(13, 8, 67, 67));

            deviceConnection = new Image
            {
                HeightRequest = 22,
                WidthRequest = 22,
                Source = ImageSource.FromFile("ic_ble_connected.png")
            };

            deviceConnection.SetBinding(VisualElement.IsVisibleProperty, "IsBluetoothConnectionVisible");
            // Flags None make these absolute units: the badge runs from 45 to 45 + 22 = 67, which
            // puts it in the bottom-right corner of the 67-unit icon.
            AbsoluteLayout.SetLayoutBounds(deviceConnection, new Rectangle(45, 45, 22, 22));
            AbsoluteLayout.SetLayoutFlags(deviceConnection, AbsoluteLayoutFlags.None);
            iconContainer.Children.Add(deviceConnection);

            var stackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
            };
            // Only Y is proportional, so 0.5 centres the 24-high row vertically, while x = 100 and
            // the width ScreenSize[0] - 100 stretch it from there to the screen edge.
            AbsoluteLayout.SetLayoutBounds(stackLayout,
                new Rectangle(100, 0.5, ScreenSize[0] - 100, 24));
            AbsoluteLayout.SetLayoutFlags(stackLayout, AbsoluteLayoutFlags.YProportional);

            headerTextSection1 = new Label
            {
                TextColor = Color.FromHex("#444444"),
                FontFamily = "Roboto",
                FontSize = 18,
                FontAttributes = FontAttributes.Bold
            };

            headerTextSection1.SetBinding(Label.TextProperty, "HeaderTextSection1");
            headerTextSection1.HorizontalOptions = LayoutOptions.Start;
            headerTextSection1.VerticalOptions = LayoutOptions.Center;
            headerTextSection1.Margin = new Thickness(0, 0, 17, 0);
            stackLayout.Children.Add(headerTextSection1);

            var view = new AbsoluteLayout
            {
                HeightRequest = HEADER_HEIGTH,
                BackgroundColor = Color.FromHex("#F2F2F2")
            };
            view.Children.Add(iconContainer);
            view.Children.Add(stackLayout);

            return view;
        }

        public override View GetBottomView()
        {
            // Dummy.
            return new StackLayout();
        }

        /// <summary>
        /// Each read wraps the cached PatternView in a new ExtendedContentView; the pattern itself
        /// is not rebuilt.
        /// </summary>
        public override ExtendedContentView MainContent
        {
            get
            {
                return new ExtendedContentView {
                    Content = this.Pattern.PatternView
                };
            }
        }

        public override TemplateViewModel ViewModel
        {
            get
            {
                if (_viewModel == null)
                {
                    _viewModel = new CreateHeatingConditionViewModel();
                }

                return _viewModel;
            }
        }

        /// <summary>
        /// Each handler casts Parameter to the type its action needs: an int step, a HeatConditions
        /// or a HeatingConditionItem. A sender passing another type makes the cast throw.
        /// </summary>
        protected override void SubscribeToMessages()
        {
            base.SubscribeToMessages();

            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowCreateHeatingCondtionPopup.ToString(), (navigationMessage) =>
            {
                OpenOptimizationPopup ((int)navigationMessage.Parameter);
            });

            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowSelectDevice.ToString(), (navigationMessage) =>
            {
                OpenSelectDevice((HeatConditions)navigationMessage.Parameter);
            });

            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowSelectEditHeatCondition.ToString(), (navigationMessage) =>
            {
                OpenSelectEditHeatingCondition();
            });

            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.CloseCreateHeatingCondtion.ToString(), (navigationMessage) =>
            {
                CloseThis();
            });

            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowCreateHeatingConditionDialog.ToString(), (obj) =>
            {
                ShowCreatHeatingConditionPopup((HeatingConditionItem)obj.Parameter);
            });
        }

        /// <summary>
        /// The CreatHeatingConditionPopupPage pushed here is not stored in _heatingConditionPopup,
        /// so CloseThis does not remove it.
        /// </summary>
        private async void ShowCreatHeatingConditionPopup (HeatingConditionItem model)
        {
            await Navigation.PushPopupAsync (new CreatHeatingConditionPopupPage (model));
        }

        /// <summary>
        /// The tracked popup is removed before the page is popped; this method does not reset the
        /// field.
        /// </summary>
        private async void CloseThis()
        {
            if (_heatingConditionPopup != null)
            {
                await Navigation.RemovePopupPageAsync(_heatingConditionPopup);
            }
            await Navigation.PopAsync();
        }

        private async void OpenSelectEditHeatingCondition()
        {
            // Opens SelectEditHeatConditionScreen with the arguments false, null and false.
            await Navigation.PushAsync(new SelectEditHeatConditionScreen (false, null, false));
        }

        private async void OpenSelectDevice(HeatConditions item)
        {
            await Navigation.PushAsync (new SelectDeviceScreen (item));
        }

        /// <summary>
        /// Keys must match those in SubscribeToMessages exactly, or the handlers stay registered
        /// under this page.
        /// </summary>
        protected override void UnsubscribeFromMessages()
        {
            base.UnsubscribeFromMessages();

            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowCreateHeatingCondtionPopup.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowSelectDevice.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowSelectEditHeatCondition.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.CloseCreateHeatingCondtion.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowCreateHeatingConditionDialog.ToString());
        }

        /// <summary>
        /// Runs only when Navigation is available. An open popup is removed and cleared first, so
        /// at most one optimization popup is tracked at a time.
        /// </summary>
        private async void OpenOptimizationPopup (int step)
        {
            if (Navigation != null)
            {
                if (_heatingConditionPopup != null)
                {
                    await Navigation.RemovePopupPageAsync(_heatingConditionPopup);
                    _heatingConditionPopup = null;
                }

                // Passes the _viewModel field directly, not the ViewModel getter, so the popup
                // receives whatever instance the field holds at this moment.
                _heatingConditionPopup = new CreateHeatingConditionPopupPage(step, _viewModel);

                await Navigation.PushPopupAsync(_heatingConditionPopup);
            }
        }
    }
}
