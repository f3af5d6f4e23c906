/*
 * Holds a fixed IP address as a const, so code that references it compiles the value in directly.
 */
namespace Evribex.Mobile.Communication
{
    public static class KnownUrlsDebug
    {
        public const string DebugBaseIpAddress = "172.23.0.82";
    }
}
