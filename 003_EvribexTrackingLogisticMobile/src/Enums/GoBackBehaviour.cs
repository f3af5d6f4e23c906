namespace Evribex.Tracking.Logistic.Mobile.Enums
{
    public enum GoBackBehaviour
    {
        /// <summary>
        /// Disabled hides the back button and ignores back presses.
        /// </summary>
        Disabled,
        Enabled
    }
}
