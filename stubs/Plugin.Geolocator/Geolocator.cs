// Stand-in for Plugin.Geolocator (not served by any registry here): only the members that the
// shared code calls. The position is a setting of the run: the environment variable
// WELMEBEX_GPS="latitude,longitude" (invariant culture, e.g. "35.6812,139.7671"). With no
// setting, location is unavailable (IsGeolocationAvailable is false).
using System;
using System.Globalization;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    /// <summary>
    /// A position fix.
    /// </summary>
    public class Position
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    /// <summary>
    /// The location service.
    /// </summary>
    public interface IGeolocator
    {
        double DesiredAccuracy { get; set; }

        bool IsGeolocationEnabled { get; }

        bool IsGeolocationAvailable { get; }

        Task<Position> GetPositionAsync(TimeSpan? timeout = null);
    }
}

namespace Plugin.Geolocator
{
    /// <summary>
    /// Entry point of the plugin.
    /// </summary>
    public static class CrossGeolocator
    {
        public static IGeolocator Current { get; } = new GeolocatorImplementation();
    }

    /// <summary>
    /// Reads the position from WELMEBEX_GPS each time it is asked.
    /// </summary>
    internal class GeolocatorImplementation : IGeolocator
    {
        public double DesiredAccuracy { get; set; } = 100;

        public bool IsGeolocationEnabled => ReadSetting() != null;

        public bool IsGeolocationAvailable => ReadSetting() != null;

        public Task<Position> GetPositionAsync(TimeSpan? timeout = null)
        {
            Position position = ReadSetting();
            if (position == null)
            {
                throw new InvalidOperationException("Location is unavailable: WELMEBEX_GPS is not set.");
            }
            return Task.FromResult(position);
        }

        static Position ReadSetting()
        {
            string[] parts = (Environment.GetEnvironmentVariable("WELMEBEX_GPS") ?? "").Split(',');
            double latitude, longitude;
            if (parts.Length != 2
                || !double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out latitude)
                || !double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out longitude))
            {
                return null;
            }
            return new Position { Latitude = latitude, Longitude = longitude };
        }
    }
}
