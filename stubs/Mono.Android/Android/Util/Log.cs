// Stand-in for Mono.Android's Android.Util.Log: the device log, written to the console.
namespace Android.Util
{
    public static class Log
    {
        public static int Debug(string tag, string message)
        {
            System.Console.WriteLine($"D/{tag}: {message}");
            return 0;
        }
    }
}
