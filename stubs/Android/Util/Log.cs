// Stand-in for Mono.Android's Android.Util: Log (to the console), DisplayMetrics (a 1080x1920
// phone at density 3), IAttributeSet.
using System;

namespace Android.Util
{
    public static class Log
    {
        static int Write(string level, string tag, string msg)
        {
            Console.WriteLine(level + "/" + tag + ": " + msg);
            // Always 0 here; Android's Log returns the number of bytes written.
            return 0;
        }

        public static int Debug(string tag, string msg) => Write("D", tag, msg);

        public static int Error(string tag, string msg) => Write("E", tag, msg);
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; } = 1080;

        public int HeightPixels { get; set; } = 1920;

        public float Density { get; set; } = 3f;

        public float ScaledDensity { get; set; } = 3f;

        public int DensityDpi { get; set; } = 480;
    }

    public interface IAttributeSet : Android.Runtime.IJavaObject
    {
    }
}
