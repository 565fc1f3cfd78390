/*
 * Builds the screen for one RsItemModel: a centered loading spinner above a content stack that
 * holds a status section (battery and blade use), a settings section and a menu section, all wired
 * by property-name bindings such as IsBleConnected and BatteryLevel. ContentView is built once, on
 * first read. The three sections are then created after separate delays of 500, 600 and 800 ms,
 * and each is appended to the content stack on the main thread, normally in status, setting, menu
 * order. User actions run through bound commands, and NavigationMessage keys handled in
 * SubscribeToMessages open the matching popup or pushed screen. On iOS, OnAppearing installs a
 * DidLoadContent callback that switches the spinner and sections directly, and OnDisappearing
 * removes it.
 */
using System;
using System.Threading.Tasks;
using WelmeBex.Utils;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using WelmeBex.Views.Customs;
using WelmeBex.ViewModels;
using WelmeBex.Converter;
using ImageButton = WelmeBex.Views.Customs.ImageButton;

namespace WelmeBex.Views
{
    /// <summary>
    /// Every layout size below comes from ScreenSize, using index 0 as the width and index 1 as the
    /// height. ContentView and ViewModel are lazily created overrides of ScreenTemplate members.
    /// </summary>
    public class RSIndividualMenuScreen : ScreenTemplate
    {
        /// <summary>
        /// Created on the first blade-reset request and reused afterwards, so every later request
        /// pushes the same popup instance with the same view model.
        /// </summary>
        BladeResetPopupPage _bladeResetPopupPage;
        /// <summary>
        /// Backing field of ViewModel. The constructor reads ViewModel, so this is set before
        /// PageRemoved, OnAppearing or OpenBladeResetPopup use it.
        /// </summary>
        private RSIndividualMenuViewModel _viewModel;

        /// <summary>
        /// Horizontal gap used for cell margins, column spacing and row padding: 13 when
        /// ScreenSize[0] is at least 350, otherwise 5.
        /// </summary>
        int _horizontalPadding
        {
            get
            {
                if (ScreenSize[0] >= 350)
                {
                    return 13;
                }
                else
                {
                    return 5;
                }
            }
        }

        /// <summary>
        /// Vertical margin above and below each section title: 10 on screens at least 640 tall,
        /// otherwise 5.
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
        /// Vertical margin around titles and icons inside a cell: 5 on screens at least 640 tall,
        /// otherwise 2, and part of _cellHeight.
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
        /// Gap between stacked cells in a settings column and height of the eco spacer: 10 on tall
        /// screens, otherwise 5.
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
        /// Fixed cell height of 55 plus the item margin above and below: 65 on screens at least 640
        /// tall and 59 otherwise.
        /// </summary>
        int _cellHeight
        {
            get
            {
                return 55 + 2 * _itemVerticalMargin;
            }
        }

        /// <summary>
        /// Width of one of two side-by-side columns: screen width minus three paddings (left,
        /// middle, right), halved with integer division. For width 375 the padding is 13, giving
        /// (375 - 39) / 2 = 168.
        /// </summary>
        int _cellWidth
        {
            get
            {
                return (ScreenSize[0] - (_horizontalPadding * 3)) / 2;
            }
        }

        /// <summary>
        /// Height of the icon at the top of each menu tile.
        /// </summary>
        int _menuItemHeight
        {
            get
            {
                return 20;
            }
        }

        /// <summary>
        /// Header refresh control: an image button whose icon, enabled state and click follow
        /// IsBleConnected and RefreshCommandClick, inside a clickable stack bound to the same
        /// command so taps on the 13-unit margin around the icon also refresh.
        /// </summary>
        protected override View ViewRenderRightHeaderItem()
        {
            var refreshButton = new ImageButton()
            {
                Source = ImageSource.FromFile("ic_refresh_off.png"),
                Aspect = Aspect.AspectFit,
                WidthRequest = 25,
                Margin = 0,
            };
            // The EnableRefreshRS converter maps the connection flag to an image source, which
            // replaces the ic_refresh_off.png set just above once the binding delivers a value.
            refreshButton.SetBinding(Image.SourceProperty, "IsBleConnected", BindingMode.Default, new ImageDisplayConverter("EnableRefreshRS"));
            refreshButton.SetBinding(VisualElement.IsEnabledProperty, "IsBleConnected");
            refreshButton.SetBinding(ImageButton.OnClickedProperty, "RefreshCommandClick");
            refreshButton.VerticalOptions = LayoutOptions.CenterAndExpand;
            refreshButton.HorizontalOptions = LayoutOptions.Center;
            // Transparent wrapper, vertical, filling the header height.
            var stackView = new SelectedStackView() { Style = (Style)Application.Current.Resources["STACK_LAYOUT_STYLE"], Orientation = StackOrientation.Vertical, VerticalOptions = LayoutOptions.FillAndExpand, Margin = 13, BackgroundColor = Color.Transparent };
            // Only iOS gets a fixed 30-unit width for the wrapper.
            if (Utils.Utils.IsIOS)
            {
                stackView.WidthRequest = 30;
            }
           
            stackView.SetBinding(SelectedStackView.OnClickedProperty, "RefreshCommandClick");
            stackView.Children.Add(refreshButton);

            return stackView;
        }
        /// <summary>
        /// Reading ViewModel here creates the view model and hands it the item before the loading
        /// icon is added, so every later use of _viewModel finds it set.
        /// </summary>
        public RSIndividualMenuScreen(RsItemModel item)
        {
            (ViewModel as RSIndividualMenuViewModel).SetRsItemModel(item);
            AddLoadingIcon();
        }
        private View _content;
        /// <summary>
        /// Built once on first read and cached. InitContent contains no await, so .Result returns
        /// its finished layout at once; the sections are appended later by their own delayed
        /// methods.
        /// </summary>
        public override View ContentView
        {
            get
            {
                if (_content == null)
                {
                    _content = InitContent().Result;
                }
                return _content;
            }
        }
        /// <summary>
        /// Creates the view model on first read and returns the same instance afterwards.
        /// </summary>
        public override TemplateViewModel ViewModel
        {
            get
            {
                if (_viewModel == null)
                {
                    _viewModel = new RSIndividualMenuViewModel();
                }
                return _viewModel;
            }
        }
        /// <summary>
        /// Drops the view model's subscriptions when the page leaves the navigation stack, after
        /// the base cleanup.
        /// </summary>
        public override void PageRemoved()
        {
            base.PageRemoved();
            _viewModel.UnSubscribe();
        }

