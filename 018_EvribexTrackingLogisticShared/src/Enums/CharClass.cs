namespace Evribex.Tracking.Logistic.Shared.Enums
{
    /// <summary>
    /// GS1 character classes; a copy of AI.CharClass, which this assembly cannot reference.
    /// </summary>
    public enum CharClass : byte
    {
        Digit = 1,
        YChar = 2,
        XChar = 3
    }
}
