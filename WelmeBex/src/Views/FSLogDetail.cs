/*
 * Builds the detail screen for one fusion splicer log. The constructor hands the item and the log
 * to an FSLogDetailViewModel. The first read of ContentView builds a loading view and a hidden
 * content stack, and the view model's IsShowLoadingView and IsShowContentView flags switch between
 * them. RenderInfoView fills the content stack after a short pause with three blocks: the header
 * frame, the single-fibre results frame and the two-tab per-fibre table. Values and captions reach
 * these blocks through bindings, while sizes and positions are computed once at build time from
 * ScreenSize, the platform and IsSingleLine. On iOS, OnAppearing installs a DidLoadContent
 * callback that later swaps the loading view for the info block, and on all platforms appearing
 * and disappearing are announced through MessagingCenter.
 */
using WelmeBex.Models;
using WelmeBex.Utils;
using WelmeBex.ViewModels;
using WelmeBex.Views.Customs;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using ImageButton = WelmeBex.Views.Customs.ImageButton;

namespace WelmeBex.Views
{
    /// <summary>
    /// Detail page for one fusion splicer log entry. The header rows are always shown, followed by
    /// either the single-fibre results or the two-tab per-fibre table, chosen by IsSingleLine.
    /// </summary>
    public class FSLogDetail : ScreenTemplate
    {
        // Constants
        private const int ROW_SPACING = 2;
        /// <summary>
        /// Full header row height. Compact multi-fibre screens use MENU_ROW_HEIGHT_MULTI (19)
        /// instead, and both tab header rows use this value directly.
        /// </summary>
        private const int MENU_ROW_HEIGHT_MULTI_TITLE = 28;
        /// <summary>
        /// Per-fibre list row height on screens 359 wide or narrower. It is also the compact height
        /// of the header rows.
        /// </summary>
        private const int MENU_ROW_HEIGHT_MULTI = 19;
        /// <summary>
        /// List row height on screens wider than 359. It is also the coordinates box height on
        /// compact multi-fibre screens.
        /// </summary>
        private const int MENU_ROW_HEIGHT_MULTI_BIG_SCREEN = 20;
        /// <summary>
        /// Caption column width for header rows on screens wider than 330, and for the first tab's
        /// loss column above 320 wide. LABEL_WIDTH_SMALL applies below those thresholds.
        /// </summary>
        private const int LABEL_WIDTH = 110;
        private const int LABEL_WIDTH_SMALL = 70;
        /// <summary>
        /// Width of the fibre number column in both tabs. It is also subtracted from the screen
        /// width for the coordinates box and for the second tab's four data headings.
        /// </summary>
        private const int LABEL_NO_WIDTH = 40;
        private const int LABEL_CONNECTION_WIDTH = 110;
        /// <summary>
        /// Fixed caption width in the single-fibre results. Unlike the header captions, it has no
        /// narrow-screen variant.
        /// </summary>
        private const int LABEL_WIDTH_RESULT = 180;
        /// <summary>
        /// Left indent of captions. It is also the tall-screen value of _sessionVerticalMargin and
        /// _cellSpacing.
        /// </summary>
        private const int LABEL_MARGIN = 10;
        /// <summary>
        /// Outer margin of the frames. The two side margins add up to 30, which is why widths
        /// elsewhere subtract 30 from the screen width.
        /// </summary>
        private const int LAYOUT_MARGIN = 15;
        /// <summary>
        /// Kept as a field so the tab strip created in RenderInfoView stays reachable from the
        /// page.
        /// </summary>
        ExtendedScrollView tabButtons;


        /// <summary>
        /// Created lazily by the ViewModel getter. The constructor reaches it through that getter
        /// first, so later direct uses of the field find an instance.
        /// </summary>
        FSLogDetailViewModel _viewModel;

        /// <summary>
        /// Computed from ScreenSize[0] on each read. No value is cached.
        /// </summary>
        int _horizontalPadding
        {
            get
            {
                // Width breakpoint: screens 350 or wider get 13 units of side padding, narrower
                // ones get 5.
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
        /// Vertical gap between sessions: 10 on tall screens and 5 otherwise, with the same
        /// breakpoint as the other spacing properties.
        /// </summary>
        int _sessionVerticalMargin
        {
            get
            {
                // Height breakpoint shared by the spacing properties: 640 or taller counts as a
                // large screen.
                if (ScreenSize[1] >= 640)
                {
                    return LABEL_MARGIN;
                }
                else
                {
                    return 5;
                }
            }
        }
        /// <summary>
        /// Vertical gap around an item: 5 on tall screens and 2 otherwise. _cellHeight adds it on
        /// both sides.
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
        /// Same breakpoint and values as _sessionVerticalMargin.
        /// </summary>
        int _cellSpacing
        {
            get
            {
                if (ScreenSize[1] >= 640)
                {
                    return LABEL_MARGIN;
                }
                else
                {
                    return 5;
                }
            }
        }
        int _cellHeight
        {
            get
            {
                // For example, 55 + 2 * 5 = 65 on tall screens and 55 + 2 * 2 = 59 otherwise.
                return 55 + (2 * _itemVerticalMargin);
            }
        }
        int _cellWidth
        {
            get
            {
                // Two cells share the width with three paddings between and around them. For
                // example, (360 - 3 * 13) / 2 = 160, using integer division.
                return (ScreenSize[0] - (_horizontalPadding * 3)) / 2;
            }
        }
        /// <summary>
        /// Returns MENU_ROW_HEIGHT_MULTI_BIG_SCREEN (20) whatever the screen size.
        /// </summary>
        int _menuItemHeight
        {
            get
            {
                return MENU_ROW_HEIGHT_MULTI_BIG_SCREEN;
            }
        }



        #region RenderRoot
        /// <summary>
        /// Holds the tree built by InitContent. It stays null until ContentView is first read.
        /// </summary>
        private View _content;

        /// <summary>
        /// Assigned in InitContent and toggled by the iOS DidLoadContent callback in OnAppearing,
        /// which checks it for null first.
        /// </summary>
        StackLayout loadingView;
        /// <summary>
        /// Assigned only inside RenderInfoView after its delay, so it is null until then.
        /// </summary>
        StackLayout infoContainer;

        /// <summary>
        /// Builds the refresh control for the right side of the header. Taps on the icon or its
        /// surrounding stack go to the view model's RefreshCommandClick binding.
        /// </summary>
        protected override View ViewRenderRightHeaderItem()
        {

            // Starts with the off icon. The Source binding below replaces it once the binding
            // context supplies IsBleConnected.
            var refreshButton = new ImageButton()
            {
                Source = ImageSource.FromFile("ic_refresh_off.png"),
                Aspect = Aspect.AspectFit,
                WidthRequest = 25,
                Margin = 0,
            };
            // The icon is chosen from IsBleConnected through the converter, and the button is
            // disabled while not connected. Both the button and its surrounding stack bind
            // RefreshCommandClick.
            refreshButton.SetBinding(Image.SourceProperty,
                                   "IsBleConnected",
                                   converter: new Converter.ImageDisplayConverter("EnableRefreshRS", null));
            refreshButton.SetBinding(VisualElement.IsEnabledProperty, "IsBleConnected");
            refreshButton.SetBinding(ImageButton.OnClickedProperty, "RefreshCommandClick");
            refreshButton.VerticalOptions = LayoutOptions.CenterAndExpand;
            refreshButton.HorizontalOptions = LayoutOptions.Center;

            // The returned stack, not the button alone, is the header item, so taps anywhere in
            // its 13-unit margin area also refresh.
            var refreshContainer = new SelectedStackView()
            {
                Style = (Style)Application.Current.Resources["STACK_LAYOUT_STYLE"],
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = 13,
                BackgroundColor = Color.Transparent
            };
            if (Utils.Utils.IsIOS)
            {
                // On iOS the tappable stack gets a fixed 30-unit width.
                refreshContainer.WidthRequest = 30;
            }
            refreshContainer.SetBinding(SelectedStackView.OnClickedProperty, "RefreshCommandClick");
            refreshContainer.Children.Add(refreshButton);
            return refreshContainer;
        }

        /// <summary>
        /// Order matters here. The ViewModel getter creates the view model, SetRsItemModel receives
        /// the item with false, GetData then loads the log, and AddLoadingIcon runs last.
        /// </summary>
        public FSLogDetail(FsItemModel item, FusionSplicerLog fslog)
        {
            (ViewModel as FSLogDetailViewModel).SetRsItemModel(item, false);
            // Uses the field directly. It is non-null here only because the previous line went
            // through the ViewModel getter.
            _viewModel.GetData(fslog);
            AddLoadingIcon();

        }

        /// <summary>
        /// InitContent contains no await, so it completes synchronously and reading Result returns
        /// straight away with the finished tree.
        /// </summary>
        public override View ContentView
        {
            get
            {
                // The content tree is built once and cached, so every later read of ContentView
                // returns the same tree.
                if (_content == null)
                    _content = InitContent().Result;

                return _content;
            }
        }

        /// <summary>
        /// Lazily creates the page's FSLogDetailViewModel. Later reads return the same instance.
        /// </summary>
        public override TemplateViewModel ViewModel
        {
            get
            {
                if (_viewModel == null)
                    _viewModel = new FSLogDetailViewModel();
                return _viewModel;
            }
        }

        public override void PageRemoved()
        {
            base.PageRemoved();
            // Releases view model subscriptions when the page leaves the stack. OnDisappearing
            // alone does not do this.
            _viewModel.UnSubscribe();
        }

        /// <summary>
        /// Marked async but contains no await, so it runs to completion on the caller's thread. The
        /// returned task is already finished when ContentView reads Result.
        /// </summary>
        async Task<View> InitContent()
        {
            // The spinner sits in its own stack so that one visibility binding can hide the whole
            // loading area.
            var loadingContent = new LoadingView()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            };

            // Only on iOS does the spinner's rotation follow IsShowLoadingView. Elsewhere
            // ExecuteRotation is not set here.
            if (Utils.Utils.IsIOS)
            {
                loadingContent.SetBinding(LoadingView.ExecuteRotationProperty, "IsShowLoadingView");
            }

            // Centres and expands within the outer stack, so the spinner sits in the middle of the
            // page area.
            loadingView = new StackLayout()
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Children = { loadingContent }

            };
            // The loading view and the content swap through IsShowLoadingView and
            // IsShowContentView on the view model.
            loadingView.SetBinding(IsVisibleProperty, "IsShowLoadingView");
            // On iOS the loading view starts visible whatever the bound IsShowLoadingView holds at
            // this point. The DidLoadContent callback hides it later.
            if (Device.RuntimePlatform.Equals("iOS"))
            {
                loadingView.IsVisible = true;
            }



            // Starts hidden. The binding on the next line takes over once a binding context is
            // present.
            var content = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                IsVisible = false,
            };
            content.SetBinding(IsVisibleProperty, "IsShowContentView");




