/*
 * Lays out a reusable block as a vertical stack: a styled header label, a center view from the
 * subclass, a second label, and an optional bottom view. Subclasses supply the center and bottom
 * parts through GetCenterView and GetBottomView and must call Init in their constructor. Init
 * builds the tree once, and the center and bottom parts are created lazily when GetView first
 * reads them.
 */
using Xamarin.Forms;

namespace WelmeBex.Views
{
    public abstract class Pattern
    {
        protected const int PADDING = 5;
        protected const int HEADER_HEIGTH = 100;
        protected const int BORDER_WIDTH = 2;
        protected const int MARGIN = 5;

        private View _patternView;
        private View _centerView;
        private View _bottomView;

        public Label textSection1;
        public Label textSection2;

        protected int MENU_ROW_HEIGHT = 70;
        protected int IMAGE_WIDTH = 30;
        protected int IMAGE_HEIGHT = 30;

        /// <summary>
        /// This runs while the base builds its view, inside the subclass constructor's call to
        /// Init. It must not return null, because CenterView sets VerticalOptions on the result
        /// straight away.
        /// </summary>
        protected abstract View GetCenterView();

        /// <summary>
        /// Returning null means no bottom view is added to the stack.
        /// </summary>
        protected abstract View GetBottomView();

        /// <summary>
        /// The tree is built only on the first call. Later calls keep the existing view, even if a
        /// subclass would now build a different one.
        /// </summary>
        protected void Init()
        {
            if (_patternView == null)
            {
                _patternView = GetView();
            }
        }
             
        protected virtual View GetView()
        {
            textSection1 = new Label
            {
                Style = (Style)Application.Current.Resources["LABEL_ROBOTO_MEDIUM_14_88"],
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 50,
                MinimumHeightRequest = 50,
                Margin = new Thickness(13, 0, 13, 0),
                VerticalOptions = LayoutOptions.Start
            };

            textSection2 = new Label
            {
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = PADDING
            };

            var patternView = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Children = { textSection1, CenterView, textSection2 }
            };

            // When GetBottomView returns null, nothing is cached. Reading BottomView here calls
            // GetBottomView, and a null result is not kept, so the next read calls it again.
            if (BottomView != null)
            {
                patternView.Children.Add(BottomView);
            }
            // This replaces the FillAndExpand set in the initializer. PatternView later sets it
            // back to FillAndExpand on every read.
            patternView.VerticalOptions = LayoutOptions.StartAndExpand;
              
            return patternView;
        }

        public View PatternView
        {
            get
            {
                if (_patternView != null)
                {
                    // Every read resets VerticalOptions to FillAndExpand, overriding the
                    // StartAndExpand that GetView left and any value set on the view in between.
                    _patternView.VerticalOptions = LayoutOptions.FillAndExpand;
                }
                return _patternView;
            }
            set { _patternView = value; }
        }

        protected View CenterView
        {
            get
            {
                if (_centerView == null)
                {
                    _centerView = GetCenterView();
                    _centerView.VerticalOptions = LayoutOptions.FillAndExpand;
                }
                return _centerView;
            }
        }

        protected View BottomView
        {
            get
            {
                // Only a non-null result is cached, so a subclass that returns null has
                // GetBottomView called on each read.
                if (_bottomView == null)
                {
                    _bottomView = GetBottomView();
                    if (_bottomView != null)
                    {
                        _bottomView.VerticalOptions = LayoutOptions.EndAndExpand;
                    }
                }
                return _bottomView;
            }
        }
    }
}
