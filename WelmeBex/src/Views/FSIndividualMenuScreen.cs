/*
 * Builds a Xamarin.Forms page for one FsItemModel device, with a status section (battery level,
 * paired tool counts), an info section (arc and total counters, maintenance dates) and lock and
 * log buttons. Every widget gets its data through string binding paths resolved against
 * FSIndividualMenuViewModel, which the constructor creates and seeds with the item. ContentView
 * builds the tree once, wrapping a loading spinner and a hidden main container whose two sections
 * are queued onto the main thread. On iOS, visibility is switched by a DidLoadContent callback
 * that OnAppearing installs and OnDisappearing clears; elsewhere the bindings alone drive it.
 * MessagingCenter messages open the popups and push the lock and log screens.
 */
using WelmeBex.Localize;
using WelmeBex.ViewModels;
using WelmeBex.ViewModels.Base;
using WelmeBex.Views.Customs;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using ImageButton = WelmeBex.Views.Customs.ImageButton;

namespace WelmeBex.Views
{
    /// <summary>
    /// Sizes are derived from ScreenSize, where index 0 is used for width and index 1 for height,
    /// so the layout adapts to small and large screens.
    /// </summary>
    public class FSIndividualMenuScreen : ScreenTemplate
    {
        #region Variables & Properties
        /// <summary>
        /// Created lazily by the ViewModel getter; the constructor calls that getter, so this field
        /// is set before any other member reads it.
        /// </summary>
        FSIndividualMenuViewModel _viewModel;
        /// <summary>
        /// Cached page content, so the view tree is built only on the first ContentView read.
        /// </summary>
        View _content;
        /// <summary>
        /// Kept as fields so the iOS DidLoadContent callback can toggle these three sections after
        /// they are built.
        /// </summary>
        StackLayout loadingView;
        StackLayout statusContainer;
        StackLayout infoContainer;
        /// <summary>
        /// Horizontal gap used for margins and for the cell width formula: 13 when the width is at
        /// least 350, otherwise 5.
        /// </summary>
        int _horizontalPadding
        {
            get
            {
                if (ScreenSize[0] >= 350)
                {
                    // iPhone Plus
                    return 13;
                }
                else
                {
                    // Normal devices
                    return 5;
                }
            }
        }

        /// <summary>
        /// Vertical margin around section titles and maintenance rows: 10 on screens at least 640
        /// tall, otherwise 5.
        /// </summary>
        int _sessionVerticalMargin
        {
            get
            {
                if (ScreenSize[1] >= 640)
                {
                    return 10;
                }
                else
                {
                    return 5;
                }
            }
        }

        /// <summary>
        /// Vertical margin inside item cells; it also feeds _cellHeight.
        /// </summary>
        int _itemVerticalMargin
        {
            get
            {
                if (ScreenSize[1] >= 640)
                {
                    return 5;
                }
                else
                {
                    return 2;
                }
            }
        }

        /// <summary>
        /// Returns 10 on screens at least 640 tall and 5 otherwise.
        /// </summary>
        int _cellSpacing
        {
            get
            {
                if (ScreenSize[1] >= 640)
                {
                    return 10;
                }
                else
                {
                    return 5;
                }
            }
        }

        /// <summary>
        /// Cell height grows with the item margin: 55 + 2 × 5 = 65 on tall screens, 55 + 2 × 2 = 59
        /// on short ones.
        /// </summary>
        int _cellHeight
        {
            get
            {
                return 55 + 2 * _itemVerticalMargin;
            }
        }

        /// <summary>
        /// Two cells share the row with three paddings around them, using integer division: width
        /// 375 gives (375 − 39) / 2 = 168, and width 320 gives (320 − 15) / 2 = 152.
        /// </summary>
        int _cellWidth
        {
            get
            {
                return (ScreenSize[0] - _horizontalPadding * 3) / 2;
            }
        }

        /// <summary>
        /// Fixed at 20 whatever the screen size.
        /// </summary>
        int _menuItemHeight
        {
            get
            {
                return 20;
            }
        }
        /// <summary>
        /// Builds the refresh button shown at the right of the header, active only while the device
        /// is connected over Bluetooth.
        /// </summary>
        protected override View ViewRenderRightHeaderItem()
        {
            ImageButton img = new ImageButton
            {
                Source = ImageSource.FromFile("ic_refresh_off.png"),
                Aspect = Aspect.AspectFit,
                WidthRequest = 25,
                Margin = 0
            };
            // The icon is picked by the ImageDisplayConverter keyed "EnableRefreshRS" from the
            // IsBleConnected value, so it changes with the connection state.
            img.SetBinding(Image.SourceProperty, "IsBleConnected", BindingMode.OneWay, new Converter.ImageDisplayConverter("EnableRefreshRS"));
            img.SetBinding(ImageButton.IsEnabledProperty, "IsBleConnected");
            // Both the image and its wrapping container bind their click to RefreshCommandClick,
            // so a tap on the image or on the margin around it reaches the same view model member.
            img.SetBinding(ImageButton.OnClickedProperty, "RefreshCommandClick");
            img.VerticalOptions = LayoutOptions.CenterAndExpand;
            img.HorizontalOptions = LayoutOptions.Center;
            // The 13-unit margin enlarges the tap area of the small 25-wide icon.
            SelectedStackView container = new SelectedStackView
            {
                Style = (Style)Application.Current.Resources["STACK_LAYOUT_STYLE"],
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = 13,
                BackgroundColor = Color.Transparent
            };
            // On iOS the container gets a fixed width of 30; on other platforms its width comes
            // from its content and options.
            if (Utils.Utils.IsIOS)
            {
                container.WidthRequest = 30;
            }

            container.SetBinding(SelectedStackView.OnClickedProperty, "RefreshCommandClick");
            container.Children.Add(img);
            return container;
        }
        #endregion
        #region Constructor
        /// <summary>
        /// Reading ViewModel here creates the view model, so the item is in place before
        /// ContentView or any binding reads it.
        /// </summary>
        public FSIndividualMenuScreen(FsItemModel item)
        {            
            (this.ViewModel as FSIndividualMenuViewModel).SetRsItemModel(item);           
            // Adds the base template's loading indicator once the view model has its item.
            this.AddLoadingIcon();
        }
        #endregion
        #region Method
        /// <summary>
        /// Builds the content once and caches it in _content.
        /// </summary>
        public override View ContentView
        {
            get
            {
                if (_content == null)
                {
                    // InitContent contains no await, so its task is already complete when it
                    // returns and .Result hands back the view without waiting.
                    _content = InitContent().Result;
                }
                return _content;
            }
        }