        /// <summary>
        /// Builds the root as two layers: a spinner stack tied to IsShowLoadingView and a content
        /// stack tied to IsShowContentView. The three Render calls only start their delayed work
        /// and return at their first await, so the root goes back with an empty content stack.
        /// </summary>
        private async Task<View> InitContent()
        {
            var loadingIcon = new LoadingView() { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center };
            // Only on iOS does the spinner's rotation follow IsShowLoadingView.
            if (Utils.Utils.IsIOS)
            {
                loadingIcon.SetBinding(LoadingView.ExecuteRotationProperty, "IsShowLoadingView");
            }
            loadingView = new StackLayout()
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Children = { loadingIcon }
            };
            
            // The spinner stack shows while the view model reports loading.
            loadingView.SetBinding(VisualElement.IsVisibleProperty, "IsShowLoadingView");
            // On iOS the spinner stack is set visible directly after its binding is attached.
            if(Device.RuntimePlatform.Equals("iOS"))
            {
                loadingView.IsVisible = true;
            }
            //End loading view-------------------
            var contentContainer = new StackLayout() { Orientation = StackOrientation.Vertical, Spacing = 0 };
            // Starts hidden; the IsShowContentView binding then decides when sections appear.
            contentContainer.IsVisible = false;
            contentContainer.SetBinding(VisualElement.IsVisibleProperty, "IsShowContentView");
            // These three are async void: each returns at its Task.Delay and later appends its own
            // section to contentContainer through BeginInvokeOnMainThread, in the order set by
            // their 500, 600 and 800 ms waits.
            RenderStatusView(contentContainer);
            RenderSettingView(contentContainer);
            RenderMenuView(contentContainer);
            // Loading layer first, then content, so the spinner sits above the sections in the
            // vertical stack.
            var result = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                Children = {
                    loadingView,
                    contentContainer
                },
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            return result;
        }

