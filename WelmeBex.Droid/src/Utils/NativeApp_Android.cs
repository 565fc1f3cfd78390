/*
 * Android side of the shared native-services interface, registered with the Xamarin.Forms
 * dependency service. Most members build an intent and start a system activity: sharing or opening
 * files, calling, mail, store links and the Bluetooth, Wi-Fi and location settings screens. Others
 * read device state (connectivity, screen size, location providers, installer and version) or
 * return hex digests of strings, byte arrays and asset files. Many calls go through Forms.Context,
 * while some start activities from the application context and therefore add the NewTask flag. No
 * state is kept between calls.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Support.V4.Content;
using Android.Util;
using WelmeBex.Utils;
using Java.IO;
using Java.Util;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using File = Java.IO.File;

[assembly: Dependency(typeof(WelmeBex.Droid.Utils.NativeApp_Android))]

namespace WelmeBex.Droid.Utils
{
    class NativeApp_Android : INativeApp
    {
        private const string FILE_PROVIDER_PATH = "com.selnodor.app3.fileprovider";
        /// <summary>
        /// The cast requires Forms.Context to be an Activity; the property gives that Activity's
        /// root window view as a FrameLayout.
        /// </summary>
        private Android.Widget.FrameLayout _decoreView => (Android.Widget.FrameLayout)((Activity)Forms.Context).Window.DecorView;

        public void ShareFiles(List<string> attachmentPaths, string fileType = null, string toAddress = null, string subject = null)
        {
            Intent intent = new Intent();
            // Two or more paths use the send-multiple action with a list of stream Uris, and any
            // other list takes the single-send branch and shares only its first path.
            if (attachmentPaths != null && attachmentPaths.Count > 1)
            {
                intent.SetAction(Intent.ActionSendMultiple);
                List<IParcelable> uris = new List<IParcelable>();
                foreach (string path in attachmentPaths)
                {
                    Android.Net.Uri outputFileUri = GetUriFromExternalFilePath(path);
                    if (outputFileUri == null)
                    {
                        // One missing file abandons the whole share without starting any activity,
                        // even if the other paths exist.
                        return;
                    }

                    uris.Add(outputFileUri);
                }

                intent.PutParcelableArrayListExtra(Intent.ExtraStream, uris);
            }
            else
            {
                intent.SetAction(Intent.ActionSend);
                Android.Net.Uri outputFileUri = GetUriFromExternalFilePath(attachmentPaths[0]);
                if (outputFileUri == null)
                {
                    return;
                }

                intent.PutExtra(Intent.ExtraStream, outputFileUri);
            }

            // A recipient address turns the share into mail: the type becomes message/rfc822 and
            // fileType is ignored.
            if (toAddress != null)
            {
                intent.PutExtra(Intent.ExtraEmail, new string[] { toAddress });
                intent.PutExtra(Intent.ExtraSubject, subject);
                intent.SetType("message/rfc822");
            }
            else
            {
                string type = fileType == null ? "text/plain" : fileType;
                intent.SetType(type);
            }

            // The application context has no task of its own, so both the inner intent and the
            // chooser carry NewTask before StartActivity.
            intent.AddFlags(ActivityFlags.NewTask);
            Intent chooserIntent = Intent.CreateChooser(intent, "Choose");
            chooserIntent.AddFlags(ActivityFlags.NewTask);
            Android.App.Application.Context.StartActivity(chooserIntent);
        }

        public void OpenFile(string filePath, string fileType = null)
        {
            Intent intent = new Intent(Intent.ActionView);
            // Without a given type, the file is offered to apps that handle CSV.
            string type = fileType == null ? "text/csv" : fileType;
            intent.SetDataAndType(Android.Net.Uri.FromFile(new File(filePath)), type);
            intent.AddFlags(ActivityFlags.NewTask);

            var chooserIntent = Intent.CreateChooser(intent, "Choose");
            chooserIntent.AddFlags(ActivityFlags.NewTask);
            Android.App.Application.Context.StartActivity(chooserIntent);
        }

        private Android.Net.Uri GetUriFromInternalFilePath(string filePath)
        {
            File file = new File(filePath);
            if (!file.Exists())
            {
                return null;
            }

            return FileProvider.GetUriForFile(Forms.Context, FILE_PROVIDER_PATH, file);
        }

        private Android.Net.Uri GetUriFromExternalFilePath(string filePath)
        {
            File file = new File(filePath);
            if (!file.Exists())
            {
                return null;
            }

            return Android.Net.Uri.FromFile(file);
        }

        public static void OpenBluetoothSetting()
        {
            var intent = new Intent(Android.Provider.Settings.ActionBluetoothSettings);
            intent.AddFlags(ActivityFlags.NewTask);
            Forms.Context.StartActivity(intent);
        }

        /// <summary>
        /// Reports true as soon as any network, of any kind, is in the Connected state; a missing
        /// manager or network list counts as offline.
        /// </summary>
        public bool IsCheckInternetConnection()
        {
            var connectivityManager = (ConnectivityManager)Forms.Context.GetSystemService(Android.Content.Context.ConnectivityService);
            if (connectivityManager != null)
            {
                NetworkInfo[] networkinfomation = connectivityManager.GetAllNetworkInfo();
                if (networkinfomation != null)
                {
                    for (int i = 0; i < networkinfomation.Length; i++)
                    {
                        if (networkinfomation[i].GetState() == NetworkInfo.State.Connected)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public void OpenInternetSetting()
        {
            var intent = new Intent(Android.Provider.Settings.ActionWifiSettings);
            intent.AddFlags(ActivityFlags.NewTask);
            Forms.Context.StartActivity(intent);
        }

        public int[] GetScreenSize()
        {
            var metrics = Forms.Context.Resources.DisplayMetrics;
            // Converts pixels to density-independent units with truncation: 1080 by 1920 pixels at
            // density 3.0 gives {360, 640}, and 1080 at 2.625 gives 411.
            return new int[] { (int)(metrics.WidthPixels / metrics.Density), (int)(metrics.HeightPixels / metrics.Density) };
        }

        private IVisualElementRenderer GetOrCreateRenderer(VisualElement bindable)
        {
            var renderer = Platform.GetRenderer(bindable);
            if (renderer == null)
            {
                renderer = Platform.CreateRenderer(bindable);
                Platform.SetRenderer(bindable, renderer);
            }

            return renderer;
        }

        public void CallToNumber(string number)
        {
            // The call action places the call directly rather than opening the dialer, and the
            // number is appended to "tel:" as given.
            var intent = new Intent(Intent.ActionCall);
            intent.SetData(Android.Net.Uri.Parse("tel:" + number));
            Forms.Context.StartActivity(intent);
        }

        public void SendToMail(string address, string subject, string content)
        {
            var intent = new Intent(Intent.ActionSend);
            intent.SetType("message/rfc822");
            intent.PutExtra(Intent.ExtraEmail, address.Split(';'));
            intent.PutExtra(Intent.ExtraSubject, subject);
            intent.PutExtra(Intent.ExtraText, content);

            try
            {
                Forms.Context.StartActivity(Intent.CreateChooser(intent, "Send mail..."));
            }
            catch (ActivityNotFoundException)
            {
                // The catch handles devices with no app able to take the mail intent, showing a
                // message instead of failing.
                Android.Widget.Toast.MakeText(Forms.Context, "There are no email clients installed.", Android.Widget.ToastLength.Long).Show();
            }
        }

        public static float DeviceDensity { get { return Forms.Context.Resources.DisplayMetrics.Density; } }

        public string SHA256String(string value)
        {
            System.Text.StringBuilder hash = new System.Text.StringBuilder();
            using (var sha = System.Security.Cryptography.SHA256.Create())
            {
                System.Text.Encoding enc = System.Text.Encoding.UTF8;
                byte[] result = sha.ComputeHash(enc.GetBytes(value));

                foreach (var item in result)
                {
                    // Each hash byte becomes two lowercase hex digits, so a byte 0x0F adds "0f"
                    // and the SHA-256 result is 64 characters long.
                    hash.Append(item.ToString("x2"));
                }
            }

            return hash.ToString();
        }

        public string SHA1String(string value)
        {
            System.Text.StringBuilder hash = new System.Text.StringBuilder();
            using (var sha = System.Security.Cryptography.SHA1.Create())
            {
                System.Text.Encoding enc = System.Text.Encoding.UTF8;
                byte[] result = sha.ComputeHash(enc.GetBytes(value));

                foreach (var item in result)
                {
                    // Same formatting as SHA256String, giving 40 lowercase hex characters for the
                    // 20-byte SHA-1 hash.
                    hash.Append(item.ToString("x2"));
                }
            }

            return hash.ToString();
        }

        public void WriteLog(string tag, string value)
        {
            Log.Debug(tag, value);
        }

        public void ShowDatePicker(DateTime setDate, Action<DateTime> callback)
        {
            // A null callback is allowed; the picked date is then discarded.
            Android.App.DatePickerDialog datePicker = new Android.App.DatePickerDialog(Forms.Context, (sender, e) =>
            {
                if (callback != null)
                {
                    callback.Invoke(e.Date);
                }
            }, setDate.Year, setDate.Month, DateTime.DaysInMonth(setDate.Year, setDate.Month));

            // UpdateDate sets the date the dialog shows from setDate before it appears.
            datePicker.UpdateDate(setDate);
            datePicker.Show();
        }

        public string SHA1(byte[] arr)
        {
            string hex = string.Empty;

            using (var sha1 = System.Security.Cryptography.SHA1.Create())
            {
                // BitConverter gives uppercase byte pairs joined by dashes, such as "0F-A3-...",
                // 59 characters for SHA-1, unlike the undashed lowercase form of SHA1String.
                hex = BitConverter.ToString(sha1.ComputeHash(arr));
            }

            return hex;
        }

        /// <summary>
        /// Hashes an asset file with MD5 and returns it in the dashed uppercase form, 47 characters
        /// for the 16-byte hash.
        /// </summary>
        public string GetCheckSum(string fileName)
        {
            string checksum = string.Empty;
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                using (System.IO.Stream input = Android.App.Application.Context.Assets.Open(fileName))
                {
                    checksum = BitConverter.ToString(md5.ComputeHash(input));
                }
            }

            return checksum;
        }

        public string GetVersionName(ref string storeInstalled)
        {
            var context = Forms.Context;
            string installSource = context.PackageManager.GetInstallerPackageName(context.PackageName);
            // The installer package name is null or another value for apps not installed by the
            // Play Store, and both cases report "HomePage".
            if (!string.IsNullOrEmpty(installSource) && installSource.Equals("com.android.vending"))
            {
                storeInstalled = "PlayStore";
            }
            else
            {
                storeInstalled = "HomePage";
            }

            return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
        }

        public void OpenStore(string link)
        {
            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(link));
            Forms.Context.StartActivity(intent);
        }

        /// <summary>
        /// Before Android 6.0 the check always passes; from 6.0 on, both the GPS and the network
        /// providers must be on, so turning either one off gives false.
        /// </summary>
        public static bool IsCheckLocationRequired()
        {
            if ((int)Build.VERSION.SdkInt < (int)BuildVersionCodes.M)
            { //Below MarshMallow no runtime permission and no GPS required, to simulate check google location settings is enabled
                return true;
            }

            var manager = (LocationManager)Xamarin.Forms.Forms.Context.GetSystemService(Android.Content.Context.LocationService);
            bool gpsEnabled = manager.IsProviderEnabled(LocationManager.GpsProvider);
            bool networkEnabled = manager.IsProviderEnabled(LocationManager.NetworkProvider);

            return gpsEnabled && networkEnabled;
        }

        public void OpenLocationService()
        {
            Android.Content.Intent gpsOptionsIntent = new Android.Content.Intent(Android.Provider.Settings.ActionLocationSourceSettings);
            Xamarin.Forms.Forms.Context.StartActivity(gpsOptionsIntent);
        }
    }
}
