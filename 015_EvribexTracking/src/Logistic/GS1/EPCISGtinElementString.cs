using Evribex.Tracking.Logistic.GS1;

namespace Evribex.Tracking.Logistic.GS1
{
    /// <summary>
    /// Captures Global Trade Item Numbering-based code.
    /// </summary>
    public class GtinElementString : ElementString
    {
        /// <summary>
        /// Required: a GtinElementString is created only when a GTIN value is present, so this
        /// lookup does not throw for parsed instances.
        /// </summary>
        public string Gtin => this.GetValue(ApplicationIdentifier.Gtin);
        public string Cpv => this.GetValueOrDefault(ApplicationIdentifier.Cpv);
        public string Lot => this.GetValueOrDefault(ApplicationIdentifier.Lot);
        public string Ser => this.GetValueOrDefault(ApplicationIdentifier.Ser);

        /// <summary>
        /// Checks whether provided data is valid ELEMENTSTRING SGTIN 
        /// Expected code format: '01' + GTIN + '21' + serial number
        /// </summary>
        /// <param name="code">Code to check</param>
        /// <returns>True if valid; otherwise false</returns>
        public static bool IsValidSgtin(string code) => code?.Length > 0 && ElementString.TryParse(code, out var gtin) && gtin is GtinElementString { Ser.Length: > 0 };
    }

    public class SGtinElementString : GtinElementString, Evribex.Tracking.Logistic.GS1.IGS1SGtin
    {
        /// <summary>
        /// Hides the optional Ser with a required lookup, which is valid because this type is
        /// created only when a serial exists.
        /// </summary>
        public string Ser => this.GetValue(ApplicationIdentifier.Ser);
    }
}
