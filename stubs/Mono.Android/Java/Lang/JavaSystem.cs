// Stand-in for Mono.Android's Java.Lang.JavaSystem: the system properties of this machine.
namespace Java.Lang
{
    public static class JavaSystem
    {
        public static string GetProperty(string name) => name == "os.version" ? System.Environment.OSVersion.Version.ToString() : null;
    }
}
