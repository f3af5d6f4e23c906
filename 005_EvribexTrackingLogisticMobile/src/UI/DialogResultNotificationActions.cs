namespace Evribex.Tracking.Logistic.Mobile.UI
{
    /// <summary>
    /// What a message box does on its own; its value is the automatic close delay handed to
    /// IFormsInteractionService.MessageBox, and None keeps the box open until the user closes it.
    /// </summary>
    public enum DialogResultNotificationActions
    {
        None = 0
    }
}
