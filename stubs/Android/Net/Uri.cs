// Stand-in for Mono.Android's Android.Net.Uri, ConnectivityManager and NetworkInfo (one network,
// connected unless the phone is offline).
namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        readonly string _text;

        Uri(string text)
        {
            _text = text;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);

        public override bool Equals(object obj) => obj is Uri other && other._text == _text;

        public override int GetHashCode() => _text.GetHashCode();

        public override string ToString() => _text;
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        /// <summary>Stand-in: the phone has no network while this is set (by a test).</summary>
        public static bool Offline { get; set; }

        public NetworkInfo[] GetAllNetworkInfo() => Offline ? new NetworkInfo[0] : new[] { new NetworkInfo() };
    }

    public class NetworkInfo : Java.Lang.Object
    {
        public State GetState() => State.Connected;

        public sealed class State : Java.Lang.Object
        {
            State()
            {
            }

            public static State Connected { get; } = new State();
        }
    }
}
