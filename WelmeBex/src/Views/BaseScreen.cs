/*
 * Builds a screen body from a subclass-supplied main view stacked above a fixed bottom bar of
 * three buttons. The bar's text, commands, visibility and enabled state all come from bindings to
 * properties on the view model. The base template reads ContentView while building the page, so
 * the bar is created at that point. The view model exposed here is a fresh BaseScreenViewModel on
 * every read.
 */
using Xamarin.Forms;
using WelmeBex.Models;
using WelmeBex.ViewModels;
using WelmeBex.Views.Base;
using WelmeBex.Utils;
using WelmeBex.Converter;
using WelmeBex.Views.Customs;

namespace WelmeBex.Views
{
    public abstract class BaseScreen : ScreenTemplate
    {
        protected Button btnExit;
        protected Button btnBack;
        protected Button btnMove;


        /// <summary>
        /// MainContent is read several times while the body is built, so the layout options set on
        /// it reach the added view only if each read returns the same instance.
        /// </summary>
        public abstract ExtendedContentView MainContent { get; }

        public override View ContentView
        {
            get
            {
                // The bottom bar is built first, which also assigns the three button fields.
                var menuView = GetBottomView();

                // Filling and expanding vertically lets the main view take all leftover height,
                // which keeps the bar pinned at the bottom.
                MainContent.VerticalOptions = LayoutOptions.FillAndExpand;
                MainContent.HorizontalOptions = LayoutOptions.FillAndExpand;

                var screenLayout = new StackLayout()
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,

                    Spacing = 0,
                    Children =
                    {
                        MainContent,
                        menuView,
                    },
                };
                return screenLayout;
            }
        }


        /// <summary>
        /// Each read creates a new instance, and the base constructor and OnAppearing both read it.
        /// The page therefore gets a new BaseScreenViewModel at construction and on every
        /// appearance, with no state carried over.
        /// </summary>
        public override TemplateViewModel ViewModel
        {
            get
            {
                return new BaseScreenViewModel();
            }
        }

        /// <summary>
        /// Each call creates new buttons and overwrites btnBack, btnExit and btnMove, so the fields
        /// point at the most recently built bar.
        /// </summary>
        public virtual View GetBottomView()
        {
            btnBack = new Button()
            {
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#03AAD6"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BorderRadius = 0,
            };
            // Each button binds four view-model properties in the same pattern: label text,
            // command, visibility and enabled state.
            btnBack.SetBinding(Button.TextProperty, "BackButton");
            btnBack.SetBinding(Button.CommandProperty, "BackClick");
            btnBack.SetBinding(VisualElement.IsVisibleProperty, "IsBackButtonVisible");
            btnBack.SetBinding(VisualElement.IsEnabledProperty, "IsBackButtonEnable");

            btnExit = new Button()
            {
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#03AAD6"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BorderRadius = 0,
            };
            btnExit.SetBinding(Button.TextProperty, "ExitButton");
            btnExit.SetBinding(Button.CommandProperty, "ExitClick");
            btnExit.SetBinding(VisualElement.IsVisibleProperty, "IsExitButtonVisible");
            btnExit.SetBinding(VisualElement.IsEnabledProperty, "IsExitButtonEnable");


            btnMove = new Button()
            {
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#03AAD6"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BorderRadius = 0,
            };
            btnMove.SetBinding(Button.TextProperty, "MoveButton");
            btnMove.SetBinding(Button.CommandProperty, "MoveClick");
            btnMove.SetBinding(VisualElement.IsVisibleProperty, "IsMoveButtonVisible");
            btnMove.SetBinding(VisualElement.IsEnabledProperty, "IsMoveButtonEnable");



            // The buttons sit left to right as back, exit, move, with no spacing, and share the
            // width through FillAndExpand. Buttons hidden by their visibility binding take no
            // room.
            var stackLayout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Spacing =  0,
                Children =
                {
                    btnBack,
                    btnExit,
                    btnMove,
                },
            };
            return stackLayout;
        }
    }
}
