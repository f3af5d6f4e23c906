#nullable disable
namespace Evribex.Tracking.Logistic.GS1
{
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;

    public class NakedGtin : Evribex.Tracking.Logistic.GS1.NakedApplicationIdentifier
    {
        public const int MaxLength = 14;

        /// <summary>
        /// Validates the value. On failure it tries once to set or add the check digit, then throws
        /// ArgumentException.
        /// </summary>
        public NakedGtin(string value)

            : base(value, NakedGtin.MetaData)
        {
        }

    private NakedGtin()
    {
    }

    private static NakedGtin New() => new NakedGtin();

    /// <summary>
    /// Method to check whether the parameter is a GTIN
    /// </summary>
    /// <param name="code">A naked code</param>
    /// <returns>Whether the GTIN is valid or not.</returns>
    public static bool TryParse(string code, ParseOptions options, [NotNullWhen(true)]out NakedGtin naked)
            => NakedGtin.TryParse(code, New, NakedGtin.MetaData, options, out naked);

    /// <summary>
    /// Method to check whether the parameter is a GTIN
    /// </summary>
    /// <param name="code">A naked code</param>
    /// <returns>Whether the GTIN is valid or not.</returns>
    public static bool IsValid(string code)
            => NakedGtin.TryParse(
            code,
            ParseOptions.CheckDigitalSignatures | ParseOptions.CheckTypes | ParseOptions.CheckLengths | ParseOptions.CheckAssociations | ParseOptions.DigitalLink_AllowNonGS1Data | ParseOptions.AllowMissingGS1Prefix,
            out var _);

    /// <summary>
    /// First throws InvalidOperationException during type initialization if no definition has the
    /// GTIN AI.
    /// </summary>
    public static AI.IMetaData MetaData { get; } = Evribex.Tracking.Logistic.GS1.AI.Definitions.First(d => d.AI == ApplicationIdentifier.Gtin);
    }
}
