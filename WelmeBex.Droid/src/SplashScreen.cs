/*
 * Shows a portrait splash layout with no title bar, then after a two-second delay starts
 * MainActivity and finishes itself, so Back from the main screen does not return to the splash.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Xamarin.Forms.Platform.Android;

namespace WelmeBex.Droid
{
    [Activity(Label = "Splice+", MainLauncher = true, Icon = "@drawable/icon",ScreenOrientation=Android.Content.PM.ScreenOrientation.Portrait)]
    public class SplashScreen : Activity
    {
        protected override void OnCreate(Bundle bundle)
        {
            // The no-title feature must be requested before content is set.
            RequestWindowFeature(WindowFeatures.NoTitle);
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.SplashScreen);

            new Handler().PostDelayed((()=>{
                StartActivity(new Intent(ApplicationContext, typeof(MainActivity)));
                Finish();
            }), 2000);
        }
    }
}
