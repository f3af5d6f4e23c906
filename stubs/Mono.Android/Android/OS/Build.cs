// Stand-in for Mono.Android's Android.OS.Build: the device's maker, model and build, which the host sets at start.
namespace Android.OS
{
    public enum BuildVersionCodes
    {
        Tiramisu = 33
    }

    public static class Build
    {
        public static string Manufacturer { get; set; } = "Generic";

        public static string Model { get; set; } = "Android Host";

        /// <summary>
        /// An emulator's fingerprint holds "generic"; this machine plays a virtual device unless the host says otherwise.
        /// </summary>
        public static string Fingerprint { get; set; } = "generic/androidhost/androidhost:13/TQ3A/1:user/release-keys";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.Tiramisu;
            public static string Release { get; set; } = "13";
            public static string BaseOs { get; set; } = string.Empty;
            public static string Codename { get; set; } = "REL";
            public static string Incremental { get; set; } = "1";
            public static int PreviewSdkInt { get; set; }
            public static string SecurityPatch { get; set; } = "2026-12-01";
        }
    }
}
