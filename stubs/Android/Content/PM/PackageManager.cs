// Stand-in for Mono.Android's Android.Content.PM: the package manager, answering from
// Properties/AndroidManifest.xml (package, versionName, versionCode) copied next to the program.
using System;

namespace Android.Content.PM
{
    [Flags]
    public enum PackageInfoFlags
    {
        Activities = 1,
        MetaData = 128,
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        KeyboardHidden = 32,
        ScreenSize = 1024,
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; internal set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        public const string FeatureBluetoothLe = "android.hardware.bluetooth_le";

        /// <summary>The store that installed the app: none here (installed by hand).</summary>
        public string GetInstallerPackageName(string packageName) => null;

        /// <summary>
        /// Flags are ignored, and only VersionName is filled, where Android fills activities or
        /// metadata on request.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            var manifest = Android.App.ActivityThread.Manifest;
            if (packageName != manifest.PackageName)
            {
                throw new NameNotFoundException(packageName);
            }

            return new PackageInfo { VersionName = manifest.VersionName };
        }

        /// <summary>
        /// Reports only Bluetooth LE as present, whatever the device; Android answers from the
        /// device's real features.
        /// </summary>
        public bool HasSystemFeature(string name) => name == FeatureBluetoothLe;

        public class NameNotFoundException : Java.Lang.Exception
        {
            public NameNotFoundException(string name) : base(name)
            {
            }
        }
    }
}
