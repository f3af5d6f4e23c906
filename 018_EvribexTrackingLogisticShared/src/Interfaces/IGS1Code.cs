namespace Evribex.Tracking.Logistic.Shared.Interfaces
{
    /// <summary>
    /// A code that has a GS1 element string form.
    /// </summary>
    public interface IGS1Code
    {
        string ToElementString();
    }
}
