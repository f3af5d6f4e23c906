using Xamarin.Essentials;

namespace Evribex.Tracking.Logistic.Mobile
{
    /// <summary>
    /// Whether the device can reach the network.
    /// </summary>
    public static class NetworkService
    {
        public static bool IsConnected() => Connectivity.NetworkAccess == NetworkAccess.Internet;
    }
}
