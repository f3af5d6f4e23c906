// Stand-in for Mono.Android's Android.Content.PM.PackageManager: the installed app's package information, which the host sets.
namespace Android.Content.PM
{
    public class PackageInfo
    {
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
        public long LongVersionCode { get; set; }
    }

    public class PackageManager
    {
        /// <summary>The app's package; the host sets its version.</summary>
        public static PackageInfo Installed { get; } = new PackageInfo { VersionName = "1.0.0", VersionCode = 1, LongVersionCode = 1 };

        public PackageInfo GetPackageInfo(string packageName, int flags) => Installed;

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => Installed;

        public sealed class PackageInfoFlags
        {
            private PackageInfoFlags()
            {
            }

            public static PackageInfoFlags Of(long value) => new PackageInfoFlags();
        }
    }

    public class ContentResolver
    {
    }
}
