
/*
 * Carries a payload string and the chosen Option for a selection event.
 */
namespace Evribex.Tracking.Logistic.Mobile
{
    public class SelectedEntityEventArgs
    {
        public string PayloadValue { get; set; }

        public Option SelectedOption { get; set; }
    }
}
