/*
 * Android implementations of platform interfaces the shared code uses: restarting the app after a
 * message, a root check, opening system settings pages, memory figures for the process, and a
 * position reader over Xamarin.Essentials. The services that act on the app take the activity
 * registered in the container and finish or start activities from it, and dialogs go through
 * Acr.UserDialogs posted to the main thread.
 */
using System;

using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android.App;
using Android.Content;
using Evribex.Tracking.Logistic.Mobile.Geolocation;
using Evribex.Tracking.Logistic.Mobile.Helpers;
using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile.Droid
{
    /// <summary>
    /// Restarts the app after the user closes the message: the activity finishes and the system starts it again.
    /// </summary>
    public class Restarter : IRestarter
    {
        private readonly Activity activity;

        public Restarter(Activity activity) => this.activity = activity;

        public void RestartWithOkDisplayMessage(string windowTitleText, string windowText, string closeButtonText)
        {
            // Posting to the main thread lets callers on any thread show the alert; FinishAffinity
            // runs only once the user taps the button.
            Device.BeginInvokeOnMainThread(() => UserDialogs.Instance.Alert(new AlertConfig
            {
                Title = windowTitleText,
                Message = windowText,
                OkText = closeButtonText,
                OnAction = activity.FinishAffinity,
            }));
        }
    }

    /// <summary>
    /// A device is rooted when an su binary is on one of the usual paths.
    /// </summary>
    public class RootDetectionService : IRootDetectionService
    {
        private static readonly string[] SuPaths = { "/system/bin/su", "/system/xbin/su", "/sbin/su", "/system/app/Superuser.apk" };

        private readonly Activity activity;

        public RootDetectionService(Activity activity) => this.activity = activity;

        /// <summary>
        /// Any one of the paths existing is enough to report the device as rooted.
        /// </summary>
        public bool IsDeviceRooted => SuPaths.Any(File.Exists);

        /// <summary>
        /// FinishAffinity finishes this activity and those below it in the same task.
        /// </summary>
        public void CloseApp() => activity.FinishAffinity();
    }

    /// <summary>
    /// Opens the system's date settings and the app's store page.
    /// </summary>
    public class DeviceSettingsService : IDeviceSettingsService
    {
        private readonly Activity activity;

        public DeviceSettingsService(Activity activity) => this.activity = activity;

        public void OpenDateSettings() => activity.StartActivity(new Intent(Android.Provider.Settings.ActionDateSettings));

        public void OpenMarketplace() => activity.StartActivity(new Intent(Intent.ActionView).PutExtra("uri", "market://details?id=" + activity.PackageName));
    }

    /// <summary>
    /// The process's memory, threads and handles.
    /// </summary>
    public class MemoryService : IMemoryService
    {
        public MemoryInfo GetMemoryInfo()
        {
            using var process = System.Diagnostics.Process.GetCurrentProcess();
            // The maximum is the GC's available-memory figure, used memory is the managed heap
            // size, and free is their difference; for example 512 MB available and 100 MB used
            // give 412 MB free.
            var gc = GC.GetGCMemoryInfo();
            return new MemoryInfo
            {
                MaxMemory = gc.TotalAvailableMemoryBytes,
                TotalMemory = GC.GetTotalMemory(false),
                FreeMemory = gc.TotalAvailableMemoryBytes - GC.GetTotalMemory(false),
                HandleCount = process.HandleCount,
                ThreadCount = process.Threads.Count,
            };
        }

        public string RenderMemoryInfo()
        {
            var info = GetMemoryInfo();
            return $"Memory: {Conversion.BytesToKilobytes(info.TotalMemory)} KB used, {Conversion.BytesToKilobytes(info.FreeMemory)} KB free, {info.ThreadCount} threads";
        }
    }

    /// <summary>
    /// The device position from the location service, asked on a timer once started.
    /// </summary>
    public class Geolocator : IGeolocator
    {
        private bool started;

        /// <summary>
        /// Every successful read sets both positions, so once a read has succeeded this is the last
        /// fix; it is null until then.
        /// </summary>
        public Location BestLocation => LastValidLocation ?? CurrentLocation;

        public Location CurrentLocation { get; private set; }

        public Location LastValidLocation { get; private set; }

        public LocationStatusEnum LocationStatus { get; private set; } = LocationStatusEnum.GeolocatorStopped;

        public void GetGeoLocationTimer()
        {
            // Only the first call starts the timer; later calls return at once.
            if (started)
                return;
            started = true;
            LocationStatus = LocationStatusEnum.GeolocatorActive;
            // Returning true repeats the callback every 10 seconds; each read is fired without
            // waiting, and an immediate read follows so the first position does not wait for the
            // first tick.
            Device.StartTimer(TimeSpan.FromSeconds(10), () => { _ = ReadLocation(); return true; });
            _ = ReadLocation();
        }

        public async Task<bool> WaitForGeoLocation(int milliseconds)
        {
            // Reads with 200 ms pauses until one succeeds or the deadline passes; the check comes
            // after the read, so even 0 ms tries once, and 1000 ms allows about five tries when
            // reads return quickly.
            var until = DateTime.UtcNow.AddMilliseconds(milliseconds);
            do
            {
                if (await ReadLocation())
                    return true;
                await Task.Delay(200);
            }
            while (DateTime.UtcNow < until);
            // The timeout status replaces the UnableToGetLocation left by the failed reads.
            LocationStatus = LocationStatusEnum.GeolocatorTimeout;
            return false;
        }

        private async Task<bool> ReadLocation()
        {
            var position = await Xamarin.Essentials.Geolocation.GetLocationAsync();
            // A failed read changes only the status and keeps the previous positions, so
            // BestLocation still returns the last fix.
            if (position == null)
            {
                LocationStatus = LocationStatusEnum.UnableToGetLocation;
                return false;
            }
            CurrentLocation = new Location { Lat = position.Latitude, Lon = position.Longitude, Accuracy = (float?)position.Accuracy };
            LastValidLocation = CurrentLocation;
            LocationStatus = LocationStatusEnum.GeolocatorActive;
            return true;
        }
    }
}
