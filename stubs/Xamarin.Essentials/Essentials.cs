// Stand-in for Xamarin.Essentials: the platform features the app calls, answered for this machine.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException(string message = null) : base(message)
        {
        }
    }

    public static class MainThread
    {
        /// <summary>
        /// True on the Forms dispatcher's main thread (and anywhere while no dispatcher runs).
        /// </summary>
        public static bool IsMainThread => Xamarin.Forms.Device.PlatformServices == null || !Xamarin.Forms.Device.IsInvokeRequired;
    }

    /// <summary>
    /// The app's folders: under EVRIBEX_APP_DATA when set, else under the user's local application data.
    /// </summary>
    public static class FileSystem
    {
        public static string AppDataDirectory =>
            System.IO.Directory.CreateDirectory(Environment.GetEnvironmentVariable("EVRIBEX_APP_DATA")
                ?? System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Evribex")).FullName;
    }

    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    /// <summary>
    /// The device's network; the host can take it away (SetNetworkAccess).
    /// </summary>
    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess { get; private set; } = NetworkAccess.Internet;

        public static void SetNetworkAccess(NetworkAccess access) => NetworkAccess = access;
    }

    public static class DeviceDisplay
    {
        /// <summary>
        /// The screen stays on while set; there is no screen to dim on this machine.
        /// </summary>
        public static bool KeepScreenOn { get; set; }
    }

    public enum DeviceType
    {
        Unknown,
        Physical,
        Virtual
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        private readonly string name;

        private DevicePlatform(string name) => this.name = name;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public bool Equals(DevicePlatform other) => name == other.name;

        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

        public override int GetHashCode() => name?.GetHashCode() ?? 0;

        public override string ToString() => name ?? string.Empty;

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);

        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    /// <summary>
    /// The device as Android's Build describes it.
    /// </summary>
    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;

        public static string Manufacturer => Android.OS.Build.Manufacturer;

        public static string Model => Android.OS.Build.Model;

        public static DeviceType DeviceType =>
            Android.OS.Build.Fingerprint is { } f && (f.Contains("generic") || f.Contains("vbox") || f.Contains("emulator"))
                ? DeviceType.Virtual
                : DeviceType.Physical;
    }

    public enum BatteryState
    {
        Unknown,
        Charging,
        Discharging,
        Full,
        NotCharging,
        NotPresent
    }

    public enum BatteryPowerSource
    {
        Unknown,
        Battery,
        AC,
        Usb,
        Wireless
    }

    public class BatteryInfoChangedEventArgs : EventArgs
    {
        public BatteryInfoChangedEventArgs(double level, BatteryState state, BatteryPowerSource source)
        {
            ChargeLevel = level;
            State = state;
            PowerSource = source;
        }

        public double ChargeLevel { get; }

        public BatteryState State { get; }

        public BatteryPowerSource PowerSource { get; }
    }

    /// <summary>
    /// The battery of the device the host plays; the host changes it through SetBatteryInfo.
    /// </summary>
    public static class Battery
    {
        public static double ChargeLevel { get; private set; } = 1.0;

        public static BatteryState State { get; private set; } = BatteryState.Discharging;

        public static BatteryPowerSource PowerSource { get; private set; } = BatteryPowerSource.Battery;

        public static event EventHandler<BatteryInfoChangedEventArgs> BatteryInfoChanged;

        public static void SetBatteryInfo(double chargeLevel, BatteryState state, BatteryPowerSource powerSource)
        {
            ChargeLevel = chargeLevel;
            State = state;
            PowerSource = powerSource;
            BatteryInfoChanged?.Invoke(null, new BatteryInfoChangedEventArgs(chargeLevel, state, powerSource));
        }
    }

    /// <summary>
    /// Opens a URI in another app; the host is told through UriOpened.
    /// </summary>
    public static class Launcher
    {
        public static event EventHandler<Uri> UriOpened;

        public static Task OpenAsync(Uri uri)
        {
            if (uri == null) throw new ArgumentNullException(nameof(uri));
            UriOpened?.Invoke(null, uri);
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// This machine has no vibrator; a vibration is only checked.
    /// </summary>
    public static class Vibration
    {
        public static void Vibrate(double durationMilliseconds) => Vibrate(TimeSpan.FromMilliseconds(durationMilliseconds));

        public static void Vibrate(TimeSpan duration)
        {
            if (duration < TimeSpan.Zero) throw new ArgumentOutOfRangeException(nameof(duration));
        }
    }

    public class Location
    {
        public Location(double latitude, double longitude, double? accuracy)
        {
            Latitude = latitude;
            Longitude = longitude;
            Accuracy = accuracy;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public double? Accuracy { get; }
    }

    /// <summary>
    /// The device position: the host sets it (SetLocation); none set means no fix.
    /// </summary>
    public static class Geolocation
    {
        private static Location location;

        public static void SetLocation(Location value) => location = value;

        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(location);

        public static Task<Location> GetLocationAsync() => Task.FromResult(location);
    }
}
