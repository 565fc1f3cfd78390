using Xamarin.Forms;

namespace WelmeBex.Views.Customs
{
    /// <summary>
    /// Bold Roboto label aligned to the top instead of the centre.
    /// </summary>
    public class RobotoMediumLabel : BaseLabel
    {
        public RobotoMediumLabel() : base()
        {
            this.FontAttributes = FontAttributes.Bold;
            this.VerticalTextAlignment = TextAlignment.Start;
        }
    }
}
