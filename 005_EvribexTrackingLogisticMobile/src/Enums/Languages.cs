namespace Evribex.Tracking.Logistic.Mobile.Enums
{
    /// <summary>
    /// Screen languages: the app's texts exist in English.
    /// </summary>
    public enum Languages
    {
        en,
    }
}
