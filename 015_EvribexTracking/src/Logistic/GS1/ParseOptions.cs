using System;

namespace Evribex.Tracking.Logistic.GS1
{
    /// <summary>
    /// The checks and leniencies of a GS1 parse; each check flag switches on one validation.
    /// </summary>
    [Flags]
    public enum ParseOptions
    {
        None = 0,
        /// <summary>Value lengths must fit the AI.</summary>
        CheckLengths = 1,
        /// <summary>Values must match the AI's character set.</summary>
        CheckTypes = 2,
        /// <summary>Check digits (mod 10) must be right.</summary>
        CheckDigitalSignatures = 4,
        /// <summary>A Digital Link's keys must form one of the GS1 paths.</summary>
        CheckAssociations = 8,
        /// <summary>A GS1 company prefix must be in the prefix table.</summary>
        CheckGS1CompanyPrefix = 16,
        AllowMissingGS1Prefix = 32,
        DigitalLink_AllowNonGS1Data = 64,
        DigitalLink_ImplicitDecompression = 128,
        ElementString_AllowBracketedGs = 256,
        /// <summary>The checks a plain parse makes: length, character set and check digit.</summary>
        Default = CheckLengths | CheckTypes | CheckDigitalSignatures,
        /// <summary>Accepts any form of the code.</summary>
        BriveriaLax = AllowMissingGS1Prefix | DigitalLink_AllowNonGS1Data | DigitalLink_ImplicitDecompression | ElementString_AllowBracketedGs
    }
}