        /// <summary>
        /// Held as fields so the iOS load callback in OnAppearing can switch them. Each section
        /// field stays null until its delayed render has run, which is why that callback checks for
        /// null.
        /// </summary>
        StackLayout loadingView;
        StackLayout statusContainer, settingContainer, menuContainer;
        /// <summary>
        /// Last load state reported through DidLoadContent on iOS. Settings and menu sections added
        /// after the report copy it into their visibility.
        /// </summary>
        bool _contentLoaded;
        /// <summary>
        /// Builds the status section after 500 ms: a title over one horizontal row that holds a
        /// battery cell and a blade-use cell, each half the screen width. The whole section is
        /// shown only while IsBleConnected is true.
        /// </summary>
        private async void RenderStatusView(StackLayout container)
        {
            await Task.Delay(500);
            statusContainer = new StackLayout() { Style = (Style)Application.Current.Resources["STACK_LAYOUT_STYLE"], Orientation = StackOrientation.Vertical };
            statusContainer.BackgroundColor = Color.White;
            // Starts hidden; the IsBleConnected binding then controls it.
            statusContainer.IsVisible = false;
            statusContainer.SetBinding(VisualElement.IsVisibleProperty, "IsBleConnected");
            var statusTitle = new Label()
            {
                Style = (Style)Application.Current.Resources["LABEL_ROBOTO_MEDIUM_16_44"],
                HeightRequest = 20,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(_horizontalPadding, _sessionVerticalMargin, _horizontalPadding, _sessionVerticalMargin)
            };
            statusTitle.SetBinding(Label.TextProperty, "LanguageVM.Status");
            statusContainer.Children.Add(statusTitle);

            //Battery information
            var powerContainer = new StackLayout() { Style = (Style)Application.Current.Resources["STACK_LAYOUT_STYLE"], Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(0, 0, 0, 0) };
            // Battery icon on the left of the battery cell's data row, with padding on both sides.
            var batteryIcon = new FlashingImage
            {
                Source = ImageSource.FromFile("icon_battery.png"),
                Aspect = Aspect.AspectFit,
                HeightRequest = 30,
                Margin = new Thickness(_horizontalPadding, 0, _horizontalPadding, 0),
            };

            // Bar width is a column width minus two 40-unit label allowances and two paddings.
            // With a 168 column and padding 13 that is 168 - 80 - 26 = 62.
            var labelWidthReduce = 40;
            int barWidth = _cellWidth - (2 * labelWidthReduce) - (2 * _horizontalPadding);

            // Green bar created with 4 and drawn right to left. NotifyBatteryWarning both starts
            // flashing and, through the BatteryWarning converter, changes the item color.
            var barLayout = new LevelBar(4, Color.FromHex("#2ECC71"), barWidth, LevelBarOrder.RightToLeft, 20)
            {
                HeightRequest = 20,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(_horizontalPadding, 0, _horizontalPadding, 0),
            };
            // Touch interception is on and the bar is disabled, leaving it as a level display.
            barLayout.OnInterceptTouchEvent = true;
            barLayout.SetBinding(LevelBar.LevelValueProperty, "BatteryLevel");
            barLayout.SetBinding(LevelBar.ExecuteFlashingProperty, "NotifyBatteryWarning");
            barLayout.IsEnabled = false;
            barLayout.SetBinding(LevelBar.ItemColorProperty, "NotifyBatteryWarning", BindingMode.Default, new ColorDisplayConverter("BatteryWarning"));
            // Battery text, centered, taking the width left after the icon and bar.
            var batteryDisplay = RenderRegularLabel<Label>("BatteryDisplay");
            batteryDisplay.HorizontalTextAlignment = TextAlignment.Center;
            batteryDisplay.HorizontalOptions = LayoutOptions.FillAndExpand;
            batteryDisplay.SetBinding(Label.TextProperty, "BatteryDisplay");


            // Views-type cell: iconPath and bindingProperty are empty, so RenderItemCell adds no
            // icon and no value label, and the data row holds just these three views. A tap runs
            // BatteryAreaClick.
            var batteryGuageView = RenderItemCell(SettingItemViewType.Views, "LanguageVM.Battery", string.Empty, string.Empty, "BatteryAreaClick", 0, new View[] { batteryIcon, barLayout, batteryDisplay });

            // Replaces the _cellWidth set inside RenderItemCell with half the full screen width.
            batteryGuageView.WidthRequest = ScreenSize[0] / 2;
            batteryGuageView.BackgroundColor = Color.Transparent;
            powerContainer.Children.Add(batteryGuageView);

            //end battery information

            #region Blade information
            //RenderItemCell Param: barLevel and barDisplayProperty are not important
            var bladeValueLabel = (FlashingLabel)RenderRegularLabel<FlashingLabel>("StripCountValue");
            // RenderRegularLabel is called with FlashingLabel so the flashing property exists,
            // then cast back from Label. Text color and flashing both follow
            // NotifyBladeUseOverThreshold, the color through the BladeUseOverThreshold converter.
            bladeValueLabel.Margin = new Thickness(_horizontalPadding, 0, 0, 0);
            bladeValueLabel.HeightRequest = 15;
            bladeValueLabel.VerticalTextAlignment = TextAlignment.Center;
            bladeValueLabel.VerticalOptions = LayoutOptions.Center;
            bladeValueLabel.HorizontalOptions = LayoutOptions.Start;
            bladeValueLabel.LineBreakMode = LineBreakMode.TailTruncation;
            bladeValueLabel.SetBinding(Label.TextColorProperty, "NotifyBladeUseOverThreshold", BindingMode.Default, new ColorDisplayConverter("BladeUseOverThreshold"));
            bladeValueLabel.SetBinding(FlashingLabel.ExecuteFlashingProperty, "NotifyBladeUseOverThreshold");
            // Shows the warning threshold next to the count, cut at the end when too long.
            var bladeWarningLabel = RenderRegularLabel<Label>("BladeUseWarningThresholdDisPlay");
            bladeWarningLabel.Margin = new Thickness(0, 0, _horizontalPadding, 0);
            bladeWarningLabel.HeightRequest = 30;
            bladeWarningLabel.HorizontalOptions = LayoutOptions.Start;
            bladeWarningLabel.LineBreakMode = LineBreakMode.TailTruncation;

            // Reset control with a fixed 70-unit width, pushed to the right end of the row. Its
            // click binds to BladeResetClicked, separate from the cell's own BladeUsedClick.
            var resetButtonContainer = new SelectedStackView() { Orientation = StackOrientation.Horizontal, WidthRequest = 70, MinimumWidthRequest = 70 };
            resetButtonContainer.SetBinding(SelectedStackView.OnClickedProperty, "BladeResetClicked");
            var resetIcon = new Image() { Source = ImageSource.FromFile("icon_reset.png"), Aspect = Aspect.AspectFit, HeightRequest = 20 };
            resetButtonContainer.Children.Add(resetIcon);

            // Reset label in the accent color, placed after the reset icon.
            var resetText = RenderRegularLabel<Label>("LanguageVM.Reset", "#03AAD6");
            resetButtonContainer.Children.Add(resetText);
            resetButtonContainer.HorizontalOptions = LayoutOptions.EndAndExpand;
            // Blade-use cell built the same way as the battery cell, from the count, the threshold
            // and the reset control.
            var bladeView = RenderItemCell(SettingItemViewType.Views, "LanguageVM.BladeUsed", string.Empty, string.Empty, "BladeUsedClick", 0, new View[] { bladeValueLabel, bladeWarningLabel, resetButtonContainer });
            bladeView.BackgroundColor = Color.Transparent;
            bladeView.WidthRequest = ScreenSize[0] / 2;
            powerContainer.Children.Add(bladeView);

            #endregion
            statusContainer.Children.Add(powerContainer);
            // The add is queued on the UI thread. On iOS the status section is set hidden before
            // it is added, even when _contentLoaded is already true, so only the load callback's
            // next run or the IsBleConnected binding can show it.
            Device.BeginInvokeOnMainThread(() =>
            {
                if(Device.RuntimePlatform.Equals("iOS"))
                {
                    statusContainer.IsVisible = false;
                }
                container.Children.Add(statusContainer);
            });
        }
        /// <summary>
        /// Returns a template whose items are plain red BoxViews.
        /// </summary>
        DataTemplate GetBatteryItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var boxView = new BoxView()
                {
                    BackgroundColor = Color.Red
                };

