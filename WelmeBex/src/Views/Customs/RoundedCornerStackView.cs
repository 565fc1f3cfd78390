using Xamarin.Forms;

namespace WelmeBex.Views.Customs
{
    /// <summary>
    /// Selected stack view whose background is drawn with rounded corners; only the corners
    /// whose flag is true are rounded.
    /// </summary>
    public class RoundedCornerStackView : SelectedStackView
    {
        /// <summary>
        /// Corner radius, in device-independent units.
        /// </summary>
        public int RoundedCornerRadius { get; set; }

        public bool TopLeft { get; set; }

        public bool TopRight { get; set; }

        public bool BottomLeft { get; set; }

        public bool BottomRight { get; set; }
    }
}
