// Stand-in for Mono.Android's Android.Hardware namespace, which the scanner code imports.
namespace Android.Hardware
{
    internal static class Namespace
    {
    }
}