                return boxView;
            });
        }
        /// <summary>
        /// Builds the settings section after 600 ms: a title over two columns. The left column
        /// holds the heat temperature bar and the eco/preheat block. The right column holds
        /// completion time, shutdown time and buzzer volume. The section follows IsShowContentView.
        /// </summary>
        private async void RenderSettingView(StackLayout containerView)
        {
            await Task.Delay(600);
            settingContainer = RenderStackContainer(StackOrientation.Vertical);
            // Outer padding on both sides; together with the column spacing below it matches the
            // three paddings assumed by _cellWidth.
            settingContainer.Padding = new Thickness(_horizontalPadding, 0, _horizontalPadding, 0);
            settingContainer.SetBinding(VisualElement.IsVisibleProperty, "IsShowContentView");
            var settingTitle = new Label()
            {
                Style = (Style)Application.Current.Resources["LABEL_ROBOTO_MEDIUM_16_44"],
                Margin = new Thickness(0, _sessionVerticalMargin, _horizontalPadding, _sessionVerticalMargin)
            };
            settingTitle.SetBinding(Label.TextProperty, "LanguageVM.Setting");
            settingContainer.Children.Add(settingTitle);


            #region Left column (Heat temperature level, and eco and preheat container, )
            var leftColumnContainer = RenderStackContainer(StackOrientation.Vertical);
            leftColumnContainer.Spacing = _cellSpacing;
            // Bar cell whose bar is built with HEAT_LEVEL_MAX_DISPLAY and filled from
            // HeatTemperatureLevelDisPlay. No barDisplayProperty is passed, so the same property
            // also feeds the value label.
            View heatTemperature = RenderItemCell(SettingItemViewType.Bar, "LanguageVM.HeatTemperatureLevel", "icon_temp.png", "HeatTemperatureLevelDisPlay", "HeatTemperatureLevelClick", WelmeBex.Bluetooth.WriteSettingCommandID.HEAT_LEVEL_MAX_DISPLAY);
            leftColumnContainer.Children.Add(heatTemperature);




            var ecoModeContainer = EcoAndPreheatModeView();
            leftColumnContainer.Children.Add(ecoModeContainer);
            #endregion

            #region Right column (Completion time, shutdowntime, buzzer volume..)
            var rightColumnContainer = RenderStackContainer(StackOrientation.Vertical);
            rightColumnContainer.Spacing = _cellSpacing;
            // Text-type cells show an icon and a value label only, with no bar or custom views.
            View completionTime = RenderItemCell(SettingItemViewType.Text, "LanguageVM.CompletionTime", "icon_clock.png", "CompletionTimeDisplay", "RegularCompletionTimeClicked");
            rightColumnContainer.Children.Add(completionTime);

            View shutdownTime = RenderItemCell(SettingItemViewType.Text, "LanguageVM.ShutdownTime", "icon_shutdown.png", "ShutdownTimeDisplay", "ShutdownTimeClicked");
            rightColumnContainer.Children.Add(shutdownTime);

            var buzzerVolumn = BuzzerVolumeView();
            rightColumnContainer.Children.Add(buzzerVolumn);
            #endregion

            //Add 2 coloumn
            var containerColumns = RenderStackContainer(StackOrientation.Horizontal);
            // The gap between the columns is one padding, so two _cellWidth columns plus three
            // paddings make up the screen width.
            containerColumns.Spacing = _horizontalPadding;
            containerColumns.Children.Add(leftColumnContainer);
            containerColumns.Children.Add(rightColumnContainer);


            settingContainer.Children.Add(containerColumns);
            // On iOS the section takes the last reported load state, so it stays hidden if
            // DidLoadContent has not yet reported true.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (Device.RuntimePlatform.Equals("iOS"))
                {
                    settingContainer.IsVisible = _contentLoaded;
                }
                containerView.Children.Add(settingContainer);
            });
        }

        #region Render ContentView

        /// <summary>
        /// Stack with the shared STACK_LAYOUT_STYLE and the given orientation; used for columns,
        /// sections and tile content.
        /// </summary>
        StackLayout RenderStackContainer(StackOrientation orien)
        {
            var container = new StackLayout()
            {
                Style = (Style)Application.Current.Resources["STACK_LAYOUT_STYLE"],
                Orientation = orien
            };
            return container;
        }

        /// <summary>
        /// Creates a label of type T in the LABEL_ROBOTO_REGULAR_12_44 style, 18 high, vertically
        /// centered, with Text bound to bindingProperty. A width of 0 or less leaves WidthRequest
        /// unset, and a null or empty color keeps the style's color. The return type is Label, so
        /// callers that need members of T cast the result.
        /// </summary>
        Label RenderRegularLabel<T>(string bindingProperty, string hexColor = null, int witdth = 0) where T : Label, new()
        {
            var result = new T()
            {
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                HeightRequest = 18,
                Style = (Style)Application.Current.Resources["LABEL_ROBOTO_REGULAR_12_44"]
            };
            if (witdth > 0)
            {
                result.WidthRequest = witdth;
            }
            if (!string.IsNullOrEmpty(hexColor))
            {
                result.TextColor = Color.FromHex(hexColor);
            }
            result.SetBinding(Label.TextProperty, bindingProperty);
            return result;
        }

        /// <summary>
        /// Gray (#F2F2F2) clickable stack used as a cell background. It binds a click command only
        /// when onClickBinding is non-empty and is disabled while IsBleConnected is false.
        /// </summary>
        SelectedStackView RenderClickableContainer(string onClickBinding,StackOrientation orien)
        {
            var container = new SelectedStackView()
            {
                BackgroundColor = Color.FromHex("#F2F2F2"),
                Orientation = orien,
                Spacing = 0,
                Padding = 0

            };
            if (!string.IsNullOrEmpty(onClickBinding))
            {
                container.SetBinding(SelectedStackView.OnClickedProperty, onClickBinding);
            }
            container.SetBinding(VisualElement.IsEnabledProperty, "IsBleConnected");
            return container;
        }

        //iconPath, bindingProperty, barLevel is not important in case type is views
        View RenderItemCell(SettingItemViewType type, string bindingTitle, string iconPath, string bindingProperty, string onClickBinding, int barLevel = 0, View[] customViews = null, string barDisplayProperty = null)
        {
            // Builds one cell: a title label, then a horizontal data row with an optional icon,
            // type-specific content and an optional value label. The cell is sized _cellWidth by
            // _cellHeight and taps run onClickBinding.
            var container = RenderClickableContainer(onClickBinding,StackOrientation.Vertical);

            container.Spacing = 0;


            var titleLabel = RenderRegularLabel<Label>(bindingTitle);
            // Title uses the cell padding on the sides and the item margin above and below.
            titleLabel.Margin = new Thickness(_horizontalPadding, _itemVerticalMargin, _horizontalPadding, _itemVerticalMargin);
            container.Children.Add(titleLabel);
            var dataContainer = new StackLayout() { Style = (Style)Application.Current.Resources["STACK_LAYOUT_STYLE"], Orientation = StackOrientation.Horizontal, BackgroundColor = Color.Transparent };


            // An icon is added only when a path is given; Views cells pass an empty string and
            // supply their own icons.
            if (!string.IsNullOrEmpty(iconPath))
            {
                var iconValue = new Image()
                {
                    Source = ImageSource.FromFile(iconPath),
                    Aspect = Aspect.AspectFit,
                    WidthRequest = 25,
                    HeightRequest = 25,
                    Margin = new Thickness(_horizontalPadding, _itemVerticalMargin, _horizontalPadding, _itemVerticalMargin)
                };
                dataContainer.Children.Add(iconValue);
            }


            // Bar adds a LevelBar, Views appends the caller's views, and any other type, such as
            // Text, adds nothing here, leaving only the icon and value label.
            switch (type)
            {
                case SettingItemViewType.Bar:
                    int valueWidthReduce = 30 + 10 + 20 + 20; //30:width of icon, 10 : spacing, 20 : margin, 20 : margin
                    // Worked example: width 375 with padding 13 gives (375 - 39) / 2 - 80 = 88.
                    int barWidth = (ScreenSize[0] - (_horizontalPadding * 3)) / 2 - valueWidthReduce;
                    // Orange bar drawn left to right, with its level bound to bindingProperty and
                    // set as display-only just below.
                    var barLayout = new LevelBar(barLevel, Color.FromHex("#F5A623"), barWidth, LevelBarOrder.LeftToRight, 20)
                    {
                        HeightRequest = 20,
                        WidthRequest = barWidth,
                        VerticalOptions = LayoutOptions.Center,
                        Margin = new Thickness(0, 0, _horizontalPadding, 0)
                    };
                    barLayout.OnInterceptTouchEvent = true;
                    barLayout.IsEnabled = false;
                    barLayout.SetBinding(LevelBar.LevelValueProperty, bindingProperty);
                    dataContainer.Children.Add(barLayout);
                    break;
                case SettingItemViewType.Views:
                    // A null or empty array adds nothing, leaving a title-only cell.
                    if (customViews != null && customViews.Length > 0)
                    {
                        foreach (var item in customViews)
                        {
                            // Views are forced transparent so the cell's gray background shows
                            // through.
                            item.BackgroundColor = Color.Transparent;
                            dataContainer.Children.Add(item);
                        }
                    }
                    break;
                default:
                    break;
            }

            //Check binding property
            string displayProperty = bindingProperty;
            // Only a Bar cell can show a different property in its value label. Every other type
            // reuses bindingProperty, so Views cells, which pass an empty string, get no value
            // label.
            if (type == SettingItemViewType.Bar)
            {
                if (!string.IsNullOrEmpty(barDisplayProperty))
                {
                    displayProperty = barDisplayProperty;
                }
            }
            if (!string.IsNullOrEmpty(displayProperty))
            {
                // Value label centered, at least 30 wide, placed after the bar or icon.
                var valueTextLabel = RenderRegularLabel<Label>(displayProperty);
                valueTextLabel.HorizontalOptions = LayoutOptions.Fill;
                valueTextLabel.MinimumWidthRequest = 30;
                valueTextLabel.HorizontalTextAlignment = TextAlignment.Center;
                dataContainer.Children.Add(valueTextLabel);
            }
            container.Children.Add(dataContainer);
            // Size is set last, so callers that need another width, as the status cells do, set it
            // after this returns.
            container.WidthRequest = _cellWidth;
            container.HeightRequest = _cellHeight;
            return container;
        }

        /// <summary>
        /// Buzzer cell: a volume icon whose image follows BuzzerEnable and a seek bar bound to
        /// BuzzerVolume, capped at BUZZER_VOLUME_MAX and enabled only while connected. The seek bar
        /// is a column width minus 60; for width 375 that is 168 - 60 = 108.
        /// </summary>
        View BuzzerVolumeView()
        {
            Image volumeIcon = new Image()
            {
                Source = ImageSource.FromFile("icon_volume.png"),
                Aspect = Aspect.AspectFit,
                HeightRequest = 25,
                WidthRequest = 25,
                Margin = new Thickness(_horizontalPadding, _itemVerticalMargin, _horizontalPadding, _itemVerticalMargin)
            };
            volumeIcon.SetBinding(Image.SourceProperty, "BuzzerEnable", BindingMode.Default, new ImageDisplayConverter("BuzzerEnable"));

            var seekbar = new ExtendSeekBar(false);
            seekbar.MaxValue = WelmeBex.Bluetooth.WriteSettingCommandID.BUZZER_VOLUME_MAX;
            seekbar.SetBinding(VisualElement.IsEnabledProperty, "IsBleConnected");
            seekbar.SetBinding(ExtendSeekBar.ValueProperty, "BuzzerVolume");
            int seekbarWitdh = (ScreenSize[0] - (_horizontalPadding * 3)) / 2 - 60;
            seekbar.Margin = 0;
            seekbar.HeightRequest = 20;
            seekbar.WidthRequest = seekbarWitdh;

            return RenderItemCell(SettingItemViewType.Views, "LanguageVM.BuzzerVolume", string.Empty, string.Empty, "BuzzerVolumeClicked", 0, new View[] { volumeIcon, seekbar });
        }

        /// <summary>
        /// Builds the lower block of the left column: an ECO/preheat switch cell, then a gray
        /// spacer and a heat-time extension cell, both shown only while IsEcoMode is true. The
        /// stack spacing is 0, so the spacer alone supplies a gap of _cellSpacing.
        /// </summary>
        View EcoAndPreheatModeView()
        {
            var icoModeIcon = new ImageButton()
            {
                Source = ImageSource.FromFile("eco_mode_off.png"),
                Aspect = Aspect.AspectFit,
                WidthRequest = 15,
                Margin = new Thickness(_horizontalPadding, _itemVerticalMargin, _horizontalPadding, _itemVerticalMargin)

            };
            // The eco icon's image follows IsEcoMode through its converter, replacing
            // eco_mode_off.png.
            icoModeIcon.SetBinding(Image.SourceProperty, "IsEcoMode", BindingMode.Default, new ImageDisplayConverter("IsEcoMode"));


            var onEco = RenderRegularLabel<Label>("LanguageVM.ON", "#888888", 25);
            onEco.Margin = new Thickness(5, _horizontalPadding, 5, _horizontalPadding);


            // Preheat toggle: the container and the inner icon both bind SwitchModeClick and
            // IsBleConnected, so a tap on the icon or on the area around it runs the same command.
            var preHeatModeIcon = new SelectedStackView() { Orientation = StackOrientation.Horizontal, WidthRequest = 70, MinimumWidthRequest = 70 };
            preHeatModeIcon.SetBinding(SelectedStackView.OnClickedProperty, "SwitchModeClick");
            preHeatModeIcon.HorizontalOptions = LayoutOptions.FillAndExpand;
            preHeatModeIcon.SetBinding(VisualElement.IsEnabledProperty, "IsBleConnected");
            preHeatModeIcon.Spacing = 0;
            preHeatModeIcon.Margin = 0;
            var innerIcon = new ImageButton()
            {
                Aspect = Aspect.AspectFit,
                WidthRequest = 30
            };
            innerIcon.SetBinding(Image.SourceProperty, "IsPreHeatMode", BindingMode.Default, new ImageDisplayConverter("IsPreHeatMode"));
            innerIcon.SetBinding(ImageButton.OnClickedProperty, "SwitchModeClick");
            innerIcon.SetBinding(VisualElement.IsEnabledProperty, "IsBleConnected");
            preHeatModeIcon.Children.Add(innerIcon);

            // OFF label, 50 wide, whose color then follows IsPreHeatMode through the converter
            // keyed IsPreheatMode.
            var offPreHeat = RenderRegularLabel<Label>("LanguageVM.OFF", "#03AAD6", 50);
            offPreHeat.Margin = new Thickness(5, _horizontalPadding, 5, _horizontalPadding);
            offPreHeat.SetBinding(Label.TextColorProperty, "IsPreHeatMode", BindingMode.Default, new ColorDisplayConverter("IsPreheatMode"));
            preHeatModeIcon.Children.Add(offPreHeat);
            // An empty onClickBinding means this cell binds no click, so only the preheat toggle
            // inside it reacts to taps.
            var ecoSwitchContainer = RenderItemCell(SettingItemViewType.Views, "LanguageVM.ECOPreheatMode", string.Empty, string.Empty, string.Empty, 0, new View[] { icoModeIcon, onEco, preHeatModeIcon });

            // Text cell for the heat-time extension, hidden together with the spacer when eco mode
            // is off.
            var heatTimeExtensionContainer = RenderItemCell(SettingItemViewType.Text, "LanguageVM.HeatTimeExtension", "icon_clock.png", "HeatTimeValueDisplay", "HeatTimeExtensionClick");
            heatTimeExtensionContainer.SetBinding(VisualElement.IsVisibleProperty, "IsEcoMode");

            var spacing = new BoxView();
            spacing.BackgroundColor = Color.FromHex("#F2F2F2");
            spacing.HeightRequest = _cellSpacing;
            spacing.SetBinding(VisualElement.IsVisibleProperty, "IsEcoMode");

            var result = new StackLayout() { Orientation = StackOrientation.Vertical };
            result.BackgroundColor = Color.Transparent;
            result.Spacing = 0;
            result.Children.Add(ecoSwitchContainer);
            result.Children.Add(spacing);
            result.Children.Add(heatTimeExtensionContainer);
            result.Padding = 0;
            return result;
        }
        #endregion

        #region Render Menu

        /// <summary>
        /// Builds the menu section after 800 ms, the last of the three delays: a title over one row
        /// of three image tiles for preset recipes, log chart and optimization. Visibility follows
        /// IsShowContentView.
        /// </summary>
        private async void RenderMenuView(StackLayout containerView)
        {
            await Task.Delay(800);
            menuContainer = new StackLayout() { Style = (Style)Application.Current.Resources["STACK_LAYOUT_STYLE"], Orientation = StackOrientation.Vertical };
            menuContainer.IsVisible = false;
            menuContainer.SetBinding(VisualElement.IsVisibleProperty, "IsShowContentView");
            var menuTitle = new Label()
            {
                Style = (Style)Application.Current.Resources["LABEL_ROBOTO_MEDIUM_16_44"],
                HeightRequest = 20,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(_horizontalPadding, _sessionVerticalMargin, _horizontalPadding, _sessionVerticalMargin),
            };
            menuTitle.SetBinding(Label.TextProperty, "LanguageVM.Menu");
            menuContainer.Children.Add(menuTitle);

            // Only the preset tile depends on the connection: its background and enabled state
            // follow IsBleConnected. The chart and optimization tiles use a fixed background and
            // never have IsEnabled bound.
            var presetItem = RenderMenuButtonView("LanguageVM.ApplyPresetRecipe", "icon_preset.png");
            presetItem.SetBinding(SelectedBackgroundView.OnClickedProperty, "ApplyPresetClick");
            presetItem.SetBinding(VisualElement.IsEnabledProperty, "IsBleConnected");
            var chartItem = RenderMenuButtonView("LanguageVM.LogChart", "icon_chart.png", false);
            chartItem.SetBinding(SelectedBackgroundView.OnClickedProperty, "LogChartClick");
            var optimizationItem = RenderMenuButtonView("LanguageVM.Optimization", "icon_create_new.png", false);
            optimizationItem.SetBinding(SelectedBackgroundView.OnClickedProperty, "OptimizationClick");

            // Row padding and spacing both use _horizontalPadding, the same gaps the tile width
            // below assumes.
            var menuRow = new StackLayout()
            {
                Style = (Style)Application.Current.Resources["STACK_LAYOUT_STYLE"],
                Orientation = StackOrientation.Horizontal,
                Children = {presetItem, chartItem, optimizationItem},
                Padding = new Thickness(_horizontalPadding, 0, _horizontalPadding, 0),
                Spacing = _horizontalPadding,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            menuContainer.Children.Add(menuRow);
            // On iOS the menu takes the last reported load state, like the settings section.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (Device.RuntimePlatform.Equals("iOS"))
                {
                    menuContainer.IsVisible = _contentLoaded;
                }
                containerView.Children.Add(menuContainer);
            });
        }


        /// <summary>
        /// Builds one menu tile: a background image stretched under a vertical stack holding the
        /// icon and a white title. Both children get AbsoluteLayout bounds of (0,0,1,1), with the
        /// content proportional in position and size and the background proportional in size only.
        /// </summary>
        SelectedBackgroundView RenderMenuButtonView(string title, string imageName,bool bindingConnectionState = true)
        {
            // Tile width: screen width minus four paddings, halved. For width 375 and padding 13
            // that is (375 - 52) / 2 = 161.
            int itemWidth = (ScreenSize[0] - (_horizontalPadding * 4)) / 2;
            var stackview = new SelectedBackgroundView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            var buttonBg = new Image
            {
                Aspect = Aspect.Fill,
                WidthRequest = itemWidth,
                MinimumWidthRequest = itemWidth,
            };
            // Connected-state tiles take their background from IsBleConnected through the
            // IsBTConnected converter; the others use a fixed image.
            if (bindingConnectionState)
            {
                buttonBg.SetBinding(Image.SourceProperty, "IsBleConnected", BindingMode.Default, new ImageDisplayConverter("IsBTConnected"));
            }
            else
            {
                buttonBg.Source = ImageSource.FromFile("menu_bg_btn.png");
            }
            AbsoluteLayout.SetLayoutBounds(buttonBg, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(buttonBg, AbsoluteLayoutFlags.SizeProportional);
            stackview.Children.Add(buttonBg);

            //Add image label
            var buttonImage = new Image()
            {
                Source = ImageSource.FromFile(imageName),
                Aspect = Aspect.AspectFit,
                HeightRequest = _menuItemHeight,
                Margin = new Thickness(0, 10, 0, 0)
            };

            var buttonText = RenderRegularLabel<Label>(title);
            buttonText.VerticalOptions = LayoutOptions.CenterAndExpand;
            buttonText.HorizontalOptions = LayoutOptions.Center;
            buttonText.TextColor = Color.White;
            // Stack around the title that takes the space under the icon, so the title centers in
            // it.
            var bottomStackView = new StackLayout() { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, Children = { buttonText } };

            var buttonContentView = RenderStackContainer(StackOrientation.Vertical);
            buttonContentView.BackgroundColor = Color.Transparent;
        
            AbsoluteLayout.SetLayoutBounds(buttonContentView,new Rectangle(0,0,1,1));
            AbsoluteLayout.SetLayoutFlags(buttonContentView,AbsoluteLayoutFlags.All);
            buttonContentView.Children.Add(buttonImage);
            buttonContentView.Children.Add(bottomStackView);
            stackview.Children.Add(buttonContentView);
            return stackview;
        }
        #endregion

        /// <summary>
        /// Maps each NavigationMessage key to its Open method. The message Parameter is cast to the
        /// type that method needs, so a sender passing another type makes the handler throw
        /// InvalidCastException. The blade reset key ignores the parameter.
        /// </summary>
        protected override void SubscribeToMessages()
        {
            base.SubscribeToMessages();
           
            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowBladeResetPopup.ToString(), (NavigationMessage navigationMessage) =>
            {
                OpenBladeResetPopup();
            });
            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowShutdownTimePopup.ToString(), (NavigationMessage navigationMessage) =>
            {
                OpenShutdownTimePopup((InputPopupViewModel)navigationMessage.Parameter);
            });

            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowHeatingConditionsOptimizationScreen.ToString(), (NavigationMessage navigationMessage) =>
            {
                var item = (TopItemsModel)navigationMessage.Parameter;
                OpenHeatingOptimizationScreen(item);
            });

            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowSelectEditHeatCondition.ToString(), (NavigationMessage navigationMessage) =>
            {
                var item = (TopItemsModel)navigationMessage.Parameter;
                OpenEditHeatingConditionScreen(item);
            });
            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowDataGraphScreen.ToString(), (NavigationMessage navigationMessage) =>
            {
                OpenDataGraphScreen((RsItemModel)navigationMessage.Parameter);
            });

            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowRegularComptionTimePopup.ToString(), (NavigationMessage navigationMessage) =>
            {
                OpenRegularCompletionTimePopup((InputPopupViewModel)navigationMessage.Parameter);
            });

            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowHeatLevelPopup.ToString(), (NavigationMessage navigationMessage) =>
            {
                var viewModel = (EditLevelPopupViewModel)navigationMessage.Parameter;
                OpenHeatLevelPopup(viewModel);
            });

            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowPreHeatLevelPopup.ToString(), (NavigationMessage navigationMessage) =>
            {
                var viewModel = (EditLevelPopupViewModel)navigationMessage.Parameter;
                OpenPreHeatLevelPopup(viewModel);
            });

            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowBuzzerVolumePopup.ToString(), (NavigationMessage navigationMessage) =>
            {
                var viewModel = (BuzzerSettingPopupViewModel)navigationMessage.Parameter;
                OpenBuzzerVolumePopup(viewModel);
            });

            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowBatteryWarningPopup.ToString(), (NavigationMessage navigationMessage) =>
            {
                OpenBatteryWarningPopup((SliderPopupViewModel)navigationMessage.Parameter);
            });

            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowBladeUsedWarningPopup.ToString(), (NavigationMessage navigationMessage) =>
            {
                OpenBladeUseWarningPopup((InputPopupViewModel)navigationMessage.Parameter);
            });

            MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowHeatTimePopup.ToString(), (NavigationMessage navigationMessage) =>
            {
                OpenHeatTimePopup((InputPopupViewModel)navigationMessage.Parameter);
            });
        }
        /// <summary>
        /// Removes this page's handler for each key subscribed above, after the base cleanup, and
        /// also names the close-popup and timeout keys.
        /// </summary>
        protected override void UnsubscribeFromMessages()
        {
            base.UnsubscribeFromMessages();
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowBuzzerVolumePopup.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.CloseBuzzerVolumePopup.ToString());

            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowBladeResetPopup.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.CloseBladeResetPopup.ToString());

            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowShutdownTimePopup.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.CloseShutdownTimePopup.ToString());

            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowHeatingConditionsOptimizationScreen.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowSelectEditHeatCondition.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowDataGraphScreen.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowTimeoutPopup.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowRegularComptionTimePopup.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowHeatLevelPopup.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowPreHeatLevelPopup.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowBuzzerVolumePopup.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowBatteryWarningPopup.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowBladeUsedWarningPopup.ToString());
            MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowHeatTimePopup.ToString());
        }
        /// <summary>
        /// Popups go through Rg.Plugins.Popup's PushPopupAsync, a new page built from the view
        /// model passed in the message.
        /// </summary>
        private async void OpenBuzzerVolumePopup(BuzzerSettingPopupViewModel vm)
        {
            await Navigation.PushPopupAsync(new BuzzerSettingPopupPage(vm));
        }
        /// <summary>
        /// The first request builds the page around this screen's view model; later requests push
        /// the stored instance again.
        /// </summary>
        private async void OpenBladeResetPopup()
        {
            if (_bladeResetPopupPage == null)
            {
                _bladeResetPopupPage = new BladeResetPopupPage(_viewModel);
            }
            await Navigation.PushPopupAsync(_bladeResetPopupPage);
        }
        /// <summary>
        /// Input-style popups take the view model from the message and RSIndividualMenu as their
        /// second argument.
        /// </summary>
        private async void OpenShutdownTimePopup(InputPopupViewModel obj)
        {
            await Navigation.PushPopupAsync(new InputPopupPage(obj, eNavigationMessage.RSIndividualMenu));
        }

        private async void OpenRegularCompletionTimePopup(InputPopupViewModel obj)
        {
            await Navigation.PushPopupAsync(new InputPopupPage(obj, eNavigationMessage.RSIndividualMenu));
        }

        private async void OpenHeatLevelPopup(EditLevelPopupViewModel obj)
        {
            await Navigation.PushPopupAsync(new EditLevelPopupPage(obj));
        }

        /// <summary>
        /// Same page type as the heat level popup, with true as the second argument for the preheat
        /// case.
        /// </summary>
        private async void OpenPreHeatLevelPopup(EditLevelPopupViewModel obj)
        {
            await Navigation.PushPopupAsync(new EditLevelPopupPage(obj, true));
        }

        /// <summary>
        /// Optimization, heat-condition editing and data graph open as full screens through
        /// PushAsync, not as popups.
        /// </summary>
        private async void OpenHeatingOptimizationScreen(TopItemsModel item)
        {
            await Navigation.PushAsync(new HeatingConditionsOptimizationScreen(item));
        }
        private async void OpenEditHeatingConditionScreen(TopItemsModel item)
        {
            // Builds the edit-condition screen with true and the item from the message.
            await Navigation.PushAsync(new SelectEditHeatConditionScreen(true, item));
        }
        private async void OpenDataGraphScreen(RsItemModel item)
        {
            await Navigation.PushAsync(new DataGraphScreen(item));
        }

        /// <summary>
        /// The battery warning uses a slider popup, also given RSIndividualMenu.
        /// </summary>
        private async void OpenBatteryWarningPopup(SliderPopupViewModel obj)
        {
            await Navigation.PushPopupAsync(new EditSliderPopupPage(obj, eNavigationMessage.RSIndividualMenu));
        }

        private async void OpenBladeUseWarningPopup(InputPopupViewModel obj)
        {
            await Navigation.PushPopupAsync(new InputPopupPage(obj, eNavigationMessage.RSIndividualMenu));
        }

        private async void OpenHeatTimePopup(InputPopupViewModel obj)
        {
            await Navigation.PushPopupAsync(new InputPopupPage(obj, eNavigationMessage.RSIndividualMenu));
        }

        /// <summary>
        /// On iOS, installs a DidLoadContent callback that waits on a worker task, then on the main
        /// thread hides the spinner when loaded, shows status only when loaded and connected, and
        /// shows settings and menu when loaded. Then, on every platform, announces
        /// RSIndividualMenuAppearing.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (Device.RuntimePlatform.Equals("iOS"))
            {
                if (_viewModel != null)
                {
                    _viewModel.DidLoadContent = (bool didLoad) =>
                       {
                           Task.Run(async () =>
                           {
                               // The 600 ms wait matches the settings section's build delay, so on
                               // an early callback at least the status and settings containers
                               // exist. Any container still null is skipped by the checks below
                               // and takes the stored load state when it is added.
                               await Task.Delay(600);
                               Action loadingAction = () =>
                               {
                                   // Stored first, so sections added after this run still pick up
                                   // the reported state.
                                   _contentLoaded = didLoad;
                                   if (loadingView != null)
                                   {
                                       loadingView.IsVisible = !didLoad;
                                   }
                                   if (statusContainer != null)
                                   {
                                       // Status needs both a finished load and an active
                                       // connection, the same condition as its IsBleConnected
                                       // binding.
                                       statusContainer.IsVisible = didLoad && _viewModel.IsBleConnected;
                                   }
                                   if (settingContainer != null)
                                   {
                                       settingContainer.IsVisible = didLoad;
                                   }
                                   if (menuContainer != null)
                                   {
                                       menuContainer.IsVisible = didLoad;
                                   }
                               };
                               // Visibility changes are queued to the UI thread because this code
                               // runs inside Task.Run.
                               Device.BeginInvokeOnMainThread(loadingAction);
                           });
                       };
                }
            }
            MessagingCenter.Send<NavigationMessage>(new NavigationMessage(), eNavigationMessage.RSIndividualMenuAppearing.ToString());
        }
        /// <summary>
        /// On iOS, clears the load callback so the view model no longer holds this page's handler
        /// while it is hidden; then announces RSIndividualMenuDisAppearing on every platform.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (Device.RuntimePlatform.Equals("iOS"))
            {
                if (_viewModel != null)
                {
                    _viewModel.DidLoadContent = null;
                }
            }

            MessagingCenter.Send<NavigationMessage>(new NavigationMessage(), eNavigationMessage.RSIndividualMenuDisAppearing.ToString());
        }
    }
}
