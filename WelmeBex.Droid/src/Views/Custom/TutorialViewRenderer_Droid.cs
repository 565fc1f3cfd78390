/*
 * Shows a TutorialView as a native Tutorial built once from the element's Informations, and
 * advances it each time the element's TutorialNofity property becomes Next.
 */
using WelmeBex.Models;
using WelmeBex.Utils;
using WelmeBex.Views.Customs;
using System;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(TutorialView), typeof(WelmeBex.Droid.Views.Custom.TutorialViewRenderer_Droid))]
namespace WelmeBex.Droid.Views.Custom
{
    public class TutorialViewRenderer_Droid : ViewRenderer<TutorialView, Tutorial>
    {
        Tutorial _tutorial;
        TutorialView _view;
        protected override void OnElementChanged(ElementChangedEventArgs<TutorialView> e)
        {
            base.OnElementChanged(e);
            // Only the first attachment builds the native view; a replaced element keeps the
            // existing one.
            if (e.OldElement != null || Element == null)
                return;

            _view = e.NewElement;
            // ToList takes a snapshot, so later changes to Informations do not reach the drawing.
            _tutorial = new Tutorial(Forms.Context, _view.Informations.ToList());
            SetNativeControl(_tutorial);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName.Equals("TutorialNofity"))
            {
                // The reset below re-enters this handler with None, which does not call Next.
                if (((TutorialView)sender).TutorialNofity == Constants.TutorialStatus.Next)
                {
                    _tutorial.Next();
                }

                // Resetting the status lets the same Next value raise a property change again
                // next time.
                _view.TutorialNofity = Constants.TutorialStatus.None;
            }
        }
    }
}