        /// <summary>
        /// Lazily creates the single FSIndividualMenuViewModel this page uses for its whole
        /// lifetime.
        /// </summary>
        public override TemplateViewModel ViewModel
        {
            get
            {
                if (_viewModel == null)
                {
                    _viewModel = new FSIndividualMenuViewModel();
                }
                return _viewModel;
            }
        }
        /// <summary>
        /// Lets the view model drop its own subscriptions once the page leaves the navigation
        /// stack; _viewModel is non-null here because the constructor already created it.
        /// </summary>
        public override void PageRemoved()
        {
            base.PageRemoved();
            _viewModel.UnSubscribe();
        }
        /// <summary>
        /// Stacks the loading spinner above the main container; at any time the view model's
        /// IsShowLoadingView and IsShowContentView choose which of the two is visible.
        /// </summary>
        async Task<View> InitContent()
        {
            // Loading View
            var loadingViewContent = new LoadingView()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            // Only on iOS is the spinner's rotation bound to the loading flag; on other platforms
            // LoadingView runs with its own default.
            if (Utils.Utils.IsIOS)
            {
                loadingViewContent.SetBinding(LoadingView.ExecuteRotationProperty, "IsShowLoadingView");
            }

            loadingView = new StackLayout()
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Children = { loadingViewContent }
            };
      
            loadingView.SetBinding(StackLayout.IsVisibleProperty, "IsShowLoadingView");
            // iOS starts with the spinner shown; the DidLoadContent callback installed in
            // OnAppearing later hides it.
            if (Device.RuntimePlatform.Equals("iOS"))
            {
                loadingView.IsVisible = true;
            }

            // Starts hidden until IsShowContentView turns true.
            var mainContainer = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                IsVisible = false
            };
            mainContainer.SetBinding(StackLayout.IsVisibleProperty, "IsShowContentView");

            //Status View
            RenderStatusView(mainContainer);

            //Info View
            RenderInfoView(mainContainer);

