/*
 * Base label that fixes the Roboto font family, a transparent background, a fixed hex text color,
 * regular weight and vertically centered text.
 */
using Xamarin.Forms;

namespace WelmeBex.Views.Customs
{
    public class BaseLabel : Label
    {
        public BaseLabel()
        {
            this.FontFamily = "Roboto";
            this.BackgroundColor = Color.Transparent;
            this.TextColor = Color.FromHex("#444444");
            this.FontAttributes = FontAttributes.None;
            this.VerticalTextAlignment = TextAlignment.Center;
        }
    }
}
