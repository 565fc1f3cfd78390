/*
 * Shows one view from a list of patterns, chosen by the bindable SelectedPatternIndex, and fades
 * it in each time the index changes. Only a change to the index swaps Content. Assigning
 * ListPattern alone does not, so fill the list before setting the index.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;

namespace WelmeBex.Views.Customs
{
    public class ExtendedContentView : ContentView
    {
        public static readonly BindableProperty SelectedPatternIndexProperty = BindableProperty.Create(
                 "SelectedPatternIndex",
                 typeof(int),
                 typeof(ExtendedContentView),
                 0,
                 BindingMode.TwoWay,
                 propertyChanged: (bindable, oldValue, newValue) =>
                 {

                 });

        public ExtendedContentView()
        {
            // Reacts to the property name rather than to the bindable property's own callback,
            // which is empty.
            this.PropertyChanged += ExtendedContentView_PropertyChanged;
            _listPattern = new List<Pattern>();
        }

        void ExtendedContentView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedPatternIndex")
            {
                UpdateContentView();
            }
        }

        public int SelectedPatternIndex
        {
            get { return (int)GetValue(SelectedPatternIndexProperty); }
            set { SetValue(SelectedPatternIndexProperty, value); }
        }

        private List<Pattern> _listPattern;
        public List<Pattern> ListPattern
        {
            get { return _listPattern; }
            set { _listPattern = value; }
        }

        /// <summary>
        /// An index outside 0 to Count-1 leaves the current Content unchanged.
        /// </summary>
        void UpdateContentView()
        {
            if (ListPattern != null && SelectedPatternIndex < ListPattern.Count && (SelectedPatternIndex >= 0))
            {
                Content = ListPattern[SelectedPatternIndex].PatternView;
                InvalidateLayout();
                // Opacity steps by a fixed 0.05 on each tick and ignores the eased rate. About 20
                // ticks at the 10 ms interval take it from 0 to 1, and the repeat callback
                // restarts the animation while it stays below 1.
                double startAlpha = 0;
                double maxAlpha = 1;
                this.Content.Animate("SmoothAppearAnimate", (rate) =>
                {
                    if(startAlpha <= maxAlpha)
                    {
                        startAlpha += 0.05;
                    }
                    Content.Opacity = startAlpha;
                }, 10, 650, Easing.BounceIn, (a, b) =>
                {
                    InvalidateLayout();
                }, () => {
                    if(startAlpha < maxAlpha)
                    {
                        return true;
                    }
                    return false;
                });
            }
        }
    }
}
