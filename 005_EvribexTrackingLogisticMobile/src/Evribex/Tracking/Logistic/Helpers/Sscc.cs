using System.Linq;
using Evribex.Tracking.Logistic.GS1;

namespace Evribex.Tracking.Logistic.Helpers
{
    /// <summary>
    /// A Serial Shipping Container Code read from a scanned code: the bare 18 digits, or a GS1 element string with AI 00.
    /// </summary>
    public class Sscc
    {
        private Sscc(string code)
        {
            Code = code;
        }

        /// <summary>
        /// The 18 digits of the SSCC.
        /// </summary>
        public string Code { get; }

        public ApplicationIdentifier ApplicationIdentifier => ApplicationIdentifier.Sscc;

        public static bool TryParse(string code, out Sscc sscc)
        {
            sscc = null;
            if (string.IsNullOrEmpty(code)) return false;
            if (NakedSscc.TryParse(code, ParseOptions.Default | ParseOptions.AllowMissingGS1Prefix, out var naked) && naked.Value.Length == 18)
            {
                sscc = new Sscc(naked.Value);
                return true;
            }

            if (ElementString.TryParse(code, out var es, ParseOptions.Default | ParseOptions.ElementString_AllowBracketedGs)
                && es.GetValueOrDefault(ApplicationIdentifier.Sscc) is { Length: 18 } value)
            {
                sscc = new Sscc(value);
                return true;
            }

            return false;
        }

        public override string ToString() => Code;
    }

    /// <summary>
    /// A Jalvevo pallet label: a GS1 element string holding the pallet's SSCC (AI 00) and the description of its
    /// content (further AIs such as 02 and 37).
    /// </summary>
    public static class JalvevoPallet
    {
        public static bool TryParse(string code, out Sscc sscc)
        {
            sscc = null;
            return !string.IsNullOrEmpty(code)
                   && ElementString.TryParse(code, out var es, ParseOptions.Default | ParseOptions.ElementString_AllowBracketedGs)
                   && es.Count > 1 && es.ContainsKey(ApplicationIdentifier.Sscc)
                   && Sscc.TryParse(es.GetValue(ApplicationIdentifier.Sscc), out sscc);
        }
    }

    /// <summary>
    /// Country groups the transmission rules depend on.
    /// </summary>
    public static class Constants
    {
        public static readonly string[] EuCountryCodes =
        {
            "AT", "BE", "BG", "HR", "CY", "CZ", "DK", "EE", "FI", "FR", "DE", "GR", "HU", "IE", "IT", "LV", "LT", "LU", "MT", "NL",
            "PL", "PT", "RO", "SK", "SI", "ES", "SE"
        };

        public static readonly string[] UkCountryCodes = { "GB", "UK", "XI" };
    }
}
