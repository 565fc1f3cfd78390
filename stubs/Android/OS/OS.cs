// Stand-in for Mono.Android's Android.OS: Bundle, Build, ParcelUuid, IParcelable.
using System.Collections.Generic;

namespace Android.OS
{
    public interface IParcelable : Android.Runtime.IJavaObject
    {
    }

    public sealed class Bundle : Java.Lang.Object, IParcelable
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public bool ContainsKey(string key) => Values.ContainsKey(key);

        public ICollection<string> KeySet() => Values.Keys;

        public object Get(string key) => Values.TryGetValue(key, out var value) ? value : null;

        public void PutString(string key, string value) => Values[key] = value;

        public string GetString(string key) => Get(key) as string;

        public void PutInt(string key, int value) => Values[key] = value;

        public int GetInt(string key, int defaultValue = 0) => Get(key) is int value ? value : defaultValue;
    }

    public enum BuildVersionCodes
    {
        Kitkat = 19,
        Lollipop = 21,
        M = 23,
        N = 24,
        O = 26,
        P = 28,
        Q = 29,
    }

    public static class Build
    {
        public static string Model => "WelmeBex stand-in";

        public static string Manufacturer => "stand-in";

        public static class VERSION
        {
            /// <summary>The device's API level: Android 9.</summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;

            public static string Release => "9";
        }
    }

    public sealed class ParcelUuid : Java.Lang.Object, IParcelable
    {
        public ParcelUuid(Java.Util.UUID uuid)
        {
            Uuid = uuid;
        }

        public Java.Util.UUID Uuid { get; }

        public static ParcelUuid FromString(string uuid) => new ParcelUuid(Java.Util.UUID.FromString(uuid));

        public override bool Equals(object obj) => obj is ParcelUuid other && Equals(other.Uuid, Uuid);

        public override int GetHashCode() => Uuid.GetHashCode();

        public override string ToString() => Uuid.ToString();
    }
}
