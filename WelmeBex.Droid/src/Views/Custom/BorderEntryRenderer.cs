/*
 * Draws a rectangular outline around a BorderEntry's native text field, using the element's hex
 * color and stroke width in place of the field's normal background.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using WelmeBex.Droid.Views.Custom;
using WelmeBex.Views.Customs;
using Android.Graphics.Drawables.Shapes;
using Android.Graphics.Drawables;

[assembly:ExportRenderer(typeof(BorderEntry), typeof(BorderEntryRenderer))]
namespace WelmeBex.Droid.Views.Custom
{
    public class BorderEntryRenderer: EntryRenderer
    {
        BorderEntry _bEntry;
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            if(e.NewElement != null)
            {
                _bEntry = (BorderEntry)e.NewElement;
                
                var shape = new ShapeDrawable(new RectShape());
                // An empty or null BorderEntryColorHex falls back to black; otherwise the hex
                // string is parsed by Color.FromHex and converted to an Android color.
                shape.Paint.Color = string.IsNullOrEmpty(_bEntry.BorderEntryColorHex) ? Color.Black.ToAndroid() : Color.FromHex(_bEntry.BorderEntryColorHex).ToAndroid() ;
                shape.Paint.StrokeWidth = (float)_bEntry.StrokekWidth;
                // Stroke style paints only the rectangle's outline, so the inside of the field
                // stays unfilled.
                shape.Paint.SetStyle(Android.Graphics.Paint.Style.Stroke);
                Control.SetBackgroundDrawable(shape);
            }
        }
    }
}
