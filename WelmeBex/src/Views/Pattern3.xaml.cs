/*
 * Builds a pattern that puts its whole content in one vertical stack: an instruction label, three
 * step labels, an image and a Next button. GetView creates these controls and stores them in the
 * public properties, which the screen reads right after construction to set the image source and
 * bind text and the button command, so they must exist once the constructor's Init call returns.
 * The centre and bottom views are empty layouts, since everything lives in the view from GetView.
 */
using WelmeBex.Views.Customs;
using Xamarin.Forms;


namespace WelmeBex.Views
{
    public class Pattern3: Pattern
    {
        Image _centerImage;
        Button _btnNext;
        BaseLabel _instructionLabel;
        BaseLabel _step1Label;
        BaseLabel _step2Label;
        BaseLabel _step3Label;

        /// <summary>
        /// Replacing a control through one of these setters after GetView has run does not change
        /// the stack, which keeps the control it was built with.
        /// </summary>
        public Image CenterImage
        {
            get
            {
                return _centerImage;
            }
            set
            {
                _centerImage = value;
            }
        }
        public Button ButtonNext
        {
            get
            {
                return _btnNext;
            }
            set
            {
                _btnNext = value;
            }
        }
        public BaseLabel InstructionLabel
        {
            get
            {
                return _instructionLabel;
            }
            set
            {
                _instructionLabel = value;
            }
        }
        public BaseLabel Step1Label
        {
            get
            {
                return _step1Label;
            }
            set
            {
                _step1Label = value;
            }
        }
        public BaseLabel Step2Label
        {
            get
            {
                return _step2Label;
            }
            set
            {
                _step2Label = value;
            }
        }
        public BaseLabel Step3Label
        {
            get
            {
                return _step3Label;
            }
            set
            {
                _step3Label = value;
            }
        }

        public Pattern3()
        {
            Init();
        }

        /// <summary>
        /// Every call builds fresh controls and overwrites the stored properties, so bindings set
        /// on earlier instances are lost.
        /// </summary>
        protected override View GetView()
        {
            // The instruction label uses a lighter grey than the three step labels.
            InstructionLabel = new BaseLabel() { FontSize = 14, TextColor = Color.FromHex("#888888"), HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start, Margin = new Thickness(5, 5, 5, 5) };
            Step1Label = new BaseLabel() { FontSize = 14, HorizontalOptions = LayoutOptions.FillAndExpand, TextColor = Color.FromHex("#444444"), VerticalOptions = LayoutOptions.Start, Margin = new Thickness(5, 5, 5, 5) };
            Step2Label = new BaseLabel() { FontSize = 14, TextColor = Color.FromHex("#444444"), HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start, Margin = new Thickness(5, 5, 5, 5) };
            Step3Label = new BaseLabel() { FontSize = 14, TextColor = Color.FromHex("#444444"), HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start, Margin = new Thickness(5, 5, 5, 5) };

            // AspectFill with a requested height of 150 fills the area and crops the image as
            // needed; the top margin of 30 separates it from the step text.
            CenterImage = new Image() { Aspect = Aspect.AspectFill, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Margin = new Thickness(5, 30, 5, 5) };
            CenterImage.HeightRequest = 150;

            // EndAndExpand takes up the leftover vertical space and keeps the button at the bottom
            // of the stack.
            ButtonNext = new Button() { HeightRequest = 40, BorderRadius = 0, BackgroundColor = Color.FromHex("#03AAD6"), HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.EndAndExpand };

            StackLayout stackLayout = new StackLayout() { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };

            stackLayout.Children.Add(InstructionLabel);
            stackLayout.Children.Add(Step1Label);
            stackLayout.Children.Add(Step2Label);
            stackLayout.Children.Add(Step3Label);
            stackLayout.Children.Add(CenterImage);
            stackLayout.Children.Add(ButtonNext);

            return stackLayout;
        }

        protected override View GetCenterView()
        {
            return new StackLayout();
        }

        protected override View GetBottomView()
        {
            return new StackLayout();
        }
	}
}
