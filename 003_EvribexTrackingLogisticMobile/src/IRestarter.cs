/*
 * Declares one call taking a title, body text and close-button text.
 */
namespace Evribex.Tracking.Logistic.Mobile
{
    public interface IRestarter
    {
        void RestartWithOkDisplayMessage(string windowTitleText, string windowText, string closeButtonText);
    }
}
