// Stand-in for Mono.Android's Android.Widget namespace, which the scanner code imports.
namespace Android.Widget
{
    internal static class Namespace
    {
    }
}
