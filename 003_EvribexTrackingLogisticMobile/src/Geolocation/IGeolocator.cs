using System.Threading.Tasks;

namespace Evribex.Tracking.Logistic.Mobile.Geolocation
{
    /// <summary>
    /// Keeps the device position up to date while the app runs.
    /// </summary>
    public interface IGeolocator
    {
        Location BestLocation { get; }
        Location CurrentLocation { get; }
        Location LastValidLocation { get; }
        LocationStatusEnum LocationStatus { get; }

        /// <summary>
        /// Starts acquiring positions on a timer.
        /// </summary>
        void GetGeoLocationTimer();

        /// <summary>
        /// Waits up to the given time for a valid position; true when one is there.
        /// </summary>
        Task<bool> WaitForGeoLocation(int milliseconds);
    }

    public enum LocationStatusEnum
    {
        GeolocatorStopped,
        GeolocatorActive,
        GeolocatorTimeout,
        NoLocationPermissions,
        UnableToGetLocation
    }

    public class Location
    {
        public double Lat { get; set; }
        public double Lon { get; set; }

        /// <summary>
        /// Accuracy radius in metres, when known.
        /// </summary>
        public float? Accuracy { get; set; }
    }

    public static class LocationExtensions
    {
        /// <summary>
        /// A position is valid when it lies within the coordinate ranges and is not the empty (0, 0) fix.
        /// </summary>
        public static bool IsLocationValid(this Location location) =>
            location != null
            && location.Lat is >= -90 and <= 90 && location.Lon is >= -180 and <= 180
            && !(location.Lat == 0 && location.Lon == 0);
    }
}
