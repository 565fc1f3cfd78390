using Xamarin.Forms;

namespace WelmeBex.Views.Customs
{
    /// <summary>
    /// One-unit-wide light grey divider that stretches through the available height.
    /// </summary>
    public class LineVertical : View
    {
        public LineVertical()
        {
            this.VerticalOptions = LayoutOptions.FillAndExpand;
            this.BackgroundColor = Color.FromHex("#E2E2E2");
            this.WidthRequest = 1;
        }
    }
}
