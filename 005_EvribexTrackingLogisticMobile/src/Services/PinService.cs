using Evribex.Tracking.Logistic.Mobile.Model;

namespace Evribex.Tracking.Logistic.Mobile.Services
{
    /// <summary>
    /// Checks a typed PIN against the user's PIN code as the server sends it.
    /// </summary>
    public class PinService : IPinService
    {
        public bool Verify(RUser user, string pin)
        {
            return user != null && !string.IsNullOrEmpty(pin) && user.PINCode == pin;
        }
    }
}
