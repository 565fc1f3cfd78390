// Stand-in for Mono.Android's Android.OS: Bundle, Build, ParcelUuid, IParcelable.
using System.Collections.Generic;

namespace Android.OS
{
    public interface IParcelable : Android.Runtime.IJavaObject
    {
    }

    /// <summary>
    /// Unlike Android's Bundle, this has no typed getters or put methods; values go in only through
    /// the internal dictionary.
    /// </summary>
    public sealed class Bundle : Java.Lang.Object, IParcelable
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public bool ContainsKey(string key) => Values.ContainsKey(key);

        public object Get(string key) => Values.TryGetValue(key, out var value) ? value : null;
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21,
        M = 23,
        P = 28,
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The device's API level: Android 9.</summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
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
