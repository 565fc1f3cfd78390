/*
 * Builds a distributor lookup page with a header, a country dropdown and a list of distributor
 * names, plus loading and no-data panels that are shown or hidden by view-model flags. The
 * constructor passes the locale and contact fields to a DistributorListModel that is created on
 * first use; the layout is built once, on the first read of PageContent. The model talks back
 * through MessagingCenter keys that close the page, open retry dialogs for a failed download or
 * invalid data, or set the dropdown's selected index. Both retry dialogs call back into the same
 * _model to set its status and reload.
 */
using WelmeBex.Views.Base;
using Xamarin.Forms;
using WelmeBex.ViewModels;
using WelmeBex.Views.Customs;
using Rg.Plugins.Popup.Extensions;
using WelmeBex.ViewModels.Base;
using WelmeBex.Localize.Resource;

namespace WelmeBex.Views
{
    public class DistributorListScreen : BaseContentPage
    {
        /// <summary>
        /// Cached view tree, so every read of PageContent returns the same instance.
        /// </summary>
        private View _content;

        /// <summary>
        /// Held in a field because the SetDropdownMenu handler has to reach the dropdown after the
        /// layout exists.
        /// </summary>
        private DropDownMenuView _contries;
        private DistributorListModel _model;
        /// <summary>
        /// Reading ContentViewModel here creates _model, so SetData fills the same instance that
        /// the dialogs later use.
        /// </summary>
        public DistributorListScreen(string locale, string phone, string phoneLong, string name, string email)
        {
            (ContentViewModel as DistributorListModel).SetData(locale, phone, phoneLong, name, email);
        }
        protected override View PageContent
        {
            get
            {
                if (_content == null)
                {
                    _content = CreateDistributorSettingView();
                }
                return _content;
            }
        }

        protected override ScreenViewModel ContentViewModel
        {
            get
            {
                if (_model == null)
                {
                    _model = new DistributorListModel();
                }
                return _model;
            }

        }

        /// <summary>
        /// The binding paths (Countries, CountrySelected, Distributors, DistributorSelected, the
        /// Show flags and the LanguageVM texts) name properties looked up on the page's binding
        /// context; a misspelled path fails silently and leaves the view empty.
        /// </summary>
        public View CreateDistributorSettingView()
        {
            Label lblDistributorInfo = new Label
            {
                Style = (Style)Application.Current.Resources["LABEL_ROBOTO_MEDIUM_12_88"],
                Margin = new Thickness(13, 15, 0, 15)
            };
            lblDistributorInfo.SetBinding(Label.TextProperty, new Binding("LanguageVM.DistributorInformation"));
            Label lblCountries = RenderDistributorTitle();
            lblCountries.SetBinding(Label.TextProperty, new Binding("LanguageVM.CountriesAndRegions"));

            // Created through the helper so its height and margins match the list below it.
            _contries = RenderDropDownMenu();
            _contries.SetBinding(DropDownMenuView.ItemsSourceProperty, new Binding("Countries"));
            // Binds the dropdown's selection hook to CountrySelected, so choosing a country is
            // handled there and not in this page.
            _contries.SetBinding(DropDownMenuView.ItemSelecetedEventProperty, new Binding("CountrySelected"));
            Label lblStateDistributor = RenderDistributorTitle();
            lblStateDistributor.SetBinding(Label.TextProperty, new Binding("LanguageVM.Name"));

            // RecycleElement reuses row cells while scrolling, so anything that changes per row,
            // such as the text and the selected colour, must come from template bindings and not
            // from one-time assignments.
            ExtendedListView lvItemDistributor = new ExtendedListView(ListViewCachingStrategy.RecycleElement)
            {
                RowHeight = 50,
                BackgroundColor = Color.FromHex("#ffffff"),
                Margin = new Thickness(13, 0, 13, 0),
                SeparatorVisibility = SeparatorVisibility.None,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            lvItemDistributor.ItemTemplate = new DataTemplate(() =>
            {
                //creating label for column 'Name
                Label lblItemDistributor = new Label
                {
                    Margin = new Thickness(9, 0, 0, 0),
                    BackgroundColor = Color.White,
                    Style = ((Style)Application.Current.Resources["LABEL_ROBOTO_REGULAR_16_44"]),
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                lblItemDistributor.SetBinding(Label.TextProperty, "Name");
                // The "Distributor" converter turns the Selected flag into a background colour.
                lblItemDistributor.SetBinding(Label.BackgroundColorProperty, "Selected", Xamarin.Forms.BindingMode.Default, new Converter.ColorDisplayConverter("Distributor"));

                // Sitting 1 unit inside the grey outer stack, this inner stack leaves a thin grey
                // frame around each row; Device.OnPlatform gives a top margin of 2 on iOS and 1 on
                // Android and Windows Phone.
                StackLayout innerBorderLblItem = new StackLayout
                {
                    Margin = new Thickness(1, Device.OnPlatform(2, 1, 1), 1, 1),
                    BackgroundColor = Color.White,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Spacing = 0
                };
                // The same converter is bound here as well, so the whole inner area shows the
                // selection and not only the label behind the text.
                innerBorderLblItem.SetBinding(StackLayout.BackgroundColorProperty, "Selected", Xamarin.Forms.BindingMode.Default, new Converter.ColorDisplayConverter("Distributor"));
                innerBorderLblItem.Children.Add(lblItemDistributor);

                StackLayout BorderLblItem = new StackLayout
                {
                    BackgroundColor = Color.FromHex("#D6D6D6"),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Spacing = 0
                };
                BorderLblItem.Children.Add(innerBorderLblItem);

                ViewCell viewcell = new ViewCell { View = BorderLblItem };
                return viewcell;
            }); //end of items template
            lvItemDistributor.SetBinding(ExtendedListView.ItemsSourceProperty, "Distributors");
            // Row taps go to the DistributorSelected command on the binding context.
            lvItemDistributor.SetBinding(ExtendedListView.ItemClickedProperty, new Binding("DistributorSelected"));
            StackLayout stkDistributorSetting = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Children =
                        {
                            lblDistributorInfo,
                            RenderSeparator(1),
                            lblCountries,
                            _contries,
                            lblStateDistributor,
                            lvItemDistributor
                        }
            };
            // Hidden while the model reports no data to show.
            stkDistributorSetting.SetBinding(VisualElement.IsVisibleProperty, "ShowData");

            LoadingView loading = new LoadingView
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            StackLayout stkLoading = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { loading }
            };
            // Shows the spinner panel while ShowLoading is true.
            stkLoading.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowLoading"));

            Label lblMessageNoData = new Label
            {
                Style = (Style)Application.Current.Resources["LABEL_ROBOTO_MEDIUM_16_44"],
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
            };
            lblMessageNoData.SetBinding(Label.TextProperty, new Binding("LanguageVM.NoData"));

            StackLayout stkMessageNoData = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { lblMessageNoData }
            };
            stkMessageNoData.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowMessageNoData"));

