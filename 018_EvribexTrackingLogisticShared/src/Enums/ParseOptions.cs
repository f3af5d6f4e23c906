using System;

namespace Evribex.Tracking.Logistic.Shared.Enums
{
    /// <summary>
    /// The checks a GS1 parse applies; a copy of GS1.ParseOptions, which this assembly cannot reference.
    /// </summary>
    [Flags]
    public enum ParseOptions
    {
        None = 0,
        CheckLengths = 1,
        CheckTypes = 2,
        CheckDigitalSignatures = 4,
        Default = CheckLengths | CheckTypes | CheckDigitalSignatures
    }
}
