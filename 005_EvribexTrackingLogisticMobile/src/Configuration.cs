namespace Evribex.Tracking.Logistic.Mobile
{
    /// <summary>
    /// The "configuration" block of an operation template.
    /// </summary>
    public class Configuration
    {
        public string Version { get; set; }
    }
}
