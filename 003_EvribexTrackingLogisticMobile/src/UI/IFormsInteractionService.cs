/*
 * Declares a message box, whose stayVisible defaults to 3000, and vibration.
 */
namespace Evribex.Tracking.Logistic.Mobile.UI
{
    public interface IFormsInteractionService
    {
        void MessageBox(string title, string message, string buttonTitle, int stayVisible = 3000);
        void Vibrate(long durationMs);
    }
}
