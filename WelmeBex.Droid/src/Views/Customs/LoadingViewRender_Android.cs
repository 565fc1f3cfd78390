/*
 * Renders the shared LoadingView on Android by installing an IProgressBar, built with the Forms
 * context, as the native control.
 */
using Android.Content;
using Android.Support.V4.View;
using Android.Views;
using WelmeBex.Droid.Views.Custom;
using WelmeBex.Views.Customs;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(LoadingView), typeof(WelmeBex.Droid.Views.Customs.LoadingViewRender_Android))]
namespace WelmeBex.Droid.Views.Customs
{
    public class LoadingViewRender_Android : ViewRenderer<LoadingView, global::Android.Views.View>
    {
        protected override void OnElementChanged(ElementChangedEventArgs<LoadingView> e)
        {
            base.OnElementChanged(e);

            // A new progress bar is created and set as the control on every element change.
            SetNativeControl(new IProgressBar(Xamarin.Forms.Forms.Context));
        }
    }
}
