// Stand-in for Mono.Android's Android.Locations.LocationManager: both providers are on.
namespace Android.Locations
{
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";

        public bool IsProviderEnabled(string provider) => true;
    }
}
