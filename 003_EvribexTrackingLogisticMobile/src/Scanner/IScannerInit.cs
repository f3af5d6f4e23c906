namespace Evribex.Tracking.Logistic.Mobile.Scanner
{
    /// <summary>
    /// The configuration a scanner reads when it connects.
    /// </summary>
    public interface IScannerInit
    {
        bool RequiresInitialization { get; set; }
        string ConfigurationFile { get; }
        string Value(string key, string defaultValue);
    }
}