            var finalContainer = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                Children =
                {
                    loadingView,
                    mainContainer
                },
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            return finalContainer;
        }

        
        /// <summary>
        /// Builds the status section: a title, then one row holding the battery cell and the paired
        /// tool cell, each half the screen wide.
        /// </summary>
        void RenderStatusView(StackLayout container)
        {
            Task.Delay(500);
            statusContainer = new StackLayout()
            {
                Style = (Style)Application.Current.Resources["STACK_LAYOUT_STYLE"],
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.White,
                IsVisible = false
            };
            // The entire status section is shown only while the device is connected over
            // Bluetooth.
            statusContainer.SetBinding(StackLayout.IsVisibleProperty, "IsBleConnected");

            //Render Status
            var statusLb = new Label
            {
                Style = (Style)Application.Current.Resources["LABEL_ROBOTO_MEDIUM_16_44"],
                HeightRequest = 20,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(_horizontalPadding, _sessionVerticalMargin, _horizontalPadding, _sessionVerticalMargin)
            };
            statusLb.SetBinding(Label.TextProperty, "LanguageVM.Status");
            statusContainer.Children.Add(statusLb);

            var subStatusContainer = new StackLayout()
            {
                Style = (Style)Application.Current.Resources["STACK_LAYOUT_STYLE"],
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 0, 0, 0)
            };

            //Render battery
            var batteryIcon = new FlashingImage
            {
                Source = ImageSource.FromFile("icon_battery.png"),
                Aspect = Aspect.AspectFit,
                HeightRequest = 30,
                Margin = new Thickness(_horizontalPadding, 0, _horizontalPadding, 0)
            };
            // NotifyBatteryWarning drives three effects at once: the icon flashes, the level bar
            // flashes, and the bar colour switches through the "BatteryWarning" colour converter.
            batteryIcon.SetBinding(FlashingImage.ExecuteFlashingProperty, "NotifyBatteryWarning");

            // The bar width leaves room for the icon and label: 168 − 80 − 26 = 62 on a 375-wide
            // screen, and 152 − 80 − 10 = 62 on a 320-wide one.
            int labelWidthReduce = 40;
            int levelBarWidth = _cellWidth - labelWidthReduce * 2 - 2 * _horizontalPadding;
            // Fixed at 4 here, filled right to left in green, with its level taken from
            // BatteryLevel.
            var levelBar = new LevelBar(4, Color.FromHex("#2ECC71"), levelBarWidth, LevelBarOrder.RightToLeft)
            {
                HeightRequest = 20,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(_horizontalPadding, 0, _horizontalPadding, 0)
            };
            
            levelBar.OnInterceptTouchEvent = true;
            levelBar.SetBinding(LevelBar.LevelValueProperty, "BatteryLevel");
            levelBar.SetBinding(LevelBar.ExecuteFlashingProperty, "NotifyBatteryWarning");
            // Disabled and set to intercept touches, so the bar only displays the level; taps fall
            // through to the cell's BatteryAreaClick binding.
            levelBar.IsEnabled = false;
            levelBar.SetBinding(LevelBar.ItemColorProperty, "NotifyBatteryWarning", BindingMode.OneWay, new Converter.ColorDisplayConverter("BatteryWarning"));

            var batteryLabel = RenderRegularLabel<Label>("BatteryDisplay");
            batteryLabel.HorizontalTextAlignment = TextAlignment.Center;
            batteryLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
            // RenderRegularLabel already bound this path; this call rebinds the Text property to
            // that same path.
            batteryLabel.SetBinding(Label.TextProperty, "BatteryDisplay");

            //Container            
            var batteryContainer = RenderItemCell(SettingItemViewType.Views, //View
                "LanguageVM.Battery",
                string.Empty,
                string.Empty,
                "BatteryAreaClick",
                customViews: new View[] { batteryIcon, levelBar, batteryLabel });
            // Replaces the _cellWidth that RenderItemCell set, so the cell takes exactly half of
            // the screen.
            batteryContainer.WidthRequest = ScreenSize[0] / 2;
            batteryContainer.BackgroundColor = Color.Transparent;
            subStatusContainer.Children.Add(batteryContainer);

            //Render Paired
            var rsOne = new Image
            {
                Source = ImageSource.FromFile("icon_machine_rs.png"),
                Aspect = Aspect.AspectFit,
                HeightRequest = 34,
                WidthRequest = 68
            };
            var rsCountLbOne = new Image
            {
                Aspect = Aspect.AspectFit,
                HeightRequest = 14,
                WidthRequest = 14
            };
            //Count RS
            rsCountLbOne.SetBinding(Image.SourceProperty, "RsPairedCount", BindingMode.OneWay, new Converter.ImageDisplayConverter("PairedCount"));
            var rsPairedCountOne = RenderRegularLabel<Label>("RsPairedCount");
            rsPairedCountOne.SetBinding(Label.TextProperty, "RsPairedCount");
            rsPairedCountOne.WidthRequest = 14;
            rsPairedCountOne.HeightRequest = 14;
            rsPairedCountOne.VerticalTextAlignment = TextAlignment.Center;
            rsPairedCountOne.HorizontalTextAlignment = TextAlignment.Center;
            rsPairedCountOne.TextColor = Color.White;
            //Container
            var containerOne = new AbsoluteLayout
            {
                HeightRequest = 38,
                WidthRequest = 72,
                BackgroundColor = Color.Red,
                Margin = new Thickness(_horizontalPadding, 0, 0, 0)
            };
            AbsoluteLayout.SetLayoutBounds(rsOne, new Rectangle(0, 4, 68, 34));
            containerOne.Children.Add(rsOne);
            // The label sits one unit above the badge image, both 14 square, so the text lies on
            // the badge.
            AbsoluteLayout.SetLayoutBounds(rsCountLbOne, new Rectangle(54, 1, 14, 14));
            containerOne.Children.Add(rsCountLbOne);
            AbsoluteLayout.SetLayoutBounds(rsPairedCountOne, new Rectangle(54, 0, 14, 14));
            containerOne.Children.Add(rsPairedCountOne);

            // The CT badge mirrors the RS badge above, bound to CtPairedCount.
            var ctIcon = new Image
            {
                Source = ImageSource.FromFile("icon_machine_ct.png"),
                Aspect = Aspect.AspectFit,
                HeightRequest = 34,
                WidthRequest = 68
            };
            var ctCountLb = new Image
            {
                Aspect = Aspect.AspectFit,
                HeightRequest = 14,
                WidthRequest = 14
            };
            //Count CT
            ctCountLb.SetBinding(Image.SourceProperty, "CtPairedCount", BindingMode.OneWay, new Converter.ImageDisplayConverter("PairedCount"));
            var ctPairedCount = RenderRegularLabel<Label>("CtPairedCount");
            ctPairedCount.SetBinding(Label.TextProperty, "CtPairedCount");
            ctPairedCount.WidthRequest = 14;
            ctPairedCount.HeightRequest = 14;
            ctPairedCount.VerticalTextAlignment = TextAlignment.Center;
            ctPairedCount.HorizontalTextAlignment = TextAlignment.Center;
            ctPairedCount.TextColor = Color.White;
            //Container
            var containerTwo = new AbsoluteLayout
            {
                HeightRequest = 38,
                WidthRequest = 72,
                BackgroundColor = Color.Red
            };
            AbsoluteLayout.SetLayoutBounds(ctIcon, new Rectangle(0, 4, 68, 34));
            containerTwo.Children.Add(ctIcon);
            AbsoluteLayout.SetLayoutBounds(ctCountLb, new Rectangle(54, 1, 14, 14));
            containerTwo.Children.Add(ctCountLb);
            AbsoluteLayout.SetLayoutBounds(ctPairedCount, new Rectangle(54, 0, 14, 14));
            containerTwo.Children.Add(ctPairedCount);

            //Container
            var rsContainer = RenderItemCell(SettingItemViewType.Views, //View
                "LanguageVM.PairedTool",
                string.Empty,
                string.Empty,
                null,
                customViews: new View[] { containerTwo, containerOne });
            rsContainer.BackgroundColor = Color.Transparent;
            rsContainer.WidthRequest = ScreenSize[0] / 2;
            subStatusContainer.Children.Add(rsContainer);

            //Add to View
            statusContainer.Children.Add(subStatusContainer);
            // Queued on the main thread, so the section is added after the current layout work; on
            // iOS it is added hidden and only the DidLoadContent callback reveals it.
            Device.BeginInvokeOnMainThread(()=> {
                if (Device.RuntimePlatform.Equals("iOS"))
                {
                    statusContainer.IsVisible = false;
                }
                container.Children.Add(statusContainer);
            });
        }

        /// <summary>
        /// Returns a template whose items are plain red BoxViews.
        /// </summary>
        Xamarin.Forms.DataTemplate GetBatteryItemTemplate()
        {
            return new DataTemplate(() =>
            {
                BoxView v = new BoxView();
                v.BackgroundColor = Color.Red;
                return v;
            });
        }

        /// <summary>
        /// Builds the info section: arc and total counters, the last and next maintenance dates,
        /// and the log and lock buttons.
        /// </summary>
        void RenderInfoView(StackLayout container)
        {
            infoContainer = new StackLayout()
            {
                Style = (Style)Application.Current.Resources["STACK_LAYOUT_STYLE"],
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.White
            };

            //Title
            var titleLb = new Label
            {
                Style = (Style)Application.Current.Resources["LABEL_ROBOTO_MEDIUM_16_44"],
                HeightRequest = 20,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(_horizontalPadding, _sessionVerticalMargin, _horizontalPadding, _sessionVerticalMargin)
            };
            // The arc count title text is uppercased by the "UpperCase" string converter.
            titleLb.SetBinding(Label.TextProperty, "LanguageVM.ArcCount", BindingMode.OneWay, new Converter.StringDisplayConverter("UpperCase"));
            infoContainer.Children.Add(titleLb);

            // Container
            var info = new StackLayout()
            {
                Style = (Style)Application.Current.Resources["STACK_LAYOUT_STYLE"],
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 0, 0, 0)
            };

            //Render Part
            //First righthand:
            var arcValueRight = RenderRegularLabel<Label>("ArcCount");
            arcValueRight.Margin = new Thickness(_horizontalPadding, _horizontalPadding, _horizontalPadding, _horizontalPadding);
            arcValueRight.HorizontalTextAlignment = TextAlignment.Start;
            arcValueRight.HorizontalOptions = LayoutOptions.Start;
            arcValueRight.SetBinding(Label.TextProperty, "ArcCount");
            // The counter colour comes from the connection state through the
            // "ColorValueBLEConnect" converter, so it changes when the device connects or
            // disconnects.
            arcValueRight.SetBinding(Label.TextColorProperty, "IsBleConnected", BindingMode.OneWay, new Converter.StringDisplayConverter("ColorValueBLEConnect"));
          
            // The reset control keeps a width of at least 70, so the icon and the blue "Reset"
            // label stay whole next to the counter.
            var arcResetClickable = new SelectedStackView()
            {
                Orientation = StackOrientation.Horizontal,
                WidthRequest = 70,
                MinimumWidthRequest = 70,
                Children = {
                    // Reset 
                    new Image
                    {
                        Source = ImageSource.FromFile("icon_reset.png"),
                        Aspect = Aspect.AspectFit,
                        HeightRequest = 20
                    },

                    // Reset Label
                    RenderRegularLabel<Label>("LanguageVM.Reset", "#03AAD6")
                
                }
            };
            arcResetClickable.HorizontalOptions = LayoutOptions.End;
            //Clickable with binding
            arcResetClickable.SetBinding(SelectedStackView.OnClickedProperty, "ArcResetClicked");
            // Reset is offered only while the device is connected.
            arcResetClickable.SetBinding(SelectedStackView.IsVisibleProperty, "IsBleConnected");

            //Icon to Replace
            var arcIcon = new Image
            {
                Aspect = Aspect.AspectFit,
                HeightRequest = 30,
                Margin = new Thickness(_horizontalPadding, 0, 0, 0)
            };

            //Binding to icons
            arcIcon.SetBinding(Image.SourceProperty, "IsBleConnected", BindingMode.OneWay, new Converter.ImageDisplayConverter("ArcCount"));
            //Container
            var arcContainer = RenderItemCell(SettingItemViewType.Views, //View
                "LanguageVM.ArcCount",
                string.Empty,
                string.Empty,
                null,
                customViews: new View[] { arcIcon, arcValueRight, arcResetClickable });
            // Half the screen width, overriding the _cellWidth set by RenderItemCell.
            arcContainer.WidthRequest = ScreenSize[0] / 2;
            arcContainer.BackgroundColor = Color.Transparent;
            info.Children.Add(arcContainer);

            //Last righthand:
            var totalIcon = new Image
            {
                Aspect = Aspect.AspectFit,
                HeightRequest = 30,
               Margin = new Thickness(_horizontalPadding, 0, 0, 0)
            };
            // The total counter follows the arc counter pattern, without a reset control.
            var totalCountValueCell = RenderRegularLabel<Label>("TotalCount");
            totalIcon.SetBinding(Image.SourceProperty, "IsBleConnected", BindingMode.OneWay, new Converter.ImageDisplayConverter("TotalCount"));
            totalCountValueCell.Margin = new Thickness(_horizontalPadding, _horizontalPadding, _horizontalPadding, _horizontalPadding);
            totalCountValueCell.HorizontalTextAlignment = TextAlignment.Start;
            // FillAndExpand lets the total value take the rest of the cell, unlike the arc value,
            // which stays at Start to leave room for reset.
            totalCountValueCell.HorizontalOptions = LayoutOptions.FillAndExpand;
            totalCountValueCell.SetBinding(Label.TextProperty, "TotalCount");
            totalCountValueCell.SetBinding(Label.TextColorProperty, "IsBleConnected", BindingMode.OneWay, new Converter.StringDisplayConverter("ColorValueBLEConnect"));

            var totalContainer = RenderItemCell(SettingItemViewType.Views, //View
            "LanguageVM.TotalCount",
            string.Empty,
            string.Empty,
            null,
            customViews: new View[] { totalIcon, totalCountValueCell });
            totalContainer.WidthRequest = ScreenSize[0] / 2;
            totalContainer.BackgroundColor = Color.Transparent;
            info.Children.Add(totalContainer);

            infoContainer.Children.Add(info);

            //Date of Service
            var dateOfServiceCell = new Label
            {
                Style = (Style)Application.Current.Resources["LABEL_ROBOTO_MEDIUM_16_44"],
                HeightRequest = 20,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(_horizontalPadding, _sessionVerticalMargin, _horizontalPadding, _sessionVerticalMargin)
            };
            // Section title for the two maintenance date rows that follow.
            dateOfServiceCell.SetBinding(Label.TextProperty, "LanguageVM.DateOfService");

            infoContainer.Children.Add(dateOfServiceCell);

            //Row: Last authorized maintainance:
            var firstRowLb = RenderRegularLabel<Label>("LanguageVM.LastAuthorizedMaintainance");
            firstRowLb.Margin = new Thickness(_horizontalPadding, _sessionVerticalMargin, _horizontalPadding, _sessionVerticalMargin);
            firstRowLb.HorizontalTextAlignment = TextAlignment.Start;
            firstRowLb.HorizontalOptions = LayoutOptions.Start;
            // The caption takes half of the screen, so the dates in both rows line up in one
            // column.
            firstRowLb.WidthRequest = ScreenSize[0] / 2;
            firstRowLb.SetBinding(Label.TextProperty, "LanguageVM.LastAuthorizedMaintainance");

            var firstRowValue = RenderRegularLabel<Label>("LastMaintainance");
            firstRowValue.Margin = new Thickness(_horizontalPadding, _sessionVerticalMargin, _horizontalPadding, _sessionVerticalMargin);
            firstRowValue.HorizontalTextAlignment = TextAlignment.Start;
            firstRowValue.HorizontalOptions = LayoutOptions.FillAndExpand;
            // This replaces the plain LastMaintainance binding made by RenderRegularLabel with one
            // that formats the value through the "AuthorizedMaintainanceDate" converter.
            firstRowValue.SetBinding(
                Label.TextProperty, 
                "LastMaintainance",               
                BindingMode.OneWay, 
                new Converter.StringDisplayConverter( "AuthorizedMaintainanceDate")
            );

            // Grey row inset by the horizontal padding on both sides, holding the caption and its
            // date.
            var firstRow = new StackLayout()
            {
                Style = (Style)Application.Current.Resources["STACK_LAYOUT_STYLE"],
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.FromHex("#F2F2F2"),
                Margin = new Thickness(_horizontalPadding, 0, _horizontalPadding, 0),
                Children = { firstRowLb, firstRowValue }
            };
            infoContainer.Children.Add(firstRow);

            //Row next authorized maintainance:
            var secondRowLb = RenderRegularLabel<Label>("LanguageVM.NextAuthorizedMaintainance");
            secondRowLb.Margin = new Thickness(_horizontalPadding, _sessionVerticalMargin, _horizontalPadding, _sessionVerticalMargin);
            secondRowLb.HorizontalTextAlignment = TextAlignment.Start;
            secondRowLb.HorizontalOptions = LayoutOptions.Start;
            secondRowLb.WidthRequest = ScreenSize[0] / 2;
            secondRowLb.SetBinding(Label.TextProperty, "LanguageVM.NextAuthorizedMaintainance");

            var secondRowValue = RenderRegularLabel<Label>("NextMaintainance");
            secondRowValue.Margin = new Thickness(_horizontalPadding, _sessionVerticalMargin, _horizontalPadding, _sessionVerticalMargin);
            secondRowValue.HorizontalTextAlignment = TextAlignment.Start;
            secondRowValue.HorizontalOptions = LayoutOptions.FillAndExpand;
            // Uses the same date converter as the last maintenance row, so both dates are
            // formatted alike.
            secondRowValue.SetBinding(
                Label.TextProperty, 
                "NextMaintainance",               
                BindingMode.OneWay, 
                new Converter.StringDisplayConverter("AuthorizedMaintainanceDate")
            );

            var secondRow = new StackLayout()
            {
                Style = (Style)Application.Current.Resources["STACK_LAYOUT_STYLE"],
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.FromHex("#F2F2F2"),
                Margin = new Thickness(_horizontalPadding, 0, _horizontalPadding, 0),
                Children = { secondRowLb, secondRowValue }
            };
            infoContainer.Children.Add(secondRow);

            //Render Operation: Lock/ unlock, log, menu
            var width = ScreenSize[0] / 2;
            var operationLb = new Label
            {
                Style = (Style)Application.Current.Resources["LABEL_ROBOTO_MEDIUM_16_44"],
                HeightRequest = 20,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, _sessionVerticalMargin + 15, 0, _sessionVerticalMargin)
            };
            operationLb.SetBinding(Label.TextProperty, "LanguageVM.EasyLock");
            //Show unlock only via bluetooth
            operationLb.SetBinding(Label.IsVisibleProperty, "IsBleConnected");

            // RenderClickableContainer has already bound UnlockClicked; the later SetBinding on
            // this container binds that same path again.
            var lockClickable = RenderClickableContainer("UnlockClicked", StackOrientation.Horizontal);
            lockClickable.BackgroundColor = Color.FromHex("#03AAD6");
            lockClickable.HeightRequest = 60;
            lockClickable.WidthRequest = width;
            var unlockImg = new Image
            {
                Source = ImageSource.FromFile("icon_lock.png"),
                Aspect = Aspect.AspectFit,
                HeightRequest = 20,
                Margin = new Thickness(_horizontalPadding, _sessionVerticalMargin, _horizontalPadding, _sessionVerticalMargin)
            };

            // The icon and the caption both follow LockStatus through converters keyed
            // "LockStatus", so the button shows the current lock state instead of fixed text.
            unlockImg.SetBinding(Image.SourceProperty, "LockStatus", BindingMode.OneWay, new Converter.ImageDisplayConverter("LockStatus"));
            lockClickable.Children.Add(unlockImg);
            var unlockLb = RenderRegularLabel<Label>("LanguageVM.Unlock", "#FFFFFF");
            unlockLb.HorizontalOptions = LayoutOptions.Start;
            unlockLb.SetBinding(Label.TextProperty, "LockStatus", BindingMode.OneWay, new Converter.StringDisplayConverter("LockStatus"));
            lockClickable.Children.Add(unlockLb);

            lockClickable.SetBinding(SelectedStackView.OnClickedProperty, "UnlockClicked");
            //Show unlocked only via bluetooth
            lockClickable.SetBinding(SelectedStackView.IsVisibleProperty, "IsBleConnected");

            var operationLb2 = new Label
            {
                Style = (Style)Application.Current.Resources["LABEL_ROBOTO_MEDIUM_16_44"],
                HeightRequest = 20,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, _sessionVerticalMargin + 15, 0, _sessionVerticalMargin)
            };
            operationLb2.SetBinding(Label.TextProperty, "LanguageVM.Menu");

            // Log button, bound to LogClicked, with a fixed icon and caption; unlike the lock
            // button it stays visible without a connection.
            var logClickable = RenderClickableContainer("LogClicked", StackOrientation.Horizontal);
            logClickable.BackgroundColor = Color.FromHex("#03AAD6");
            logClickable.HeightRequest = 60;
            logClickable.WidthRequest = width;
            var logImg = new Image
            {
                Source = ImageSource.FromFile("icon_log.png"),
                Aspect = Aspect.AspectFit,
                HeightRequest = 20,
                Margin = new Thickness(_horizontalPadding, _sessionVerticalMargin, _horizontalPadding, _sessionVerticalMargin)
            };

            logClickable.Children.Add(logImg);
            var logLb = RenderRegularLabel<Label>("LanguageVM.LogList", "#FFFFFF");
            logLb.HorizontalOptions = LayoutOptions.Start;
            logClickable.Children.Add(logLb);

            // The log (menu) column goes on the left and the lock column on the right, each with a
            // title above its button.
            var leftHandCell = new StackLayout
            {
                Spacing = 5,
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(_horizontalPadding,0,0,0),
                Children = { operationLb2, logClickable }
            };
            var rightHandCell = new StackLayout
            {
                Spacing = 5,
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(0, 0, _horizontalPadding, 0),
                Children = { operationLb, lockClickable}
            };
            var operationRowContainer = new StackLayout
            {
                Spacing = 2,
                Orientation = StackOrientation.Horizontal,
                Children = { leftHandCell, rightHandCell }
            };

            infoContainer.Children.Add(operationRowContainer);
            // Queued after the status section; as with that section, on iOS it is added hidden
            // until DidLoadContent reveals it.
            Device.BeginInvokeOnMainThread(() => {
                if (Device.RuntimePlatform.Equals("iOS"))
                {
                    infoContainer.IsVisible = false;
                }
                container.Children.Add(infoContainer);
            });            
        }

        /// <summary>
        /// Returns a StackLayout with the shared stack style and the given orientation, and nothing
        /// else set.
        /// </summary>
        StackLayout RenderStackContainer(StackOrientation orien)
        {
            return new StackLayout()
            {
                Style = (Style)Application.Current.Resources["STACK_LAYOUT_STYLE"],
                Orientation = orien
            };
        }

        /// <summary>
        /// Creates a centred regular label of type T, 18 high, styled with the shared 12-point
        /// style and with its Text bound to bindingProperty.
        /// </summary>
        Label RenderRegularLabel<T>(string bindingProperty, string hexColor = null, int witdth = 0) where T: Label, new()
        {
            var label = new T
            {
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                HeightRequest = 18,
                Style = (Style)Xamarin.Forms.Application.Current.Resources["LABEL_ROBOTO_REGULAR_12_44"],
            };
            // A width of 0 or less leaves the width to the layout.
            if (witdth > 0)
            {
                label.WidthRequest = witdth;
            }
            // A null or empty colour keeps the colour from the style; otherwise the hex string
            // sets the text colour.
            if (!string.IsNullOrEmpty(hexColor))
            {
                label.TextColor = Xamarin.Forms.Color.FromHex(hexColor);
            }
            // The path is resolved against the page's binding context, so "LanguageVM.X" reaches a
            // nested object and a plain name reaches a view model property.
            label.SetBinding(Label.TextProperty, bindingProperty);
            return label;
        }

        /// <summary>
        /// Creates a grey, spacing-free SelectedStackView whose click binding is set only when a
        /// path is given.
        /// </summary>
        SelectedStackView RenderClickableContainer(string onClickBinding, StackOrientation orien)
        {
            var container = new SelectedStackView
            {
                BackgroundColor = Color.FromHex("#F2F2F2"),
                Orientation = orien,
                Spacing = 0,
                Padding = 0
            };
            // Callers pass null or empty for cells that take no tap, such as the paired tool, arc
            // and total cells.
            if (!string.IsNullOrEmpty(onClickBinding))
            {
                container.SetBinding(SelectedStackView.OnClickedProperty, onClickBinding);
            }
            return container;
        }

        /// <summary>
        /// Renders the item cell.
        /// </summary>
        /// <returns>The item cell.</returns>
        /// <param name="type">Type.</param>
        /// <param name="bindingTitle">Binding title.</param>
        /// <param name="iconPath">Icon path.</param>
        /// <param name="bindingProperty">Binding property.</param>
        /// <param name="barLevel">Bar level.</param>
        /// <param name="customViews">Views.</param>
        View RenderItemCell(SettingItemViewType type, string bindingTitle, string iconPath, string bindingProperty, string onClickBinding, int barLevel = 0, View[] customViews = null, string barDisplayProperty = null)
        {
            // Each cell is a horizontal clickable row: a title label, then a content stack holding
            // an optional icon, a bar or the caller's views, and an optional value label.
            var baseContainer = RenderClickableContainer(onClickBinding, StackOrientation.Horizontal);
            baseContainer.Spacing = 0;
            // Title
            var titleCell = RenderRegularLabel<Label>(bindingTitle);
            titleCell.Margin = new Thickness(_horizontalPadding, _itemVerticalMargin, _horizontalPadding, _itemVerticalMargin);
            baseContainer.Children.Add(titleCell);

            // Content View
            var contentView = new StackLayout()
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["STACK_LAYOUT_STYLE"],
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.Transparent
            };

            // Icon
            if (!string.IsNullOrEmpty(iconPath))
            {
                var icon = new Image
                {
                    Source = ImageSource.FromFile(iconPath),
                    Aspect = Aspect.AspectFit,
                    WidthRequest = 25,
                    HeightRequest = 25,
                    Margin = new Thickness(_horizontalPadding, _itemVerticalMargin,_horizontalPadding, _itemVerticalMargin)
                };
                contentView.Children.Add(icon);
            }

            switch (type)
            {
                // The bar width is the cell width minus 80: on a 375-wide screen (375 − 39) / 2 −
                // 80 = 88.
                case SettingItemViewType.Bar:

                    // Normal level bar
                    int levelBarWidth = ((ScreenSize[0] - _horizontalPadding * 3) / 2  - 30 - 10 - 20 - 20);
                    var levelBar = new LevelBar(barLevel, Color.FromHex("#F5A623"), levelBarWidth, LevelBarOrder.LeftToRight)
                    {
                        HeightRequest = 20,
                        WidthRequest = levelBarWidth,
                        VerticalOptions = LayoutOptions.Center,
                        Margin = new Thickness(0,0,_horizontalPadding,0)
                    };
                    levelBar.OnInterceptTouchEvent = true;
                    
                    levelBar.IsEnabled = false;
                    // In bar mode, bindingProperty supplies the level; the value label below shows
                    // the same path unless barDisplayProperty replaces it.
                    levelBar.SetBinding(LevelBar.LevelValueProperty, bindingProperty);
                    contentView.Children.Add(levelBar);
                    break;
                case SettingItemViewType.Views:
                    if (customViews != null && customViews.Length > 0)
                    {
                        foreach (var item in customViews)
                        {
                            // The caller's views are changed here: each gets a transparent
                            // background before it is added.
                            item.BackgroundColor = Color.Transparent;
                            contentView.Children.Add(item);
                        }
                    }
                    break;
                default:
                    break;
            }

            //Data Value                               
            var barValueProperty = bindingProperty;
            // Only bar cells may show a different display property; for Views cells the value
            // label, if any, always uses bindingProperty.
            if (type == SettingItemViewType.Bar && !string.IsNullOrEmpty(barDisplayProperty))
            {
                barValueProperty = barDisplayProperty;
            }

            // Callers passing an empty bindingProperty, as every call here does, get no value
            // label.
            if (!string.IsNullOrEmpty(barValueProperty))
            {
                var valueCell = RenderRegularLabel<Label>(barValueProperty);                
                valueCell.HorizontalOptions = LayoutOptions.Fill;
                valueCell.MinimumWidthRequest = 30;
                valueCell.HorizontalTextAlignment = TextAlignment.Center;
                contentView.Children.Add(valueCell);
            }
            
            baseContainer.Children.Add(contentView);

            // The default size is _cellWidth by _cellHeight; callers here then override the width
            // with half the screen.
            baseContainer.WidthRequest = _cellWidth;
            baseContainer.HeightRequest = _cellHeight;

            return baseContainer;
        }
        #endregion
        #region Subscribe to message

        /// <summary>
        /// Maps view model navigation messages to UI actions on this page; each key subscribed here
        /// is unsubscribed in UnsubscribeFromMessages.
        /// </summary>
        protected override void SubscribeToMessages()
        {
            base.SubscribeToMessages();
            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowBatteryWarningPopup.ToString(), (navigationMessage) => {
                // The battery warning message must carry a SliderPopupViewModel as its Parameter,
                // or this cast throws.
                OpenBatteryWarningPopup((SliderPopupViewModel)navigationMessage.Parameter);
            });
            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowResetArcCount.ToString(), (navigationMessage) => {
                OpenArcResetPopup(navigationMessage);
            });
            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowLockScreen.ToString(), (navigationMessage) => {
                ShowLockScreen();
            });
            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowLogScreen.ToString(), (navigationMessage) => {
                ShowLogScreen();
            });
        }

        /// <summary>
        /// Pushes the lock screen for the current device, cast to FsItemModel.
        /// </summary>
        void ShowLockScreen()
        {
            Navigation.PushAsync(new FSLockScreen((FsItemModel)this._viewModel.DeviceSelected));
        }

        /// <summary>
        /// Pushes the log screen for the current device, passed as is.
        /// </summary>
        void ShowLogScreen()
        {
            Navigation.PushAsync(new FSLogDataScreen(this._viewModel.DeviceSelected));
        }

        /// <summary>
        /// Shows a yes/no confirmation with the message's text; the command built here calls the
        /// message's callback with null, and the command slot that follows is null.
        /// </summary>
        void OpenArcResetPopup(NavigationMessage obj)
        {
            var popup = new ConfirmPopupPage(new BaseConfirmViewModel(
                null,
                obj.Message, 
                "", 
                Localize.Resource.AppResources.YES, 
                Localize.Resource.AppResources.NO, 
                new Command(() => { obj.CallBack.Invoke(null); }), null));
            this.Navigation.PushPopupAsync(popup);
        }
        /// <summary>
        /// Removes the same four keys that SubscribeToMessages registered.
        /// </summary>
        protected override void UnsubscribeFromMessages()
        {
            base.UnsubscribeFromMessages();
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowBatteryWarningPopup.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowResetArcCount.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowLockScreen.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowLogScreen.ToString());
        }
        #endregion

        #region Pop up 

        /// <summary>
        /// Opens the slider popup for the battery warning, passing RSIndividualMenu as the
        /// navigation message value.
        /// </summary>
        async void OpenBatteryWarningPopup(SliderPopupViewModel obj)
        {
            await this.Navigation.PushPopupAsync(new EditSliderPopupPage(obj, eNavigationMessage.RSIndividualMenu));
        }
        #endregion

        #region Override View
        /// <summary>
        /// On iOS only, installs the callback that the view model uses to report whether content
        /// has loaded, then announces that this screen has appeared.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (Device.RuntimePlatform.Equals("iOS") && _viewModel != null)
            {
                // It is ios only
                _viewModel.DidLoadContent = (didLoad) =>
                {
                    // The 600 ms delay runs off the main thread; the visibility changes are then
                    // marshalled back to it, as view changes require.
                    Task.Run(async () =>
                    {
                        await Task.Delay(600);

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // The null checks cover a callback that arrives before ContentView has
                            // built these sections.
                            if (loadingView != null)
                            {
                                loadingView.IsVisible = !didLoad;
                            }
                            if (statusContainer != null)
                            {
                                // Status needs both a load and a connection: with didLoad true and
                                // IsBleConnected false, the spinner hides, info shows and status
                                // stays hidden.
                                statusContainer.IsVisible = didLoad && _viewModel.IsBleConnected;
                            }
                            if (infoContainer != null)
                            {
                                infoContainer.IsVisible = didLoad;
                            }
                        });
                    });
                };
            }
            // Sends FSIndividualMenuAppearing on every appearance, on all platforms.
            MessagingCenter.Send(new NavigationMessage(), eNavigationMessage.FSIndividualMenuAppearing.ToString());
        }

        /// <summary>
        /// Clears the iOS callback so that loads finishing after the page is hidden no longer
        /// toggle its views, then sends the disappearing message.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (Device.RuntimePlatform.Equals("iOS") && _viewModel != null)
            {
                // It is ios only
                _viewModel.DidLoadContent = null;
            }
            MessagingCenter.Send(new NavigationMessage(), eNavigationMessage.FSIndividualMenuDisAppearing.ToString());
        }
        #endregion
    }

}
