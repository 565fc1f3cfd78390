using Xamarin.Forms;

namespace WelmeBex.Views.Customs
{
    /// <summary>
    /// Roboto label without bold, aligned to the top instead of the centre.
    /// </summary>
    public class RobotoRegularLabel : BaseLabel
    {
        public RobotoRegularLabel() : base()
        {
            this.FontAttributes = FontAttributes.None;
            this.VerticalTextAlignment = TextAlignment.Start;
        }
    }
}