            // Only starts the delayed build. The content stack is still empty when the container
            // is returned.
            RenderInfoView(content);
            // Outer container that fills the page. The loading view and the content stack are
            // stacked in it with no spacing.
            var stack_container = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0

            };
            // The loading view is added before the content, so it sits above the content area if
            // both happen to be visible.
            stack_container.Children.Add(loadingView);
            stack_container.Children.Add(content);
            stack_container.VerticalOptions = LayoutOptions.FillAndExpand;
            stack_container.HorizontalOptions = LayoutOptions.FillAndExpand;
            return stack_container;

        }
        /// <summary>
        /// Builds the whole info block after the delay and posts it to the main thread to attach.
        /// The container argument is the hidden content stack created in InitContent.
        /// </summary>
        async void RenderInfoView(StackLayout container)
        {
            // RenderInfoView is not awaited by InitContent, so InitContent returns the container
            // holding only the loading view and the still-empty content stack. The info rows are
            // built after this pause and added later.
            await Task.Delay(500);
            // White block that collects the header frame, the single-fibre frame and the table
            // frame, in that order.
            infoContainer = new StackLayout()
            {
                Style = (Style)Application.Current.Resources["STACK_LAYOUT_STYLE"],
                Orientation = StackOrientation.Vertical,
                Padding = 0,
            };
            infoContainer.BackgroundColor = Color.White;

            // Bold title of the header frame. It is placed alone in the grey summary row.
            var label7 = new BaseLabel()
            {
                FontSize = 12,
                Margin = new Thickness(LABEL_MARGIN, 0, 0, 0),
                Font = Font.SystemFontOfSize(12).WithAttributes(FontAttributes.Bold)
            };
            // The title text comes from the language view model, and so do the other captions on
            // this page.
            label7.SetBinding(Label.TextProperty, "LanguageVM.SpliceResultSummary");
            // Time caption. It is 110 wide on screens over 330 and 70 otherwise, the same rule as
            // the other header captions.
            var label8 = new BaseLabel()
            {
                FontSize = 12,
                WidthRequest = ScreenSize[0] > 330 ? LABEL_WIDTH : LABEL_WIDTH_SMALL,
                Margin = new Thickness(LABEL_MARGIN, 0, 0, 0),
            };
            label8.SetBinding(Label.TextProperty, "LanguageVM.Time");
            // The value side expands to take the rest of the row width after the caption.
            var value8 = new BaseLabel()
            {
                FontSize = 13,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            // LogTime, LogMode, LogError and LogMemo are read from the view model as display text
            // with no converter.
            value8.SetBinding(Label.TextProperty, "LogTime");

            var label9 = new BaseLabel()
            {
                FontSize = 12,
                WidthRequest = ScreenSize[0] > 330 ? LABEL_WIDTH : LABEL_WIDTH_SMALL,
                Margin = new Thickness(LABEL_MARGIN, 0, 0, 0),
            };
            label9.SetBinding(Label.TextProperty, "LanguageVM.Mode");

            var value9 = new BaseLabel()
            {
                FontSize = 13,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            value9.SetBinding(Label.TextProperty, "LogMode");

            var label10 = new BaseLabel()
            {
                FontSize = 12,
                WidthRequest = ScreenSize[0] > 330 ? LABEL_WIDTH : LABEL_WIDTH_SMALL,
                Margin = new Thickness(LABEL_MARGIN, 0, 0, 0),
            };
            label10.SetBinding(Label.TextProperty, "LanguageVM.Error");
            // The error value is drawn in red whatever text it holds.
            var value10 = new BaseLabel()
            {
                FontSize = 13,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.Red
            };
            value10.SetBinding(Label.TextProperty, "LogError");

            var label11 = new BaseLabel()
            {
                FontSize = 12,
                WidthRequest = ScreenSize[0] > 330 ? LABEL_WIDTH : LABEL_WIDTH_SMALL,
                Margin = new Thickness(LABEL_MARGIN, 0, 0, 0),
            };
            label11.SetBinding(Label.TextProperty, "LanguageVM.Memo");

            var value11 = new BaseLabel()
            {
                FontSize = 13,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            value11.SetBinding(Label.TextProperty, "LogMemo");


            // The location caption and value are vertically centred inside the tappable location
            // row.
            var label12 = new BaseLabel()
            {
                FontSize = 12,
                WidthRequest = ScreenSize[0] > 330 ? LABEL_WIDTH : LABEL_WIDTH_SMALL,
                Margin = new Thickness(LABEL_MARGIN, 0, 0, 0),
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            label12.SetBinding(Label.TextProperty, "LanguageVM.Location");
            var value12 = new BaseLabel()
            {
                FontSize = 13,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
            };
            // LocationValueLabel fills the value side of the row. LongLocation and LatLocation
            // appear separately in the coordinates strip.
            value12.SetBinding(Label.TextProperty, "LocationValueLabel");

            // The longitude and latitude labels sit side by side. Only the first has a left
            // indent, so the second follows straight after it.
            var value13 = new BaseLabel()
            {
                FontSize = 12,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(LABEL_MARGIN, 0, 0, 0),
                FontAttributes = FontAttributes.Bold
            };
            value13.SetBinding(Label.TextProperty, "LongLocation");

            var value14 = new BaseLabel()
            {
                FontSize = 12,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 0, 0, 0),
                FontAttributes = FontAttributes.Bold
            };
            value14.SetBinding(Label.TextProperty, "LatLocation");


            // The outline is light grey on iOS and black elsewhere. Every frame and list separator
            // on this page follows that same rule.
            var frameSSMFLog = new Frame
            {
                OutlineColor = Device.OS == TargetPlatform.iOS ? Color.FromHex("#E2E2E2") : Color.FromHex("#000000"),
                Margin = new Thickness(LAYOUT_MARGIN, LAYOUT_MARGIN, LAYOUT_MARGIN, 0),
                Padding = 0,
                CornerRadius = 0,
                HasShadow = false,
                MinimumHeightRequest = 200,
            };

            // Grey title row. Its height is 19 only when the width is under 361, the height is
            // under 640 and the log is multi-fibre, and 28 otherwise. For example, a 360 x 600
            // multi-fibre screen gives 19, and the same screen with a single-fibre log gives 28.
            var rowSummary = new StackLayout
            {
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.FromHex("#F2F2F2"),
                HeightRequest = ScreenSize[0] < 361 && ScreenSize[1] < 640 && !_viewModel.IsSingleLine ? MENU_ROW_HEIGHT_MULTI : MENU_ROW_HEIGHT_MULTI_TITLE,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children =
                {
                    label7,
                }
            };
            // Uses the same compact-height rule as the summary row.
            var rowTime = new StackLayout
            {
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 0, 0, 0),
                HeightRequest = ScreenSize[0] < 361 && ScreenSize[1] < 640 && !_viewModel.IsSingleLine ? MENU_ROW_HEIGHT_MULTI : MENU_ROW_HEIGHT_MULTI_TITLE,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children =
                {
                    label8,
                    value8,
                }
            };
            // The mode row is placed in the absolute layout below without its own layout bounds,
            // so it keeps the layout's default top-left position and its natural size.
            var rowMode = new StackLayout
            {
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                HeightRequest = ScreenSize[0] < 361 && ScreenSize[1] < 640 && !_viewModel.IsSingleLine ? MENU_ROW_HEIGHT_MULTI : MENU_ROW_HEIGHT_MULTI_TITLE,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children =
                {
                    label9,
                    value9,
                }
            };
            // Error row. Its bounds inside the absolute layout are chosen below from the screen
            // size and IsSingleLine.
            var rowError = new StackLayout
            {
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                HeightRequest = ScreenSize[0] < 361 && ScreenSize[1] < 640 && !_viewModel.IsSingleLine ? MENU_ROW_HEIGHT_MULTI : MENU_ROW_HEIGHT_MULTI_TITLE,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children =
                {
                    label10,
                    value10,
                }
            };
            // The memo row is in the tree for every log, but it is visible only for single-fibre
            // logs. IsSingleLine is read once, here.
            var rowMemo = new StackLayout
            {
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                HeightRequest = ScreenSize[0] < 361 && ScreenSize[1] < 640 && !_viewModel.IsSingleLine ? MENU_ROW_HEIGHT_MULTI : MENU_ROW_HEIGHT_MULTI_TITLE,
                Children =
                {
                    label11,
                    value11,
                },
                VerticalOptions = LayoutOptions.EndAndExpand,
                IsVisible = _viewModel.IsSingleLine,
            };
            // Holds the two coordinate labels in a row. It is wrapped below in a grey container
            // and then in a bordered box.
            var stackCoordinates = new StackLayout
            {
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    value13,
                    value14
                },
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            // Tapping anywhere on the location row invokes the LocationClicked binding.
            var rowLocation = new SelectedStackView
            {
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                HeightRequest = ScreenSize[0] < 361 && ScreenSize[1] < 640 && !_viewModel.IsSingleLine ? MENU_ROW_HEIGHT_MULTI : MENU_ROW_HEIGHT_MULTI_TITLE,
                Children =
                {
                    label12,
                    value12,
                },
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            rowLocation.SetBinding(SelectedStackView.OnClickedProperty, "LocationClicked");

            // Fixed at 28 high inside a border box that is 29 high, or 20 high on compact
            // multi-fibre screens.
            var stackCoordinatesContainer = new StackLayout
            {
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                HeightRequest = 28,
                Children =
                {
                    stackCoordinates,
                },
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = 0,
                BackgroundColor = Color.FromHex("#F2F2F2"),
            };

            // Its own height is 20 on compact multi-fibre screens and 29 otherwise, while the
            // layout bounds set below ask for 28.
            var coordinatesBorder = new BorderStackView()
            {
                Children =
                {
                    stackCoordinatesContainer,
                },
                HeightRequest = ScreenSize[0] < 361 && ScreenSize[1] < 640 && !_viewModel.IsSingleLine ? MENU_ROW_HEIGHT_MULTI_BIG_SCREEN : 29,
                Margin = 0,
                Padding = 0,
                IsBorder = true,
                BackgroundColor = Color.FromHex("#F2F2F2"),
            };
            // The coordinates strip appears only while PopUpVisible is true. Tapping the location
            // row triggers LocationClicked.
            coordinatesBorder.SetBinding(VisualElement.IsVisibleProperty, "PopUpVisible");

            // Separator between the time row and the absolute block.
            var lineSummary = new LineHorizontal();
            // Separator between the mode and error rows, positioned by the bounds chosen below.
            var lineMode = new LineHorizontal();
            // The memo line and memo row appear only for single-fibre logs, matching rowMemo.
            var lineMemo = new LineHorizontal() { IsVisible = _viewModel.IsSingleLine };
            // Separator between the absolute block and the location row.
            var lineBottom = new LineHorizontal();

            AbsoluteLayout.SetLayoutFlags(lineMode, AbsoluteLayoutFlags.PositionProportional);
            // With All flags, every bound of the error row is a fraction of the layout, so the
            // width and height of 1 used below make the row as large as the layout itself.
            AbsoluteLayout.SetLayoutFlags(rowError, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutFlags(lineMemo, AbsoluteLayoutFlags.PositionProportional);
            // PositionProportional makes x and y fractions of the layout while width and height
            // stay absolute. The line sits two thirds of the way down and spans the screen minus
            // 30.
            AbsoluteLayout.SetLayoutBounds(lineMemo, new Rectangle(0, 0.66, ScreenSize[0] - 30, 1));
            AbsoluteLayout.SetLayoutFlags(rowMemo, AbsoluteLayoutFlags.All);
            // With All flags, (0, 1, 1, 1) means full width and full height anchored at the bottom
            // edge.
            AbsoluteLayout.SetLayoutBounds(rowMemo, new Rectangle(0, 1, 1, 1));
            AbsoluteLayout.SetLayoutFlags(coordinatesBorder, AbsoluteLayoutFlags.YProportional);
            // This test uses height under 641 while the row heights use under 640. A screen
            // exactly 640 high therefore gets the compact positions here but the full 28-unit
            // rows.
            if (ScreenSize[0] < 361 && ScreenSize[1] < 641 && !_viewModel.IsSingleLine)
            {
                // YProportional leaves x, width and height absolute. For example, on a 360-wide
                // screen the box is 360 - 40 = 320 wide, 28 high, and 5 in from the left.
                AbsoluteLayout.SetLayoutBounds(coordinatesBorder, new Rectangle(5, 0.45, ScreenSize[0] - LABEL_NO_WIDTH, 28));
                // On compact screens the mode line and the error row both sit at the middle.
                AbsoluteLayout.SetLayoutBounds(lineMode, new Rectangle(0, 0.5, ScreenSize[0] - 30, 1));
                AbsoluteLayout.SetLayoutBounds(rowError, new Rectangle(0, 0.5, 1, 1));
                // Multi-fibre layouts push the error row's content to the bottom of its area. The
                // single-fibre branch keeps the CenterAndExpand set at construction.
                rowError.VerticalOptions = LayoutOptions.EndAndExpand;
            }
            else
            {
                // Outside compact multi-fibre screens, the coordinates box sits three quarters of
                // the way down instead of at 0.45.
                AbsoluteLayout.SetLayoutBounds(coordinatesBorder, new Rectangle(5, 0.75, ScreenSize[0] - LABEL_NO_WIDTH, 28));
                if (!_viewModel.IsSingleLine)
                {
                    AbsoluteLayout.SetLayoutBounds(lineMode, new Rectangle(0, 0.5, ScreenSize[0] - 30, 1));
                    // A multi-fibre log on a larger screen hides the memo, so the error row moves
                    // lower to two thirds while the mode line stays at the middle.
                    AbsoluteLayout.SetLayoutBounds(rowError, new Rectangle(0, 0.66, 1, 1));
                    rowError.VerticalOptions = LayoutOptions.EndAndExpand;
                }
                else
                {
                    // A single-fibre log shows mode, error and memo in thirds, with lines at 0.33
                    // and 0.66.
                    AbsoluteLayout.SetLayoutBounds(lineMode, new Rectangle(0, 0.33, ScreenSize[0] - 30, 1));
                    // In the single-fibre layout the error row sits at the middle. The memo line
                    // placed at 0.66 earlier separates it from the memo row.
                    AbsoluteLayout.SetLayoutBounds(rowError, new Rectangle(0, 0.5, 1, 1));
                }
            }

            // Children are drawn in this order, so coordinatesBorder, added last, appears on top
            // of the rows where they overlap.
            var absoluteRows = new AbsoluteLayout
            {
                Children =
                {
                    rowMode,
                    lineMode,
                    rowError,
                    lineMemo,
                    rowMemo,
                    coordinatesBorder,
                },
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            // Wraps the absolute layout so that it can be given a HeightRequest, which the branch
            // below chooses.
            var stackAbsolute = new StackLayout
            {
                Children =
                {
                    absoluteRows,
                },
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.StartAndExpand,
            };
            if (Utils.Utils.IsIOS)
            {
                // The absolute rows have no intrinsic height, so this request decides how much of
                // them shows. The value is 38 for compact multi-fibre, 56 for other multi-fibre on
                // iOS, and 84 for single-fibre.
                stackAbsolute.HeightRequest = ScreenSize[0] < 361 && ScreenSize[1] < 641 && !_viewModel.IsSingleLine ? 38 : !_viewModel.IsSingleLine ? 56 : 84;
            }
            else if (ScreenSize[0] >= 360 && ScreenSize[1] > 592)
            {
                // This branch is Android at least 360 wide and over 592 high. A 360 x 600
                // multi-fibre screen gets 53.
                stackAbsolute.HeightRequest = ScreenSize[0] < 361 && ScreenSize[1] < 641 && !_viewModel.IsSingleLine ? 53 : 84;
            }
            else
            {
                // Covers the remaining cases, such as Android screens narrower than 360 or at most
                // 592 high: 38 for compact multi-fibre and 84 otherwise. For example, a 320 x 560
                // multi-fibre screen gives 38.
                stackAbsolute.HeightRequest = ScreenSize[0] < 361 && ScreenSize[1] < 641 && !_viewModel.IsSingleLine ? 38 : 84;
            }

            // Header frame order: title, time, separator, the absolute block (mode, error, memo,
            // coordinates), separator, then location.
            frameSSMFLog.Content = new StackLayout
            {
                Padding = 0,
                Spacing = 0,
                Margin = 0,
                Children =
                {
                    rowSummary,
                    rowTime,
                    lineSummary,
                    stackAbsolute,
                    lineBottom,
                    rowLocation,
                }
            };

            // The header frame is added first, so it stays above both result blocks.
            infoContainer.Children.Add(frameSSMFLog);

            // Title of the single-fibre frame, shown on a grey band.
            var labelSpliceData = new BaseLabel()
            {
                FontSize = 12,
                Margin = new Thickness(LABEL_MARGIN, 0, 0, 0),
                Font = Font.SystemFontOfSize(12).WithAttributes(FontAttributes.Bold),
            };
            labelSpliceData.SetBinding(Label.TextProperty, "LanguageVM.SpliceData");

            // Result captions use a fixed 180 width with no small-screen variant.
            var labelConnectionLoss = new BaseLabel()
            {
                FontSize = 12,
                WidthRequest = LABEL_WIDTH_RESULT,
                Margin = new Thickness(LABEL_MARGIN, 0, 0, 0),
            };
            labelConnectionLoss.SetBinding(Label.TextProperty, "LanguageVM.ConnectionLoss");
            // The text passes through StringDisplayConverter with the Decibel argument. The angle
            // and axis gap values below use Degree and Micromet in the same way.
            var valueConnectionLoss = new BaseLabel()
            {
                FontSize = 13,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            valueConnectionLoss.SetBinding(Label.TextProperty, "ConnectionLoss", converter: new Converter.StringDisplayConverter("Decibel"));
            // The text turns to the error colour through the converter when ConnectionLossError is
            // set. The same pattern follows for each single-fibre value.
            valueConnectionLoss.SetBinding(Label.TextColorProperty, "ConnectionLossError", converter: new Converter.StringDisplayConverter("SingleLineError"));

            var labelLeftFaceAngle = new BaseLabel()
            {
                FontSize = 12,
                WidthRequest = LABEL_WIDTH_RESULT,
                Margin = new Thickness(LABEL_MARGIN, 0, 0, 0),
            };
            labelLeftFaceAngle.SetBinding(Label.TextProperty, "LanguageVM.LeftFaceAngle");
            var valueLeftFaceAngle = new BaseLabel()
            {
                FontSize = 13,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            valueLeftFaceAngle.SetBinding(Label.TextProperty, "LeftFaceAngle", converter: new Converter.StringDisplayConverter("Degree"));
            // The left and right face angles take their colour from CleaveLeftError and
            // CleaveRightError respectively, and the fibre angle from FiberAngleError.
            valueLeftFaceAngle.SetBinding(Label.TextColorProperty, "CleaveLeftError", converter: new Converter.StringDisplayConverter("SingleLineError"));

            var labelRightFaceAngle = new BaseLabel()
            {
                FontSize = 12,
                WidthRequest = LABEL_WIDTH_RESULT,
                Margin = new Thickness(LABEL_MARGIN, 0, 0, 0),
            };
            labelRightFaceAngle.SetBinding(Label.TextProperty, "LanguageVM.RightFaceAngle");
            var valueRightFaceAngle = new BaseLabel()
            {
                FontSize = 13,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            valueRightFaceAngle.SetBinding(Label.TextProperty, "RightFaceAngle", converter: new Converter.StringDisplayConverter("Degree"));
            valueRightFaceAngle.SetBinding(Label.TextColorProperty, "CleaveRightError", converter: new Converter.StringDisplayConverter("SingleLineError"));

            var labelFiberAngle = new BaseLabel()
            {
                FontSize = 12,
                WidthRequest = LABEL_WIDTH_RESULT,
                Margin = new Thickness(LABEL_MARGIN, 0, 0, 0),
            };
            labelFiberAngle.SetBinding(Label.TextProperty, "LanguageVM.FiberAngle");
            var valueFiberAngle = new BaseLabel()
            {
                FontSize = 13,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            valueFiberAngle.SetBinding(Label.TextProperty, "FiberAngle", converter: new Converter.StringDisplayConverter("Degree"));
            valueFiberAngle.SetBinding(Label.TextColorProperty, "FiberAngleError", converter: new Converter.StringDisplayConverter("SingleLineError"));

            var labelAxisGapClad = new BaseLabel()
            {
                FontSize = 12,
                WidthRequest = LABEL_WIDTH_RESULT,
                Margin = new Thickness(LABEL_MARGIN, 0, 0, 0),
            };
            labelAxisGapClad.SetBinding(Label.TextProperty, "LanguageVM.CompositeAxisGapClad");
            var valueAxisGapClad = new BaseLabel()
            {
                FontSize = 13,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            valueAxisGapClad.SetBinding(Label.TextProperty, "CompositeAxisGapClad", converter: new Converter.StringDisplayConverter("Micromet"));
            // The clad axis gap takes its colour from OffsetCladError.
            valueAxisGapClad.SetBinding(Label.TextColorProperty, "OffsetCladError", converter: new Converter.StringDisplayConverter("SingleLineError"));

            var labelAxisGapCore = new BaseLabel()
            {
                FontSize = 12,
                WidthRequest = LABEL_WIDTH_RESULT,
                Margin = new Thickness(LABEL_MARGIN, 0, 0, 0),
            };
            labelAxisGapCore.SetBinding(Label.TextProperty, "LanguageVM.CompositeAxisGapCore");
            var valueAxisGapCore = new BaseLabel()
            {
                FontSize = 13,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            // Core axis gap has no error-colour binding, so it always shows in the default colour.
            valueAxisGapCore.SetBinding(Label.TextProperty, "CompositeAxisGapCore", converter: new Converter.StringDisplayConverter("Micromet"));

            // The single-fibre summary and the multi-fibre table are mutually exclusive by
            // IsSingleLine, which is read once at build time.
            var frameSingleLine = new Frame
            {
                OutlineColor = Device.OS == TargetPlatform.iOS ? Color.FromHex("#E2E2E2") : Color.FromHex("#000000"),
                Margin = new Thickness(LAYOUT_MARGIN),
                Padding = 0,
                CornerRadius = 0,
                HasShadow = false,
                IsVisible = _viewModel.IsSingleLine,
                Content = new StackLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Padding = 0,
                    Spacing = 0,
                    Margin = 0,
                    Children =
                    {
                        new StackLayout
                        {
                            // Grey title band, 28 high, holding only the splice data caption.
                            Spacing = 0,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Orientation = StackOrientation.Horizontal,
                            Margin = new Thickness(0, 0, 0, 0),
                            BackgroundColor = Color.FromHex("#F2F2F2"),
                            HeightRequest = 28,
                            Children =
                            {
                                labelSpliceData,
                            }
                        },
                        new StackLayout
                        {
                            Spacing = 0,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Orientation = StackOrientation.Horizontal,
                            Margin = new Thickness(0, 0, 0, 0),
                            HeightRequest = 28,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            Children =
                            {
                                labelConnectionLoss,
                                valueConnectionLoss,
                            }
                        },
                        new LineHorizontal(),
                        new StackLayout
                        {
                            Spacing = 0,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Orientation = StackOrientation.Horizontal,
                            HeightRequest = 28,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            Children =
                            {
                                labelLeftFaceAngle,
                                valueLeftFaceAngle,
                            }
                        },
                        new LineHorizontal(),
                        new StackLayout
                        {
                            Spacing = 0,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Orientation = StackOrientation.Horizontal,
                            HeightRequest = 28,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            Children =
                            {
                                labelRightFaceAngle,
                                valueRightFaceAngle,
                            }
                        },
                        new LineHorizontal(),
                        new StackLayout
                        {
                            Spacing = 0,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Orientation = StackOrientation.Horizontal,
                            HeightRequest = 28,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            Children =
                            {
                                labelFiberAngle,
                                valueFiberAngle,
                            }
                        },
                        new LineHorizontal(),
                        new StackLayout
                        {
                            Spacing = 0,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Orientation = StackOrientation.Horizontal,
                            HeightRequest = 28,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            Children =
                            {
                                labelAxisGapClad,
                                valueAxisGapClad,
                            }
                        },
                        new LineHorizontal(),
                        new StackLayout
                        {
                            Spacing = 0,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Orientation = StackOrientation.Horizontal,
                            HeightRequest = 28,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            Children =
                            {
                                labelAxisGapCore,
                                valueAxisGapCore,
                            }
                        },
                        new LineHorizontal()
                    }
                }
            };

            // The single-fibre frame holds a title band and six 28-high value rows, each followed
            // by a separator. It is added for multi-fibre logs too but stays hidden.
            infoContainer.Children.Add(frameSingleLine);

            // Underline shown under the first tab while Tab1Show is true.
            var lineResult7Selected = new LineHorizontal();
            lineResult7Selected.SetBinding(VisualElement.IsVisibleProperty, "Tab1Show");
            // The selected-tab underline covers half the framed width. For example, (360 - 31) / 2
            // = 164 with integer division, so it stays inside the 30-unit margins and 1-unit
            // padding.
            lineResult7Selected.WidthRequest = (ScreenSize[0] - 31) / 2;
            // StartAndExpand keeps this underline under the left tab. The second underline uses
            // EndAndExpand to sit under the right tab.
            lineResult7Selected.HorizontalOptions = LayoutOptions.StartAndExpand;
            lineResult7Selected.BackgroundColor = Color.FromHex("#064380");
            var lineResult8Selected = new LineHorizontal();
            // Exactly one underline shows at a time only if Tab1Show and Tab2Show are never both
            // true. tableTop and tableTab2 share these flags.
            lineResult8Selected.SetBinding(VisualElement.IsVisibleProperty, "Tab2Show");
            lineResult8Selected.WidthRequest = (ScreenSize[0] - 31) / 2;
            lineResult8Selected.HorizontalOptions = LayoutOptions.EndAndExpand;
            lineResult8Selected.BackgroundColor = Color.FromHex("#064380");
            //Horizontal line top
            var lineResult7 = new LineHorizontal();
            // Rule under the tab strip, as wide as the screen minus the 30 units of frame margins.
            // For example, a 360-wide screen gives 330.
            lineResult7.WidthRequest = ScreenSize[0] - 30;
            lineResult7.HorizontalOptions = LayoutOptions.StartAndExpand;

            // First tab's heading row: number, connection loss and error, matching the three cells
            // built by listViewTab1's template.
            var NoLabelTab1 = new BaseLabel()
            {
                FontSize = 12,
                WidthRequest = LABEL_NO_WIDTH,
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            NoLabelTab1.SetBinding(Label.TextProperty, "LanguageVM.No");
            // The loss column is 110 wide only when the screen is wider than 320, a lower
            // threshold than the 330 of the header frame. The loss cell in the template uses the
            // same rule, so heading and cells line up.
            var ConnectLabelTab1 = new BaseLabel()
            {
                FontSize = 12,
                WidthRequest = ScreenSize[0] > 320 ? LABEL_WIDTH : LABEL_WIDTH_SMALL,
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Center,
            };
            ConnectLabelTab1.SetBinding(Label.TextProperty, "LanguageVM.ConnectionLoss");
            // The error heading takes the remaining width, centred, as the error cell does.
            var ErrorLabelTab1 = new BaseLabel()
            {
                FontSize = 12,
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            ErrorLabelTab1.SetBinding(Label.TextProperty, "LanguageVM.Error");

            var labelTab1 = new StackLayout()
            {
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Margin = 0,
                BackgroundColor = Color.FromHex("#F2F2F2"),
                HeightRequest = MENU_ROW_HEIGHT_MULTI_TITLE,
                Children =
                {
                    NoLabelTab1,
                    ConnectLabelTab1,
                    ErrorLabelTab1,
                }

            };

            // Row height is 20 on screens wider than 359, else 19. The cell's own HeightRequest
            // must match or rows clip.
            var listViewTab1 = new ListView
            {
                Margin = Device.OS == TargetPlatform.iOS ? new Thickness(-20, 0, 0, 0) : new Thickness(0, 0, 0, 0),
                RowHeight = ScreenSize[0] > 359 ? MENU_ROW_HEIGHT_MULTI_BIG_SCREEN : MENU_ROW_HEIGHT_MULTI,
                SeparatorVisibility = SeparatorVisibility.Default,
                SeparatorColor = Device.OS == TargetPlatform.iOS ? Color.FromHex("#E2E2E2") : Color.FromHex("#000000"),
                ItemTemplate = new DataTemplate(() =>
                {
                    // The template builds each row fresh per cell: number, loss and error text,
                    // all bound to the row item rather than to the page.
                    var NoData = new Label()
                    {
                        FontSize = 12,
                        WidthRequest = LABEL_NO_WIDTH,
                        Margin = new Thickness(0, 0, 0, 0),
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        TextColor = Color.Black,
                    };
                    // FiberIndex is shown as text with no converter.
                    NoData.SetBinding(Label.TextProperty, "FiberIndex");
                    var ConnectionLossDataTab1 = new Label()
                    {
                        FontSize = 12,
                        WidthRequest = ScreenSize[0] > 320 ? LABEL_WIDTH : LABEL_WIDTH_SMALL,
                        Margin = new Thickness(0, 0, 0, 0),
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        TextColor = Color.Black,
                    };
                    ConnectionLossDataTab1.SetBinding(Label.TextProperty, "Loss", converter: new Converter.StringDisplayConverter("Decibel"));
                    // The colour converter receives ErrorList[0] to compare against the row's
                    // ErrorIndiv. ErrorList is indexed when each cell is created, not when the
                    // page is built.
                    ConnectionLossDataTab1.SetBinding(Label.TextColorProperty, "ErrorIndiv", converter: new Converter.StringDisplayConverter("IsError", _viewModel.ErrorList[0]));

                    // Error text is fixed red with no colour binding. Only the loss text colour
                    // depends on a converter result.
                    var ErrorDataTab1 = new Label()
                    {
                        FontSize = 12,
                        Margin = new Thickness(0, 0, 0, 0),
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        TextColor = Color.Red
                    };
                    ErrorDataTab1.SetBinding(Label.TextProperty, "ErrorIndivString");
                    ErrorDataTab1.HorizontalTextAlignment = TextAlignment.Center;

                    var column1 = new StackLayout
                    {
                        Spacing = 0,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Orientation = StackOrientation.Horizontal,
                        Margin = 0,
                        BackgroundColor = Color.FromHex("#FFFFFF"),
                        HeightRequest = ScreenSize[0] > 359 ? MENU_ROW_HEIGHT_MULTI_BIG_SCREEN : MENU_ROW_HEIGHT_MULTI,
                        Children =
                        {
                            NoData,
                            ConnectionLossDataTab1,
                            ErrorDataTab1,
                        }
                    };
                    // On iOS this wrapper shifts the row 20 units right, cancelling the list's -20
                    // left margin so the net offset of the cell content is zero.
                    var column2 = new StackLayout
                    {
                        Spacing = 0,
                        Margin = Device.OS == TargetPlatform.iOS ? new Thickness(20, 0, 0, 0) : new Thickness(0, 0, 0, 0),
                        Orientation = StackOrientation.Vertical,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Children =
                        {
                            column1,
                        }
                    };
                    return new ViewCell()
                    {
                        View = column2
                    };
                })
            };
            if (Device.OS == TargetPlatform.iOS)
            {
                // The list is sized to exactly its rows, so the page scrolls as a whole instead of
                // the list scrolling inside it. For example, 12 fibres at 20 per row give 240 on
                // iOS.
                listViewTab1.HeightRequest = ScreenSize[0] > 359 ? MENU_ROW_HEIGHT_MULTI_BIG_SCREEN * _viewModel.FiberCount : MENU_ROW_HEIGHT_MULTI * _viewModel.FiberCount;
            }
            else
            {
                // On Android a few units are added for separator lines. Each later test overwrites
                // the earlier one, so 12 fibres on a wide screen give 12 * 20 + 3.5 = 243.5. With
                // one fibre or fewer, no HeightRequest is set here.
                if (_viewModel.FiberCount > 1)
                {
                    // The +1, +2, +3 and +3.5 additions depend only on FiberCount. Screen width
                    // only picks 20 or 19 per row.
                    listViewTab1.HeightRequest = ScreenSize[0] > 359 ? MENU_ROW_HEIGHT_MULTI_BIG_SCREEN * _viewModel.FiberCount + 1 : MENU_ROW_HEIGHT_MULTI * _viewModel.FiberCount + 1;
                }

                // For example, 5 fibres on a 320-wide Android screen: the first test gives 19 * 5
                // + 1 = 96, then this one overwrites it with 97.
                if (_viewModel.FiberCount > 3)
                {
                    listViewTab1.HeightRequest = ScreenSize[0] > 359 ? MENU_ROW_HEIGHT_MULTI_BIG_SCREEN * _viewModel.FiberCount + 2 : MENU_ROW_HEIGHT_MULTI * _viewModel.FiberCount + 2;
                }

                // Eight to eleven fibres end with 3 extra units. For example, 8 fibres on a wide
                // screen give 20 * 8 + 3 = 163.
                if (_viewModel.FiberCount > 7)
                {
                    listViewTab1.HeightRequest = ScreenSize[0] > 359 ? MENU_ROW_HEIGHT_MULTI_BIG_SCREEN * _viewModel.FiberCount + 3 : MENU_ROW_HEIGHT_MULTI * _viewModel.FiberCount + 3;
                }
                // Twelve or more fibres get 3.5 extra. For example, 12 fibres on a 320-wide screen
                // give 19 * 12 + 3.5 = 231.5.
                if (_viewModel.FiberCount > 11)
                {
                    listViewTab1.HeightRequest = ScreenSize[0] > 359 ? MENU_ROW_HEIGHT_MULTI_BIG_SCREEN * _viewModel.FiberCount + 3.5 : MENU_ROW_HEIGHT_MULTI * _viewModel.FiberCount + 3.5;
                }
            }

            // The rows come from ListTab1 and ListTab2. Each item must expose FiberIndex and
            // ErrorIndiv for both templates.
            listViewTab1.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "ListTab1");

            // First-tab block, with its heading row stacked above its list.
            var tableTop = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = 0,
                Children =
                {
                    labelTab1,
                    listViewTab1,
                },

            };
            tableTop.SetBinding(IsVisibleProperty, "Tab1Show");

            //Tab 2
            var NoLabelTab2 = new BaseLabel()
            {
                FontSize = 12,
                Margin = new Thickness(0, 0, 0, 0),
                WidthRequest = LABEL_NO_WIDTH,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            NoLabelTab2.SetBinding(Label.TextProperty, "LanguageVM.No");
            // The four data headings share the width left after the number column and the 30 units
            // of margins. For example, (360 - 40 - 30) / 4 = 72 with integer division. WordWrap
            // lets longer headings take two lines within the 28-unit row.
            var CleaveLeftLabelTab2 = new BaseLabel()
            {
                FontSize = 12,
                Margin = new Thickness(0, 0, 0, 0),

                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = (ScreenSize[0] - LABEL_NO_WIDTH - 30) / 4,
                LineBreakMode = LineBreakMode.WordWrap,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            CleaveLeftLabelTab2.SetBinding(Label.TextProperty, "LanguageVM.LeftFaceAngle");
            var CleaveRightLabelTab2 = new BaseLabel()
            {
                FontSize = 12,
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = (ScreenSize[0] - LABEL_NO_WIDTH - 30) / 4,
                LineBreakMode = LineBreakMode.WordWrap,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            CleaveRightLabelTab2.SetBinding(Label.TextProperty, "LanguageVM.RightFaceAngle");

            var GapLabelTab2 = new BaseLabel()
            {
                FontSize = 12,
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,

                WidthRequest = (ScreenSize[0] - LABEL_NO_WIDTH - 30) / 4,
                LineBreakMode = LineBreakMode.WordWrap,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            // The gap column's heading binds EndFaceDistance, while its cells show Gap.
            GapLabelTab2.SetBinding(Label.TextProperty, "LanguageVM.EndFaceDistance");
            var OffsetCladLabelTab2 = new BaseLabel()
            {
                FontSize = 12,
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = (ScreenSize[0] - LABEL_NO_WIDTH - 30) / 4,
                LineBreakMode = LineBreakMode.WordWrap,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            // The fourth heading binds AxisDeviationMulti, while its cells show OffseCladFINISH.
            OffsetCladLabelTab2.SetBinding(Label.TextProperty, "LanguageVM.AxisDeviationMulti");

            // The column order here must match the cell order in listViewTab2's template: number,
            // left angle, right angle, gap, then clad offset.
            var labelTab2 = new StackLayout()
            {
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Margin = 0,
                BackgroundColor = Color.FromHex("#F2F2F2"),
                HeightRequest = MENU_ROW_HEIGHT_MULTI_TITLE,
                Padding = 0,
                Children =
                {
                    NoLabelTab2,
                    CleaveLeftLabelTab2,
                    CleaveRightLabelTab2,
                    GapLabelTab2,
                    OffsetCladLabelTab2,
                }

            };

            // Same margin, row height and separator settings as the first tab's list, so the two
            // tabs look alike when switched.
            var listViewTab2 = new ListView
            {
                Margin = Device.OS == TargetPlatform.iOS ? new Thickness(-20, 0, 0, 0) : new Thickness(0, 0, 0, 0),
                RowHeight = ScreenSize[0] > 359 ? MENU_ROW_HEIGHT_MULTI_BIG_SCREEN : MENU_ROW_HEIGHT_MULTI,
                SeparatorVisibility = SeparatorVisibility.Default,
                SeparatorColor = Device.OS == TargetPlatform.iOS ? Color.FromHex("#E2E2E2") : Color.FromHex("#000000"),
                ItemTemplate = new DataTemplate(() =>
                {
                    // The number cell shares LABEL_NO_WIDTH with its heading. The other four cells
                    // have no width request and expand instead.
                    var DataNo = new Label()
                    {
                        FontSize = 12,
                        WidthRequest = LABEL_NO_WIDTH,
                        Margin = new Thickness(0, 0, 0, 0),
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        TextColor = Color.Black,
                    };
                    DataNo.SetBinding(Label.TextProperty, "FiberIndex");
                    var DataLeftAngleTab2 = new Label()
                    {
                        FontSize = 12,
                        Margin = new Thickness(0, 0, 0, 0),
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        TextColor = Color.Black,
                    };
                    DataLeftAngleTab2.SetBinding(Label.TextProperty, "CleaveLeft", converter: new Converter.StringDisplayConverter("Degree"));
                    // The second tab reads ErrorList entries 4, 5, 1 and 3, so ErrorList must hold
                    // at least six entries whenever a row of this list is created.
                    DataLeftAngleTab2.SetBinding(Label.TextColorProperty, "ErrorIndiv", converter: new Converter.StringDisplayConverter("IsError", _viewModel.ErrorList[4]));
                    var DataRightAngleTab2 = new Label()
                    {
                        FontSize = 12,
                        Margin = new Thickness(0, 0, 0, 0),
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        TextColor = Color.Black,
                    };
                    DataRightAngleTab2.SetBinding(Label.TextProperty, "CleaveRight", converter: new Converter.StringDisplayConverter("Degree"));
                    DataRightAngleTab2.SetBinding(Label.TextColorProperty, "ErrorIndiv", converter: new Converter.StringDisplayConverter("IsError", _viewModel.ErrorList[5]));
                    var DataGapTab2 = new Label()
                    {
                        FontSize = 12,
                        Margin = new Thickness(0, 0, 0, 0),
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        TextColor = Color.Black,
                    };
                    DataGapTab2.SetBinding(Label.TextProperty, "Gap", converter: new Converter.StringDisplayConverter("Micromet"));
                    DataGapTab2.SetBinding(Label.TextColorProperty, "ErrorIndiv", converter: new Converter.StringDisplayConverter("IsError", _viewModel.ErrorList[1]));
                    var DataOffseCladTab2 = new Label()
                    {
                        FontSize = 12,
                        Margin = new Thickness(0, 0, 0, 0),
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        TextColor = Color.Black,
                    };
                    // Binds the member named OffseCladFINISH exactly as spelled. A binding to a
                    // missing name shows nothing and raises no error.
                    DataOffseCladTab2.SetBinding(Label.TextProperty, "OffseCladFINISH", converter: new Converter.StringDisplayConverter("Micromet"));
                    DataOffseCladTab2.SetBinding(Label.TextColorProperty, "ErrorIndiv", converter: new Converter.StringDisplayConverter("IsError", _viewModel.ErrorList[3]));
                    // Unlike the first tab, the iOS 20-unit offset sits on the row itself rather
                    // than on an outer wrapper.
                    var column1 = new StackLayout
                    {
                        Spacing = 0,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Orientation = StackOrientation.Horizontal,
                        Margin = Device.OS == TargetPlatform.iOS ? new Thickness(20, 0, 0, 0) : new Thickness(0, 0, 0, 0),
                        BackgroundColor = Color.FromHex("#FFFFFF"),
                        HeightRequest = ScreenSize[0] > 359 ? MENU_ROW_HEIGHT_MULTI_BIG_SCREEN : MENU_ROW_HEIGHT_MULTI,
                        Children =
                        {
                            DataNo,
                            DataLeftAngleTab2,
                            DataRightAngleTab2,
                            DataGapTab2,
                            DataOffseCladTab2
                        }
                    };
                    var two_columns = new StackLayout
                    {
                        Spacing = 0,
                        Orientation = StackOrientation.Vertical,
                        Children =
                        {
                            column1,
                        }
                    };
                    return new ViewCell()
                    {
                        View = two_columns
                    };
                })
            };
            // This follows the same sizing rule as the first tab's list, so both tabs keep the
            // same height for the same fibre count.
            if (Device.OS == TargetPlatform.iOS)
            {
                listViewTab2.HeightRequest = ScreenSize[0] > 359 ? MENU_ROW_HEIGHT_MULTI_BIG_SCREEN * _viewModel.FiberCount : MENU_ROW_HEIGHT_MULTI * _viewModel.FiberCount;
            }
            else
            {
                if (_viewModel.FiberCount > 1)
                {
                    listViewTab2.HeightRequest = ScreenSize[0] > 359 ? MENU_ROW_HEIGHT_MULTI_BIG_SCREEN * _viewModel.FiberCount + 1 : MENU_ROW_HEIGHT_MULTI * _viewModel.FiberCount + 1;
                }

                if (_viewModel.FiberCount > 3)
                {
                    listViewTab2.HeightRequest = ScreenSize[0] > 359 ? MENU_ROW_HEIGHT_MULTI_BIG_SCREEN * _viewModel.FiberCount + 2 : MENU_ROW_HEIGHT_MULTI * _viewModel.FiberCount + 2;
                }
                if (_viewModel.FiberCount > 7)
                {
                    listViewTab2.HeightRequest = ScreenSize[0] > 359 ? MENU_ROW_HEIGHT_MULTI_BIG_SCREEN * _viewModel.FiberCount + 3 : MENU_ROW_HEIGHT_MULTI * _viewModel.FiberCount + 3;
                }
                if (_viewModel.FiberCount > 11)
                {
                    listViewTab2.HeightRequest = ScreenSize[0] > 359 ? MENU_ROW_HEIGHT_MULTI_BIG_SCREEN * _viewModel.FiberCount + 3.5 : MENU_ROW_HEIGHT_MULTI * _viewModel.FiberCount + 3.5;
                }
            }

            listViewTab2.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "ListTab2");

            // Second-tab block. It stays in the tree alongside tableTop, and its binding below
            // shows it only while Tab2Show is true.
            var tableTab2 = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    labelTab2,
                    listViewTab2,
                }
            };
            tableTab2.SetBinding(IsVisibleProperty, "Tab2Show");

            // Tab strip whose items come from ListPages. The item template draws each tab as a
            // framed, half-width bold label.
            tabButtons = new ExtendedScrollView
            {
                PagingEnable = false,
                Orientation = ScrollOrientation.Horizontal,
                ItemTemplate = new DataTemplate(() =>
                {
                    var tabName = new Label();
                    tabName.SetBinding(Label.TextProperty, "TabName");
                    tabName.LineBreakMode = LineBreakMode.CharacterWrap;
                    // The explicit font size and bold weight set below override the matching
                    // values from this style.
                    tabName.Style = (Style)Application.Current.Resources["LEFT_TRANSPARENT_LABEL_STYLE"];
                    // Tab text is 12 on screens under 400 wide, else 14.
                    if (ScreenSize[0] < 400)
                    {
                        tabName.FontSize = 12;
                    }
                    else
                    {
                        tabName.FontSize = 14;
                    }

                    // Opacity follows each tab item's ViewOffset, which is how the unselected tab
                    // is dimmed.
                    tabName.SetBinding(VisualElement.OpacityProperty, "ViewOffset");
                    tabName.FontAttributes = FontAttributes.Bold;
                    tabName.HorizontalTextAlignment = TextAlignment.Center;
                    // AbsoluteLayoutFlags.None makes all bounds absolute, so each tab label is
                    // half the framed width and 19 high, matching the scroll view's height.
                    AbsoluteLayout.SetLayoutBounds(tabName, new Rectangle(0, 0, (ScreenSize[0] - 30) / 2, 19));
                    // Setting the flags after the bounds has no effect on the result, because both
                    // are attached properties that are read at layout time.
                    AbsoluteLayout.SetLayoutFlags(tabName, Xamarin.Forms.AbsoluteLayoutFlags.None);

                    var childLayout = new AbsoluteLayout
                    {
                        Children = { tabName }
                    };

                    // The absolute layout asks for 100 units of height, more than the 19-unit
                    // strip, and the label is pinned to its top 19 units.
                    childLayout.HeightRequest = 100;
                    // Each tab is half the framed width. For example, (360 - 30) / 2 = 165.
                    childLayout.WidthRequest = (ScreenSize[0] - 30) / 2;
                    childLayout.HorizontalOptions = LayoutOptions.StartAndExpand;
                    childLayout.Margin = new Thickness(0, 0, 0, 0);
                    childLayout.Padding = new Thickness(0, 0, 0, 0);
                    var childFrame = new Frame
                    {
                        CornerRadius = 0,
                        OutlineColor = Device.OS == TargetPlatform.iOS ? Color.FromHex("#E2E2E2") : Color.FromHex("#000000"),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HasShadow = false,
                        Padding = 0,
                        Margin = 0,
                        Content = childLayout,

                    };

                    return new ViewCell()
                    {
                        View = childFrame,
                    };
                }),
                HeightRequest = 19,
                Padding = 0,
                Margin = new Thickness(-1, -1, -1, 0),
            };
            // ListPages supplies the tab items. Each item must expose TabName and ViewOffset for
            // the template.
            tabButtons.SetBinding(ExtendedScrollView.ItemsSourceProperty, "ListPages");
            tabButtons.SetBinding(ExtendedScrollView.ItemClickProperty, "TabClicked");
            // The selected index is bound to SelectedTabIndex, and TabClicked receives the taps.
            tabButtons.SetBinding(ExtendedScrollView.SelectedIndexProperty, "SelectedTabIndex");

            // Holds the tab strip, both selected underlines and the full rule. Their bindings
            // decide which underline shows.
            var tabFrame = new StackLayout
            {
                Style = (Style)Application.Current.Resources["STACK_LAYOUT_STYLE"],
                Margin = 0,
                Padding = 0,
                Children = {
                        tabButtons,
                        lineResult7Selected,
                        lineResult8Selected,
                        lineResult7,
                        }
            };

            // Puts the tab header on top, then both tab blocks. Visibility bindings decide which
            // block shows.
            var table = new StackLayout()
            {
                Style = (Style)Application.Current.Resources["STACK_LAYOUT_STYLE"],
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    tabFrame,
                    tableTop,
                    tableTab2,
                }
            };

            // Added for every log but shown only for multi-fibre ones. Its 1-unit padding is
            // cancelled on the left, top and right by the tab strip's -1 margins.
            var frameTable = new Frame
            {
                Content = table,
                Margin = new Thickness(LAYOUT_MARGIN),
                Padding = 1,
                CornerRadius = 0,
                OutlineColor = Device.OS == TargetPlatform.iOS ? Color.FromHex("#E2E2E2") : Color.FromHex("#000000"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HasShadow = false,
                IsVisible = !_viewModel.IsSingleLine,
            };


            //Show Table
            infoContainer.Children.Add(frameTable);

            // The view tree is attached on the main thread. On iOS the block starts hidden and is
            // shown only when DidLoadContent reports true.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (Device.RuntimePlatform.Equals("iOS"))
                {
                    infoContainer.IsVisible = false;
                }
                // Attaching the block to the content stack is the last step. Until then the
                // content stack has no children.
                container.Children.Add(infoContainer);
            });
        }

        /// <summary>
        /// Returns a new styled stack with the requested orientation.
        /// </summary>
        private StackLayout RenderStackContainer(StackOrientation orien)
        {
            var container = new StackLayout()
            {
                Style = (Style)Application.Current.Resources["STACK_LAYOUT_STYLE"],
                Orientation = orien,
            };
            return container;
        }

        /// <summary>
        /// A width of 0 or less keeps the natural width. A null or empty colour keeps the style's
        /// colour.
        /// </summary>
        Xamarin.Forms.Label RenderRegularLabel<T>(string bindingProperty, string hexColor = null, int witdth = 0) where T : Xamarin.Forms.Label, new()
        {
            // Labels from this helper are 18 high, vertically centred and left aligned, and use
            // the LABEL_ROBOTO_REGULAR_12_44 style.
            var label = new T()
            {
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                HeightRequest = 18,
                Style = (Style)Xamarin.Forms.Application.Current.Resources["LABEL_ROBOTO_REGULAR_12_44"],
            };

            if (witdth > 0)
            {
                label.WidthRequest = witdth;
            }
            if (!string.IsNullOrEmpty(hexColor))
            {
                label.TextColor = Color.FromHex(hexColor);
            }

            label.SetBinding(Xamarin.Forms.Label.TextProperty, bindingProperty);
            return label;
        }

        /// <summary>
        /// An empty or null binding name leaves the container without a click handler.
        /// </summary>
        SelectedStackView RenderClickableContainer(string onClickBinding, StackOrientation orien)
        {
            // Grey tappable stack with no padding or spacing. Callers add their own children.
            var container = new SelectedStackView()
            {
                BackgroundColor = Color.FromHex("#F2F2F2"),
                Orientation = orien,
                Padding = 0,
                Spacing = 0,
            };
            if (!string.IsNullOrEmpty(onClickBinding))
            {
                container.SetBinding(SelectedStackView.OnClickedProperty, onClickBinding);
            }
            return container;
        }

        #endregion

        /// <summary>
        /// Both message hooks only call the base and add no messages of their own.
        /// </summary>
        protected override void SubscribeToMessages()
        {
            base.SubscribeToMessages();
        }

        protected override void UnsubscribeFromMessages()
        {
            base.UnsubscribeFromMessages();
        }

        /// <summary>
        /// Runs on every appearance, so on iOS the DidLoadContent callback is reassigned each time
        /// and replaces the previous one.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (Device.RuntimePlatform.Equals("iOS") && _viewModel != null)
            {
                // On iOS the view model reports through DidLoadContent when its data is ready.
                // After a 600 ms pause the loading view and the info block swap visibility on the
                // main thread. Both fields are null-checked because RenderInfoView assigns them
                // only after its own 500 ms delay, so the callback can fire before they exist.
                _viewModel.DidLoadContent = (bool didLoad) =>
                {
                    // Task.Run moves the wait off the callback's thread. The visibility changes
                    // themselves are posted back to the main thread.
                    Task.Run(async () =>
                    {
                        await Task.Delay(600);
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (loadingView != null)
                                loadingView.IsVisible = !didLoad;
                            if (infoContainer != null)
                                infoContainer.IsVisible = didLoad;
                        });
                    });
                };
            }

            // Announces this page's appearance to other listeners by message name. OnDisappearing
            // sends the matching message.
            MessagingCenter.Send(new NavigationMessage(), eNavigationMessage.FSLogDetailAppearing.ToString());
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Sends the disappearing message by name after the base handling.
            MessagingCenter.Send(new NavigationMessage(), eNavigationMessage.FSLogDetailDisAppearing.ToString());
        }

    }
}
