namespace Evribex.Tracking.Logistic.Mobile.Helpers
{
    /// <summary>
    /// The legal mark printed on a label.
    /// </summary>
    public enum LegalMarks
    {
        None,
        TTT,
        TTT_EU
    }
}
