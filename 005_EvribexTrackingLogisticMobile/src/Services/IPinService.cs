using Evribex.Tracking.Logistic.Mobile.Model;

namespace Evribex.Tracking.Logistic.Mobile.Services
{
    public interface IPinService
    {
        /// <summary>
        /// True when the PIN is the user's PIN.
        /// </summary>
        bool Verify(RUser user, string pin);
    }
}
