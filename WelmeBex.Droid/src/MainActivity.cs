using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Plugin.CurrentActivity;
using Android.Util;
using WelmeBex.Droid.Csv;
using Xamarin.Forms.Platform.Android;

namespace WelmeBex.Droid
{
    /// <summary>
    /// Orientation and screen size changes are handled by the activity instead of recreating it, so
    /// the loaded Forms application survives them.
    /// </summary>
    [Activity(Label = "Splice+", MainLauncher = false, Icon = "@drawable/icon", WindowSoftInputMode = Android.Views.SoftInput.AdjustPan,ScreenOrientation= Android.Content.PM.ScreenOrientation.Portrait,ConfigurationChanges= Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class MainActivity : FormsApplicationActivity
    {


        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Forms must be initialised before LoadApplication builds the shared app on this
            // activity.
            Xamarin.Forms.Forms.Init(this, bundle);
            LoadApplication(new ValviRa());

            //デフォルトアイコン消去
            ActionBar.SetIcon(null);


            FileIO_Android fileio = new FileIO_Android();
            // CombinePath also creates the RS firmware folder, so it exists from the start.
            fileio.CombinePath(fileio.ExternalStoragePath, "Firmware/RS");
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Tells shared code through MessagingCenter that the host activity is gone;
            // subscribers listen on the OnApplicationDestroy message name.
            MessagingCenter.Send<NavigationMessage>(
            new NavigationMessage() { DestroyFlag=true},
            eNavigationMessage.OnApplicationDestroy.ToString());
        }
    }
}
