/*
 * Checks whether a transmission Response reports success.
 */
using Evribex.Tracking.Repository.Transmission.Interfaces.Messages;

namespace Evribex.Tracking.Logistic.Mobile
{
    public static class ResponseExtensions
    {
        public static bool IsSuccess(this Response r)
        {
            // Only the exact status "Successful" counts, and a null response is not a success.
            return r?.Status == "Successful";
        }

        public static bool IsError(this Response r)
        {
            // As a result, a null response counts as an error.
            return !r.IsSuccess();
        }
    }
}
