// Stand-in for Mono.Android's Android.OS.Build: the device's maker, model and build, which the host sets at start.
namespace Android.OS
{
    public static class Build
    {
        public static string Manufacturer { get; set; } = "Generic";

        public static string Model { get; set; } = "Android Host";

        /// <summary>
        /// An emulator's fingerprint holds "generic"; this machine plays a virtual device unless the host says otherwise.
        /// </summary>
        public static string Fingerprint { get; set; } = "generic/androidhost/androidhost:13/TQ3A/1:user/release-keys";
    }
}
