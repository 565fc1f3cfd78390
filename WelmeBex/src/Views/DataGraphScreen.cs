/*
 * Builds a screen that shows logged data as a graph, with a horizontal strip of mode tabs, a
 * no-data label, the graph itself and a list button at the bottom, all stacked above a loading
 * indicator. The view model is created on first use as a DataGraphViewModel for DeviceType.RS, and
 * the view tree is built once, on the first read of ContentView, with every string binding path
 * resolving against ContentViewModel. Which parts are visible is driven by view model flags
 * (ShowLoadingView, ShowContentView, ShowGraphView, ShowMessageNoData). The screen also listens
 * for ShowLogData navigation messages and pushes a LogDataScreen built from the message contents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using WelmeBex.ViewModels;
using WelmeBex.Views.Customs;
using Xamarin.Forms.Xaml;
using WelmeBex.Converter;
using WelmeBex.Models;
using WelmeBex.Utils;
namespace WelmeBex.Views
{
    using static Utils.Constants;
    using static ViewModels.DataGraphViewModel;
    using ViewModels;
    public class DataGraphScreen : ScreenTemplate
    {
        /// <summary>
        /// Backing field for ViewModel; the graph callbacks read it directly rather than going
        /// through the property.
        /// </summary>
        DataGraphViewModel _viewmodel;
        View _content;
        LoadingView loadingIcon;

        /// <summary>
        /// Reading ViewModel here creates the view model, so the item is set on the same instance
        /// that the bindings later use.
        /// </summary>
        public DataGraphScreen(RsItemModel _item)
        {
            (ViewModel as DataGraphViewModel).SetRsItemModel(_item, true);
        }
        public DataGraphScreen()
        {

        }

        protected override void SubscribeToMessages()
        {
            base.SubscribeToMessages();
	        // The subscription key is the enum name as a string, and UnsubscribeFromMessages must
	        // pass the same string to remove it.
	        MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.ShowLogData.ToString(), (navigationMessage) =>
	        {
		        // A direct cast throws InvalidCastException if Parameter is not an RsItemModel or
		        // Parameter2 is not a List<RibbonStripperLogs>; a null value passes through the
		        // cast.
		        GotoLogDataScene((RsItemModel)navigationMessage.Parameter, (List<RibbonStripperLogs>)navigationMessage.Parameter2, navigationMessage.CallBack);
	        });
        }

        protected override void UnsubscribeFromMessages()
        {
            base.UnsubscribeFromMessages();
	        // Without this call the screen would keep receiving ShowLogData messages and pushing
	        // pages after it should stop listening.
	        MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.ShowLogData.ToString());
        }

        void GotoLogDataScene(RsItemModel item, List<RibbonStripperLogs> datas, Action<object> deleteAllLogCallback)
        {
	        // The item, the log list and the callback taken from the message are handed to
	        // LogDataScreen unchanged.
	        Navigation.PushAsync(new LogDataScreen(item, datas, deleteAllLogCallback));
        }

        public override TemplateViewModel ViewModel
        {
            get
            {
                // Created only once, so every read returns the same instance and the constructor's
                // SetRsItemModel call is not lost.
                if (_viewmodel == null)
                {
                    _viewmodel = new DataGraphViewModel(DeviceType.RS);
                }
                return _viewmodel;
            }
        }
        
        public override View ContentView
        {
            get
            {
                // Built once; later reads reuse the same tree and its bindings.
                if (_content == null)
                {
                    _content = RenderContent();
                }
                return _content;
            }
        }

        private View RenderContent()
        {
            // Child views inherit this context, so each binding path set in the Render methods
            // resolves against ContentViewModel.
            BindingContext = ContentViewModel;
            loadingIcon = new LoadingView
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            // The rotation is bound to ShowLoadingView only on iOS; on other platforms the icon's
            // rotation is not tied to the flag.
            if (Utils.Utils.IsIOS)
            {
                loadingIcon.SetBinding(LoadingView.ExecuteRotationProperty, "ShowLoadingView");
            }

            // This layout and resultScreen are siblings with separate flags, so the loading view
            // and the content can be shown or hidden independently.
            var loadingView = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    loadingIcon
                }
            }.WithBinding(IsVisibleProperty, "ShowLoadingView");

            var lbNoData = new Label
            {
                Style = (Xamarin.Forms.Style)Xamarin.Forms.Application.Current.Resources["LABEL_ROBOTO_MEDIUM_16_44"],
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            }.WithBinding(IsVisibleProperty, "ShowMessageNoData")
                .WithBinding(Label.TextProperty, "LanguageVM.NoData");

            // Child order sets the vertical order: tabs, no-data label, graph, then the list
            // button.
            StackLayout resultScreen = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Style = (Xamarin.Forms.Style)Xamarin.Forms.Application.Current.Resources["STACK_LAYOUT_STYLE"],
                Children =
                {
                    RenderTabsButton(),
                    lbNoData,
                    RenderDataGraph(),
                    RenderBottom()
                }
            }.WithBinding(IsVisibleProperty, "ShowContentView");

            resultScreen.VerticalOptions = LayoutOptions.FillAndExpand;
            StackLayout resultView = new StackLayout()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Style = (Xamarin.Forms.Style)Xamarin.Forms.Application.Current.Resources["STACK_LAYOUT_STYLE"],
                Children =
                {
                    resultScreen,
                    loadingView
                }
            };
            return resultView;
        }

        View RenderTabsButton()
        {
            var listTabButton = new ExtendedScrollView()
            {
                PagingEnable = false,
                Orientation = ScrollOrientation.Horizontal,
                ItemTemplate = GetTabButtonTemplate()
            };

            // The tab strip and the graph both bind to Modes, so each mode yields one tab and one
            // graph entry.
            listTabButton.SetBinding(ExtendedScrollView.ItemsSourceProperty, "Modes");
            listTabButton.SeparatorWidth = 0;
            // Each tab takes a third of ScreenSize[0]; with a value of 360, every tab is 120 wide
            // and three tabs span the strip.
            listTabButton.TabWidth = ScreenSize[0] / 3;
            listTabButton.SetBinding(ExtendedScrollView.ItemClickProperty, "TabClicked");
            // Proportional bounds (0, 0, 1, 1) with the All flag make the scroll view fill the
            // whole AbsoluteLayout.
            AbsoluteLayout.SetLayoutBounds(listTabButton, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(listTabButton, AbsoluteLayoutFlags.All);

            // The strip is fixed at 50 high and shown only while ShowGraphView is true, the same
            // flag as the graph.
            var content = new AbsoluteLayout
            {
                Style = (Xamarin.Forms.Style)Xamarin.Forms.Application.Current.Resources["ABSOLUTE_LAYOUT_LAYOUT_STYLE"],
                BackgroundColor = Color.White,
                Opacity = 0.8,
                Children = { listTabButton },
                HeightRequest = 50,
                MinimumHeightRequest = 50,
                VerticalOptions = LayoutOptions.Start
            }.WithBinding(IsVisibleProperty, "ShowGraphView");
            return content;
        }

        DataTemplate GetTabButtonTemplate()
        {
            return new DataTemplate(() =>
            {
                var lb = new Label();
                lb.SetBinding(Label.TextProperty, "TabName");
                lb.Style = (Xamarin.Forms.Style)Xamarin.Forms.Application.Current.Resources["LABEL_ROBOTO_MEDIUM_14_80"];
                lb.VerticalTextAlignment = TextAlignment.Center;
                lb.HorizontalTextAlignment = TextAlignment.Center;
                // The text colour follows IsSelected through ColorDisplayConverter, built with
                // "DisplayLogMode" as its argument.
                lb.SetBinding(Label.TextColorProperty, "IsSelected", converter: new ColorDisplayConverter("DisplayLogMode"));
                // Absolute bounds of a third of ScreenSize[0] by 50 match TabWidth and the strip
                // height, so the text centres within the tab.
                AbsoluteLayout.SetLayoutBounds(lb, new Rectangle(0, 0, ScreenSize[0] / 3, 50));
                AbsoluteLayout.SetLayoutFlags(lb, AbsoluteLayoutFlags.None);

                var lbSelected = new BoxView
                {
                    BackgroundColor = Color.FromHex("#064380")
                }.WithBinding(IsVisibleProperty, "IsSelected");

                // The underline sits at y 47 with height 3, filling the bottom 3 units of the
                // 50-high cell; only its width is proportional, spanning the full cell.
                AbsoluteLayout.SetLayoutBounds(lbSelected, new Rectangle(0, 47, 1, 3));
                AbsoluteLayout.SetLayoutFlags(lbSelected, AbsoluteLayoutFlags.WidthProportional);

                // An empty box fills the whole cell behind the other children.
                var box = new BoxView();
                AbsoluteLayout.SetLayoutBounds(box, new Rectangle(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(box, AbsoluteLayoutFlags.All);

                // Children draw in order, so the box is at the back, then the underline, with the
                // label on top.
                var view = new AbsoluteLayout()
                {
                    Children =
                    {
                        box,
                        lbSelected,
                        lb
                    },
                    HeightRequest = 50,
                    MinimumWidthRequest = 50
                };
                return new ViewCell { View = view };
            });
        }


        View RenderDataGraph()
        {
            // Page changes and bottom-area taps are passed to the view model, and are ignored if
            // it has not been created yet.
            var view = new DataGraphView
            {
                PageChangedHandle = isScrollLeft =>
                {
                    if(_viewmodel != null)
                    {
                        _viewmodel.PageChangedHandle(isScrollLeft);
                    }
                },
                DidClickBottomArea = () =>
                {
                    if (_viewmodel != null)
                    {
                        _viewmodel.ShowDatePicker();
                    }
                },
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            view.SetBinding(DataGraphView.ItemsSourceProperty, "Modes");
            view.SetBinding(DataGraphView.ReFreshViewNotificationProperty, "RefreshGraphNotification");
            view.SetBinding(DataGraphView.DisplayModeChangeProperty, "NeedExecuteAnimation");
            view.SetBinding(DataGraphView.ModeProperty, "DisplayMode");
            // InsertingItemOnTop and InsertingItemCount tell the graph where new items went and
            // how many were added.
            view.SetBinding(DataGraphView.InsertItemOnTopProperty, "InsertingItemOnTop");
            view.SetBinding(DataGraphView.InsertedItemsCountProperty, "InsertingItemCount");
            view.SetBinding(DataGraphView.InvalidateUINofityProperty, "UpdateUINotification");
            view.SetBinding(IsVisibleProperty, "ShowGraphView");
            // Unlike the two callbacks above, this one has no null check on _viewmodel.
            view.ColumnSelectedHanlde = columnData =>
            {
                _viewmodel.ItemClickedHandle(columnData);
            };

            return view;
        }

        private View RenderBottom()
        {
            // BorderRadius 0 gives square corners, and End keeps the button at the bottom of the
            // stack.
            var btnList = new Button()
            {
                Style = (Xamarin.Forms.Style)Xamarin.Forms.Application.Current.Resources["BUTTON_ROBOTO_MEDIUM_16_FF"],
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BorderRadius = 0
            };
            // The list button shows the list label and runs ListClicked, which opens
            // the list of logs.
            btnList.SetBinding(Button.TextProperty, "LanguageVM.ListButtonName");
            btnList.SetBinding(Button.CommandProperty, "ListClicked");
            return btnList;
        }
    }
}
