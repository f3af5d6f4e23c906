namespace Evribex.Tracking.Logistic.Mobile
{
    /// <summary>
    /// The device and app package, as the platform reports them.
    /// </summary>
    public interface IDeviceInfo
    {
        string PackageVersion { get; }
        string PackageBuildNumber { get; }
        string OSVersion();
        string OSVersionDetails();
        string GetDeviceId();
        string GetDeviceType();
    }

    public interface IMemoryService
    {
        MemoryInfo GetMemoryInfo();

        /// <summary>
        /// A one-line summary of the memory in use, for the log.
        /// </summary>
        string RenderMemoryInfo();
    }

    public class MemoryInfo
    {
        public long MaxMemory { get; set; }
        public long TotalMemory { get; set; }
        public long FreeMemory { get; set; }
        public int HandleCount { get; set; }
        public int ThreadCount { get; set; }
    }

    public interface IRootDetectionService
    {
        bool IsDeviceRooted { get; }
        void CloseApp();
    }

    public interface IDeviceSettingsService
    {
        void OpenDateSettings();
        void OpenMarketplace();
    }

    /// <summary>
    /// Present when the device has a camera scan engine of its own.
    /// </summary>
    public interface ICameraManager
    {
    }
}
