/*
 * Registered for the stock TimePicker, so every TimePicker on Android uses this renderer, which
 * removes the native control's background, margins and padding.
 */
using Android.Graphics.Drawables;
using Android.Views;
using WelmeBex.Droid.Views.Custom;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(TimePicker), typeof(BorderlessTimePickerRenderer_Droid))]
namespace WelmeBex.Droid.Views.Custom
{
    public class BorderlessTimePickerRenderer_Droid : TimePickerRenderer
    {
        public static void Init()
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<TimePicker> e)
        {
            base.OnElementChanged(e);
            // Runs on the first attach, when there is no earlier element.
            if (e.OldElement == null)
            {
                Control.Background = null;
                // Copies the control's layout params so its size is kept; only the margins are
                // zeroed, and the renderer and the control share this one object.
                ViewGroup.MarginLayoutParams marginlp = new ViewGroup.MarginLayoutParams(Control.LayoutParameters);
                marginlp.SetMargins(0, 0, 0, 0);

                LayoutParameters = marginlp;
                Control.LayoutParameters = marginlp;

                Control.SetPadding(0, 0, 0, 0);
                SetPadding(0,0,0,0);
            }
        }
    }
}
