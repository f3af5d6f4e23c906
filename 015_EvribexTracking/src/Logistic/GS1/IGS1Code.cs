namespace Evribex.Tracking.Logistic.GS1
{
    /// <summary>
    /// A code that has a GS1 element string form.
    /// </summary>
    public interface IGS1Code
    {
        string ToElementString();
    }

    /// <summary>
    /// A serialized GTIN code.
    /// </summary>
    public interface IGS1SGtin : IGS1Code
    {
        string Gtin { get; }

        string Ser { get; }
    }
}
