// Stand-in for Mono.Android's Android.Provider.Settings and Android.Media.MediaPlayer (plays
// nothing, so playback completes as it starts), and for namespaces the app imports but uses
// nothing from (Android.Text, Java.Util.Jar, Java.Math, Java.Security).
using System;

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionBluetoothSettings = "android.settings.BLUETOOTH_SETTINGS";
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
        public const string ActionWifiSettings = "android.settings.WIFI_SETTINGS";
    }
}

namespace Android.Media
{
    public class MediaPlayer : Java.Lang.Object
    {
        public event EventHandler Prepared;

        public event EventHandler Completion;

        public void SetDataSource(Java.IO.FileDescriptor fd, long offset, long length)
        {
        }

        public void Prepare() => Prepared?.Invoke(this, EventArgs.Empty);

        public void Start() => Completion?.Invoke(this, EventArgs.Empty);

        public void Release()
        {
        }
    }
}

namespace Android.Text
{
    public interface ISpanned : Android.Runtime.IJavaObject
    {
    }
}

namespace Java.Util.Jar
{
    public class JarFile : Java.Lang.Object
    {
    }
}

namespace Java.Math
{
    public class BigInteger : Java.Lang.Object
    {
    }
}

namespace Java.Security
{
    public class MessageDigest : Java.Lang.Object
    {
    }
}
