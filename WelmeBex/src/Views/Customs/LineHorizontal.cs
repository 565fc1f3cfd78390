using Xamarin.Forms;

namespace WelmeBex.Views.Customs
{
    /// <summary>
    /// One-unit-high light grey divider that stretches across the available width.
    /// </summary>
    public class LineHorizontal : View
    {
        public LineHorizontal()
        {
            this.HorizontalOptions = LayoutOptions.FillAndExpand;
            this.BackgroundColor = Color.FromHex("#E2E2E2");
            this.HeightRequest = 1;
        }
    }
}