            // Stacks the three panels; the model's flags decide which are visible, and hidden
            // children take no space, so the visible one fills the page.
            StackLayout stkContent = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Children = { stkDistributorSetting, stkMessageNoData, stkLoading }
            };

            return stkContent;

        }

        private DropDownMenuView RenderDropDownMenu()
        {
            return new DropDownMenuView()
            {
                HeightRequest = 50,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(13, 0, 13, 0),
            };
        }

        private Label RenderDistributorTitle()
        {
            return new Label
            {
                Style = (Style)Application.Current.Resources["LABEL_ROBOTO_REGULAR_14_44"],
                Margin = new Thickness(13, 10, 0, 10)
            };
        }

        /// <summary>
        /// Each handler is keyed by an enum name turned into a string; UnsubscribeFromMessages
        /// removes the same four keys, so both lists must change together.
        /// </summary>
        protected override void SubscribeToMessages()
        {
            base.SubscribeToMessages();

            // Receiving CloseDistributorPopup pops this page.
            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.CloseDistributorPopup.ToString(), obj =>
            {
                Finish();
            });
            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.CannotDownloadFile.ToString(), obj =>
            {
                ShowDownloadFailDialog();
            });

            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.DataInvalid.ToString(), obj =>
            {
                ShowDataInvalidDialog();
            });
            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.SetDropdownMenu.ToString(), obj =>
            {

                // A null parameter is ignored. Any other value is unboxed to int, so a non-int
                // payload throws; the handler also expects PageContent to have been built already,
                // because that is what sets _contries.
                if (obj.Parameter != null)
                {
                    _contries.SetItemSelection((int)obj.Parameter);
                }

            });
        }

        /// <summary>
        /// Callers pass the message resource as the title and null as the message. Because this is
        /// async void, callers go on without waiting for the popup.
        /// </summary>
        private async void ShowDialog(string title, string message, string ok, string cancel, Command cmOk, Command cmCancel)
        {
            var confirm = new BaseConfirmViewModel("icon_error.png", title, message, ok, cancel, cmOk, cmCancel);
            await Navigation.PushPopupAsync(new ConfirmPopupPage(confirm), true);
        }

        /// <summary>
        /// Yes retries only when IsEventValid returns true: it sets the status to true, then
        /// reloads. No only sets the status to false.
        /// </summary>
        private async void ShowDownloadFailDialog()
        {
            ShowDialog(AppResources.DISTRIBUTOR_DOWNLOAD_FAIL_MESSAGE, null, AppResources.YES, AppResources.NO, new Command((obj) =>
            {
                if (_model.IsEventValid())
                {
                    _model.SetStatus(true);
                    _model.LoadDistributorInformation();
                }
            }), new Command((obj) =>
            {
                _model.SetStatus(false);
            }));
        }

        /// <summary>
        /// Unlike the download-failure dialog, Yes here reloads without checking IsEventValid
        /// first.
        /// </summary>
        private async void ShowDataInvalidDialog()
        {
            ShowDialog(AppResources.DISTRIBUTOR_DATA_INVALID_MESSAGE, null, AppResources.YES, AppResources.NO, new Command((obj) =>
            {
                _model.SetStatus(true);
                _model.LoadDistributorInformation();
            }), new Command((obj) =>
            {
                _model.SetStatus(false);
            }));
        }

        /// <summary>
        /// Calls the base first, then removes this page's four subscriptions so that later messages
        /// no longer reach it.
        /// </summary>
        protected override void UnsubscribeFromMessages()
        {
            base.UnsubscribeFromMessages();

            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.CloseDistributorPopup.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.CannotDownloadFile.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.DataInvalid.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.SetDropdownMenu.ToString());
        }
        /// <summary>
        /// Removes this page from the navigation stack; nothing waits on this call because it is
        /// async void.
        /// </summary>
        private async void Finish()
        {
            await Navigation.PopAsync();
        }
    }
}
