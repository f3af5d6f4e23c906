namespace Evribex.Tracking.Logistic.Shared.Enums
{
    /// <summary>
    /// The family of code formats a code belongs to.
    /// </summary>
    public enum CodeFamily
    {
        Unknown,
        GS1ElementString,
        GS1DigitalLink,
        Sscc,
        EuTpd,
        Jalberex,
        Dorvera,
        Custom
    }
}
