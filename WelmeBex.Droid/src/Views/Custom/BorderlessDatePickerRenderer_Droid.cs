/*
 * Registered for the stock DatePicker, so every DatePicker on Android uses this renderer, which
 * strips the native control's background, margins and padding so that only the picker's text
 * shows.
 */
using Android.Graphics.Drawables;
using Android.Views;
using WelmeBex.Droid.Views.Custom;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(DatePicker), typeof(BorderlessDatePickerRenderer_Droid))]
namespace WelmeBex.Droid.Views.Custom
{
    public class BorderlessDatePickerRenderer_Droid : DatePickerRenderer
    {
        public static void Init()
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.DatePicker> e)
        {
            base.OnElementChanged(e);
            // Runs on the first attach, when no earlier element exists.
            if (e.OldElement == null)
            {
                Control.Background = null;
                // The margin params copy the control's current layout params, which keeps its
                // width and height while the margins are zeroed; the same object is then set on
                // both the renderer and the control.
                ViewGroup.MarginLayoutParams marginlp = new ViewGroup.MarginLayoutParams(Control.LayoutParameters);
                marginlp.SetMargins(0, 0, 0, 0);

                LayoutParameters = marginlp;
                Control.LayoutParameters = marginlp;
                Control.SetPadding(0, 0, 0, 0);
                SetPadding(0, 0, 0, 0);
            }
        }
    }
}
