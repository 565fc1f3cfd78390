/*
 * A Button subclass that adds a bindable integer LeftPadding, defaulting to 0, and otherwise
 * behaves as a plain Button.
 */
using Xamarin.Forms;

namespace WelmeBex.Views.Customs
{
    public class LeftAlignButton : Button
    {
        /// <summary>
        /// LeftPaddingProperty
        /// </summary>
        public static readonly BindableProperty LeftPaddingProperty = BindableProperty.Create<LeftAlignButton, int>(p => p.LeftPadding, 0);
        /// <summary>
        /// Stored only; nothing in this class applies the padding to the layout.
        /// </summary>
        public int LeftPadding
        {
            get
            {
                return (int)GetValue(LeftPaddingProperty);
            }
            set
            {
                SetValue(LeftPaddingProperty, value);
            }
        }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public LeftAlignButton() : base()
        {

        }
    }
}
