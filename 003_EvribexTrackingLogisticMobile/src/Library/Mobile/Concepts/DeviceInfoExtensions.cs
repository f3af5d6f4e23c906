using System.Linq;
using Evribex.Tracking.Logistic.Mobile;

namespace Evribex.Library.Mobile.Concepts
{
    public static class DeviceInfoExtensions
    {
        /// <summary>
        /// The identifier with only its letters and digits, in lower case, so that one device always gives the
        /// same key; null when the platform gives none.
        /// </summary>
        public static string CleanIdentifier(this IDeviceInfo deviceInfo, string identifier) =>
            identifier == null ? null : new string(identifier.Where(char.IsLetterOrDigit).ToArray()).ToLowerInvariant();
    }
}
